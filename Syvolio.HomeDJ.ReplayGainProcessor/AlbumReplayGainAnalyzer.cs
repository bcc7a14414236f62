/*
 * Computes album and track ReplayGain for a group of tracks, preferring gain values already tagged
 * in the source files or supplied by the caller, and analyses audio only when some track still
 * lacks a value. Analysis converts each track into a per-run temp folder as 44.1 kHz 16-bit stereo
 * FLAC, extracting ISO tracks first. It then runs metaflac once over all the FLAC files so the
 * album gain covers the whole set, and reads the written tags back with ffprobe. Every external
 * tool is started through Run from the converters folder at idle priority. ClearInterruptedWork
 * removes run folders left behind by runs that did not finish.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Privelix.LocalStorage;
using Syvolio.HomeDJ.Client.Shared;
namespace Syvolio.HomeDJ.ReplayGainProcessor;

/// <summary>
/// When Segment is true, any track gain read from the file's tags is discarded, so it must come
/// from existing values or analysis; album gain from tags is still kept.
/// </summary>
internal sealed record AlbumAudioTrack(ReplayGainTrack Track, bool Segment);

internal static class AlbumReplayGainAnalyzer
{
    /// <summary>
    /// Deletes leftover run folders, but only direct subfolders whose name parses as a GUID in "N"
    /// form (32 hex digits), that resolve inside root and are not reparse points. Delete failures
    /// are swallowed, so a folder still in use simply stays for a later call.
    /// </summary>
    public static void ClearInterruptedWork()
    {
        string root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "Temp", "ReplayGain"));
        // A root that is a reparse point is left alone so the recursive delete does not act on a
        // link's target.
        if (!Directory.Exists(root) || (File.GetAttributes(root) & FileAttributes.ReparsePoint) != 0) return;
        foreach (string directory in Directory.EnumerateDirectories(root))
        {
            string full = Path.GetFullPath(directory);
            if (full.StartsWith(root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) &&
                Guid.TryParseExact(Path.GetFileName(full), "N", out _) &&
                (File.GetAttributes(full) & FileAttributes.ReparsePoint) == 0)
                try { Directory.Delete(full, recursive: true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
    /// <summary>
    /// Returns the tool's standard output, or throws IOException carrying its standard error when
    /// the exit code is nonzero.
    /// </summary>
    private static string Run(string executable, params string[] arguments)
    {
        var info = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "converters", executable))
        { UseShellExecute = false, CreateNoWindow = true, WindowStyle = ProcessWindowStyle.Hidden, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var argument in arguments) info.ArgumentList.Add(argument);
        using var process = Process.Start(info)!;
        // Setting the priority fails if the process has already exited, which is ignored.
        try { process.PriorityClass = ProcessPriorityClass.Idle; }
        catch (InvalidOperationException) { }
        // Both pipes are drained asynchronously before WaitForExit, because a child blocked on a
        // full pipe buffer would otherwise never exit.
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEndAsync();
        process.WaitForExit();
        string result = output.GetAwaiter().GetResult();
        string diagnostic = error.GetAwaiter().GetResult();
        if (process.ExitCode != 0) throw new IOException($"{executable} failed: {diagnostic}");
        return result;
    }

    /// <summary>
    /// Format tags are read first and then each stream's tags, so a later container overrides an
    /// earlier one. For example, a stream tag of -4 dB replaces a format tag of -6 dB. Tag names
    /// are matched case-insensitively.
    /// </summary>
    private static ReplayGainValues Tags(string path)
    {
        using var document = JsonDocument.Parse(Run("ffprobe.exe", "-v", "error", "-show_entries", "format_tags:stream_tags", "-of", "json", path));
        double? album = null, track = null;

        void Read(JsonElement container)
        {
            if (!container.TryGetProperty("tags", out var tags)) return;
            foreach (var property in tags.EnumerateObject())
            {
                string key = property.Name.ToUpperInvariant();
                if (key is not ("REPLAYGAIN_ALBUM_GAIN" or "REPLAYGAIN_TRACK_GAIN")) continue;
                // Accepts forms such as "-6.5 dB", "+3" or " 2.10 dB "; anything else, including
                // exponent notation, leaves the earlier value unchanged.
                Match match = Regex.Match(property.Value.GetString() ?? "", @"^\s*([+-]?\d+(?:\.\d+)?)\s*(?:dB)?\s*$", RegexOptions.IgnoreCase);
                if (match.Success && double.TryParse(match.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) && double.IsFinite(value))
                    if (key == "REPLAYGAIN_ALBUM_GAIN") album = value; else track = value;
            }
        }

        if (document.RootElement.TryGetProperty("format", out var format)) Read(format);
        if (document.RootElement.TryGetProperty("streams", out var streams))
            foreach (var stream in streams.EnumerateArray()) Read(stream);
        // Each FromTags flag is true exactly when the matching value was found.
        return new ReplayGainValues(album, track, album != null, track != null);
    }

    public static ReplayGainValues ReadTags(AlbumAudioTrack item)
    {
        // ISO sources are not probed and report no values.
        if (Path.GetExtension(item.Track.SourcePath).Equals(".iso", StringComparison.OrdinalIgnoreCase))
            return new ReplayGainValues(null, null, false, false);
        using var source = new LocalSource(item.Track.SourcePath);
        var values = Tags(source.Path);
        return item.Segment
            ? values with { TrackGainDb = null, TrackFromTags = false }
            : values;
    }

    /// <summary>
    /// For each track, file tags win, and the optional existing values only fill gaps. The result
    /// is keyed by track Id, so duplicate Ids in album would throw when the FLAC paths are added.
    /// </summary>
    public static Dictionary<long, ReplayGainValues> Analyze(AlbumAudioTrack[] album, IReadOnlyDictionary<long, ReplayGainValues>? existing = null)
    {
        string baseDirectory = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "Temp", "ReplayGain"));
        Directory.CreateDirectory(baseDirectory);
        // Each call gets its own GUID-named folder under the base, which the finally block deletes
        // and ClearInterruptedWork recognises.
        string root = Path.Combine(baseDirectory, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(root);
        // Keyed case-insensitively so tracks cut from one source path share a single LocalSource,
        // and each one is disposed once in finally.
        var sources = new Dictionary<string, LocalSource>(StringComparer.OrdinalIgnoreCase);
        var retainedTags = new Dictionary<long, ReplayGainValues>();
        var flacFiles = new Dictionary<long, string>();
        try
        {
            foreach (AlbumAudioTrack item in album)
            {
                string sourcePath = item.Track.SourcePath;
                if (!sources.TryGetValue(sourcePath, out LocalSource source)) sources[sourcePath] = source = new LocalSource(sourcePath);
                ReplayGainValues values = new(null, null, false, false);
                if (!Path.GetExtension(sourcePath).Equals(".iso", StringComparison.OrdinalIgnoreCase))
                    values = Tags(source.Path);
                if (item.Segment) values = values with { TrackGainDb = null, TrackFromTags = false };
                // An old FromTags flag is carried over only when the old value is the one used.
                // For example, if the file has no album tag and the old value is -7.2 dB from
                // tags, the result is -7.2 dB with AlbumFromTags true.
                if (existing?.TryGetValue(item.Track.Id, out ReplayGainValues old) == true)
                    values = values with
                    {
                        AlbumGainDb = values.AlbumGainDb ?? old.AlbumGainDb,
                        TrackGainDb = values.TrackGainDb ?? old.TrackGainDb,
                        AlbumFromTags = values.AlbumFromTags || (values.AlbumGainDb == null && old.AlbumFromTags),
                        TrackFromTags = values.TrackFromTags || (values.TrackGainDb == null && old.TrackFromTags)
                    };
                retainedTags[item.Track.Id] = values;
            }
            // If every track is complete, no conversion or analysis is run at all.
            if (retainedTags.Values.All(value => value.Complete)) return retainedTags;
            // Every track is converted, including those whose values are already known, because
            // metaflac computes album gain over exactly the files passed to it.
            foreach (AlbumAudioTrack item in album)
            {
                ReplayGainTrack track = item.Track;
                string input = sources[track.SourcePath].Path;
                double start = track.Start;
                double duration = track.Duration;

                if (Path.GetExtension(track.SourcePath).Equals(".iso", StringComparison.OrdinalIgnoreCase))
                {
                    string storedCue = LibraryStore.Current.Cue(track.SourcePath) ?? throw new IOException("No stored ISO track boundaries: " + track.SourcePath);
                    // The track is found in the stored cue by its start time, and the found index
                    // plus one is passed to Extract.
                    int trackIndex = IsoExtractor.ReadStoredCue(storedCue).GetIndexByStartTime(TimeSpan.FromSeconds(start));
                    if (trackIndex < 0) throw new IOException("ISO track boundary was not found: " + track.SourcePath);
                    string extractedAudio = Path.Combine(root, track.Id + ".dsf");
                    IsoExtractor.Extract(input, extractedAudio, trackIndex + 1, true, ProcessPriorityClass.Idle);
                    input = extractedAudio;
                    // The extracted file holds only this track, so neither seek nor length is
                    // passed to ffmpeg.
                    start = duration = 0;
                }

                string flac = Path.Combine(root, track.Id + ".flac");
                var arguments = new List<string> { "-v", "error", "-nostdin", "-y", "-threads", "1", "-filter_threads", "1", "-i", input };
                // Because -ss is placed after -i, ffmpeg decodes from the beginning and discards
                // audio up to start. The "R" format gives an exact invariant string, for example
                // 83.4 becomes "83.4".
                if (start > 0) arguments.AddRange(new[] { "-ss", start.ToString("R", CultureInfo.InvariantCulture) });
                if (duration > 0) arguments.AddRange(new[] { "-t", duration.ToString("R", CultureInfo.InvariantCulture) });
                // Only the first audio stream is used, and source metadata is dropped so that
                // stale REPLAYGAIN tags are not copied into the FLAC and read back as analysis
                // results.
                arguments.AddRange(new[] { "-map", "0:a:0", "-vn", "-map_metadata", "-1", "-ac", "2", "-ar", "44100", "-sample_fmt", "s16", "-c:a", "flac", "-threads", "1", flac });
                Run("ffmpeg.exe", arguments.ToArray());
                flacFiles.Add(track.Id, flac);
            }
            // One call over all files lets metaflac write both a per-file track gain and a shared
            // album gain.
            Run("metaflac.exe", new[] { "--add-replay-gain" }.Concat(flacFiles.Values).ToArray());
            foreach (AlbumAudioTrack item in album)
            {
                ReplayGainValues values = retainedTags[item.Track.Id];
                ReplayGainValues analysed = Tags(flacFiles[item.Track.Id]);
                // Known values are kept and analysis fills only the gaps; the FromTags flags are
                // not changed, so analysed values are not marked as coming from tags.
                ReplayGainValues result = values with
                {
                    AlbumGainDb = values.AlbumGainDb ?? analysed.AlbumGainDb,
                    TrackGainDb = values.TrackGainDb ?? analysed.TrackGainDb
                };
                if (!result.Complete) throw new IOException("ReplayGain analysis did not produce both values.");
                retainedTags[item.Track.Id] = result;
            }
            return retainedTags;
        }
        finally
        {
            foreach (LocalSource source in sources.Values) source.Dispose();
            string fullRoot = Path.GetFullPath(root), fullBase = Path.GetFullPath(baseDirectory);
            // The recursive delete runs only when the run folder still resolves inside the base
            // folder.
            if (fullRoot.StartsWith(fullBase.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                Directory.Delete(fullRoot, recursive: true);
        }
    }
}
