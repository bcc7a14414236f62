/*
 * Turns a TagLib file into a snapshot of two JSON strings. The first is a summary of tag, audio
 * and codec properties plus saved artwork. The second holds every on-disk tag format read
 * natively, the artwork, and any ffprobe-style JSON the file object exposes. Throughout, names
 * matched by Fingerprint or ImageField are dropped or flagged, and byte payloads become size
 * markers. Capture memoizes per file instance. WithCue nests an existing snapshot beside cue sheet
 * and track properties.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Privelix.LocalStorage;
using TagLib;
using TagLib.Ape;
using TagLib.Asf;
using TagLib.Id3v2;
using TagLib.Mpeg4;
using TagLib.Ogg;
using TagLib.Riff;

namespace Syvolio.HomeDJ.Client.Shared;

/// <summary>
/// Captures the metadata exposed by a TagLib media item without byte-vector,
/// image or fingerprint payloads.
/// </summary>
public sealed class TrackMetadataCollector
{
    /// <summary>
    /// Each picture of a file read by Read passes through Save, and the results go into both JSON
    /// strings.
    /// </summary>
    private readonly ArtworkStore _artworkStore = new(null);
    /// <summary>
    /// Keyed by object identity with weak keys, so a cached snapshot lives only as long as its
    /// TagLib file object and Read runs once per instance.
    /// </summary>
    private readonly ConditionalWeakTable<TagLib.File, TrackMetadataSnapshot> _captured = new();

    public TrackMetadataSnapshot Capture(TagLib.File file) => _captured.GetValue(file, Read);

    private TrackMetadataSnapshot Read(TagLib.File file)
    {
        // A null Pictures array is treated as empty.
        var artwork = (file.Tag.Pictures ?? []).Select(_artworkStore.Save).ToArray();
        var summary = new Dictionary<string, object?> { ["Tags"] = Properties(file.Tag), ["Audio"] = Properties(file.Properties), ["Artwork"] = artwork, ["Codecs"] = file.Properties.Codecs.Select(Properties).ToArray() };
        var native = new List<object>();
        // Only single-bit flags that are also set in TagTypesOnDisk are read. For example, 0 fails
        // value <= 0, and 6 fails because 6 & 5 = 4; 4 passes because 4 & 3 = 0. Combined masks
        // are therefore never read as one tag.
        foreach (TagTypes type in Enum.GetValues(typeof(TagTypes)))
        {
            var value = Convert.ToInt64(type);
            if (value <= 0 || (value & (value - 1)) != 0 || (file.TagTypesOnDisk & type) == 0) continue;
            // create is false, so reading never adds a tag the file lacks.
            var tag = file.GetTag(type, false);
            if (tag is not null) native.Add(new { Type = type.ToString(), Data = Native(tag) });
        }
        object? filtered = null;
        // The property is found by reflection on the runtime type, so only file types that expose
        // a non-blank RawMetadataJson string contribute. FilterProbe clones the leaves before the
        // document is disposed.
        if (file.GetType().GetProperty("RawMetadataJson")?.GetValue(file) is string raw && !string.IsNullOrWhiteSpace(raw)) using (var document = JsonDocument.Parse(raw)) filtered = FilterProbe(document.RootElement);
        return new(JsonSerializer.Serialize(summary), JsonSerializer.Serialize(new { native, ffprobe = filtered, artwork }));
    }

    /// <summary>
    /// source may be null, in which case both "source" members serialize as null. cue must not be
    /// null, because cue.ToString() is called.
    /// </summary>
    public TrackMetadataSnapshot WithCue(TrackMetadataSnapshot source, CueSheet cue, CueTrack track)
    {
        using var sourceDetails = source is null ? null : JsonDocument.Parse(source.DetailsJson);
        using var sourceRaw = source is null ? null : JsonDocument.Parse(source.RawTagsJson);
        var nativeTags = Properties(track);
        var cueProperties = Properties(cue);
        // Tracks is dropped so the cue entry keeps only sheet-level values; the selected track is
        // serialized separately as "track".
        cueProperties.Remove("Tracks");
        return new(JsonSerializer.Serialize(new { source = sourceDetails?.RootElement, cue = cueProperties, track = nativeTags }), JsonSerializer.Serialize(new { source = sourceRaw?.RootElement, cueSheet = cue.ToString(), track = nativeTags }));
    }

    /// <summary>
    /// Underscores and spaces are removed and the result is upper-cased before matching. For
    /// example, "MusicIP_Fingerprint" becomes "MUSICIPFINGERPRINT" and matches. "ANALYSIS" must
    /// match the whole normalized name.
    /// </summary>
    private static bool Fingerprint(string name)
    {
        var key = name.Replace("_", "").Replace(" ", "").ToUpperInvariant();
        return key.Contains("FINGERPRINT") || key.Contains("MUSICIPDATA") || key.Contains("MUSICIPPRINT") || key.Contains("MUSICMAGICDATA") || key == "ANALYSIS";
    }

    /// <summary>
    /// Exact, case-insensitive match on the two picture field names.
    /// </summary>
    private static bool ImageField(string name) => name.Equals("METADATA_BLOCK_PICTURE", StringComparison.OrdinalIgnoreCase) || name.Equals("COVERART", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Reads public, readable, non-indexed instance properties by reflection. Nulls, NaN and
    /// infinities are skipped. A getter that throws is recorded as { unavailable = message }
    /// instead of stopping the scan.
    /// </summary>
    private static Dictionary<string, object?> Properties(object? value)
    {
        var output = new Dictionary<string, object?>();
        if (value is null) return output;
        foreach (var property in value.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
        {
            // Picture, child and nested-tag properties are skipped, so this never recurses into
            // payloads or tag trees.
            if (!property.CanRead || property.GetIndexParameters().Length != 0 || property.Name is "Pictures" or "Children" or "Tag" or "Tags" || Fingerprint(property.Name)) continue;
            try
            {
                var item = property.GetValue(value);
                if (item is null) continue;
                if (item is double number && (double.IsNaN(number) || double.IsInfinity(number))) continue;
                // Byte data is replaced by a withheld marker carrying only its size. String is
                // matched before IEnumerable<string>, so it is not split into characters. Any type
                // not listed in this chain is silently omitted.
                if (item is ByteVector bytes) output[property.Name] = new { withheld = true, bytes.Count, item.GetType().Name };
                else if (item is byte[] raw) output[property.Name] = new { withheld = true, length = raw.Length };
                else if (item is string or bool or decimal || item.GetType().IsPrimitive) output[property.Name] = item;
                else if (item is Enum or TimeSpan or DateTime) output[property.Name] = item.ToString();
                else if (item is string[] values) output[property.Name] = values;
                else if (item is IEnumerable<string> many) output[property.Name] = many.ToArray();
                else if (item is SynchedText[] lyrics) output[property.Name] = lyrics.Select(line => new { time = line.Time, text = line.Text }).ToArray();
            }
            catch (Exception error) { output[property.Name] = new { unavailable = error.GetBaseException().Message }; }
        }
        return output;
    }

    /// <summary>
    /// Dispatches on the concrete tag type. Grouped tags recurse over their parts. ID3v2 frames are
    /// screened by their Description. Xiph, APE and ASF entries keep their names but null out
    /// fingerprint, image or binary data, reporting byte counts where relevant. Apple boxes go
    /// through ReadBox. Any other type falls back to Properties.
    /// </summary>
    private static object? Native(TagLib.Tag tag) => tag switch
    {
        GroupedComment grouped => grouped.Comments.Select(Native).ToArray(),
        TagLib.Id3v2.Tag id3 => id3.GetFrames().Select(frame => new
        {
            Id = frame.FrameId.ToString(),
            Type = frame.GetType().Name,
            Data = Fingerprint(Properties(frame).GetValueOrDefault("Description") as string ?? "") ? new Dictionary<string, object?> { ["IgnoredFingerprint"] = true } : Properties(frame)
        }).ToArray(),
        XiphComment xiph => xiph.Select(key => new { Name = key, Data = Fingerprint(key) || ImageField(key) ? null : xiph.GetField(key), Ignored = Fingerprint(key), Image = ImageField(key) }).ToArray(),
        TagLib.Ape.Tag ape => ape.Select(key => { var item = ape.GetItem(key); return new { Name = key, Type = item.Type.ToString(), item.ReadOnly, Data = Fingerprint(key) || item.Type != ItemType.Text ? null : item.ToStringArray(), Bytes = item.Type == ItemType.Text ? 0 : item.Value.Count, Ignored = Fingerprint(key) }; }).ToArray(),
        TagLib.Asf.Tag asf => asf.Select(item => new { item.Name, Type = item.Type.ToString(), Data = Fingerprint(item.Name) || item.Type == TagLib.Asf.DataType.Bytes ? null : item.ToString(), Bytes = item.Type == TagLib.Asf.DataType.Bytes ? item.ToByteVector().Count : 0 }).ToArray(),
        AppleTag apple => apple.Select(box => ReadBox(box, 0)).ToArray(),
        ListTag riff => riff.FieldIds.Select(id => new { Name = id.ToString(), Data = Fingerprint(id.ToString()) ? null : riff.GetValuesAsStrings(id) }).ToArray(),
        _ => Properties(tag)
    };

    /// <summary>
    /// Replaces the whole box with an ignored marker if its own Text, or the Text of any child
    /// "name" box, looks like a fingerprint. Children are walked while depth &lt; 8, so boxes at
    /// depth 8 show null children. "covr" children are never walked, which keeps artwork bytes out.
    /// </summary>
    private static object? ReadBox(Box box, int depth)
    {
        var values = Properties(box);
        var type = box.BoxType.ToString();
        var children = (box.Children ?? Enumerable.Empty<Box>()).ToArray();
        if (Fingerprint(values.GetValueOrDefault("Text") as string ?? "") || children.Any(child => child.BoxType.ToString() == "name" && Fingerprint(Properties(child).GetValueOrDefault("Text") as string ?? ""))) return new { type, ignored = true };
        return new
        {
            type,
            data = values,
            children = depth < 8 && type != "covr" ? children.Select(child => ReadBox(child, depth + 1)).ToArray() : null
        };
    }

    /// <summary>
    /// Object members whose names match Fingerprint or ImageField are removed at every level, and
    /// arrays are mapped element by element. Leaves are cloned so they stay valid after the source
    /// JsonDocument is disposed.
    /// </summary>
    private static object? FilterProbe(JsonElement value) => value.ValueKind switch
    {
        JsonValueKind.Object => value.EnumerateObject().Where(p => !Fingerprint(p.Name) && !ImageField(p.Name)).ToDictionary(p => p.Name, p => FilterProbe(p.Value)),
        JsonValueKind.Array => value.EnumerateArray().Select(FilterProbe).ToArray(),
        _ => value.Clone()
    };
}
