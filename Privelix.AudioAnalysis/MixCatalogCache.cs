/*
 * Keeps an in-memory catalog of analyzed tracks in step with a repository by applying change rows,
 * then publishes an immutable snapshot with each feature dimension's spread. Refresh passes the
 * last applied revision and epoch to ReadChanges, and each row either resets all state or removes
 * a track and optionally replaces it. Running sums and squared sums are adjusted per row, so
 * deviations need no full rescan. Refreshes are serialized by a lock; readers take Snapshot
 * without locking.
 */
using System.Text.Json;
using Privelix.LocalStorage;

namespace Privelix.AudioAnalysis;

public sealed class MixCatalogCache(MixCatalogRepository repository)
{
    private readonly Dictionary<long, MixTrack> tracks = [];
    /// <summary>
    /// Interning table so tracks with equal artist, album or genre text share one string instance;
    /// cleared on reset.
    /// </summary>
    private readonly Dictionary<string, string> text = new(StringComparer.Ordinal);
    /// <summary>
    /// Per-dimension sum of the features of loaded tracks; with squares it yields variance, and
    /// Accumulate keeps both in step with tracks.
    /// </summary>
    private readonly double[] sums = new double[AnalysisFormat.FeatureDimension];
    private readonly double[] squares = new double[AnalysisFormat.FeatureDimension];
    private readonly object refreshLock = new();
    /// <summary>
    /// Last applied revision, handed back to ReadChanges and compared with its result to detect a
    /// refresh that changed nothing.
    /// </summary>
    private long revision = -1;
    private string catalogEpoch = "";
    private MixCatalogSnapshot snapshot = MixCatalogSnapshot.Empty;
    /// <summary>
    /// Pairs with the Volatile.Write in Refresh so readers on other threads see a fully built
    /// snapshot.
    /// </summary>
    public MixCatalogSnapshot Snapshot => Volatile.Read(in snapshot);

    private string Share(string value)
    {
        if (text.TryGetValue(value, out var existing))
        {
            return existing;
        }
        text[value] = value;
        return value;
    }

    public void Refresh()
    {
        lock (refreshLock)
        {
        // The callback runs once per change row; a reset row wipes tracks, interned text and both
        // accumulators.
        var changed = repository.ReadChanges(revision, AnalysisFormat.Version, SimilarityFormat.Version, row =>
        {
            if (row.Reset)
            {
                tracks.Clear();
                text.Clear();
                Array.Clear(sums);
                Array.Clear(squares);
                return;
            }
            MixTrack? updated = null;
            // A row lacking key, input or features leaves updated null, so the track is only
            // removed below.
            if (row.Key is not null && row.InputJson is not null && row.FeaturesJson is not null)
            {
                using var input = JsonDocument.Parse(row.InputJson);
                var features = JsonSerializer.Deserialize<float[]>(row.FeaturesJson);
                // Features must be exactly FeatureDimension finite values; otherwise the row
                // counts as a removal.
                if (features is { Length: AnalysisFormat.FeatureDimension } &&
                    features.All(float.IsFinite))
                {
                    updated = new MixTrack(
                        row.Key,
                        Share(Text("Artist")),
                        Share(Text("Album")),
                        Share(Text("Genre")),
                        features)
                    {
                        Title = Text("Title"),
                        Style = row.Strength == AnalysisStrength.Strong && row.StyleJson is not null
                            ? JsonSerializer.Deserialize<StyleCharacteristics>(row.StyleJson)
                            : null
                    };
                }
                // A missing or non-string property yields "", never null.
                string Text(string name) => input.RootElement.TryGetProperty(name, out var value)
                    && value.ValueKind == JsonValueKind.String ? value.GetString() ?? "" : "";
            }
            // The old vector is subtracted before any re-add, so a changed track is never counted
            // twice.
            if (tracks.Remove(row.Id, out var old))
            {
                Accumulate(old.Features, -1);
            }
            // Strength None, or Strong with an invalid style, drops the track even if it parsed.
            if (updated is not null &&
                (row.Strength == AnalysisStrength.None ||
                    row.Strength == AnalysisStrength.Strong && !StyleAnalysis.IsValid(updated.Style)))
            {
                updated = null;
            }
            if (updated is not null)
            {
                tracks[row.Id] = updated;
                Accumulate(updated.Features, 1);
            }
        }, catalogEpoch, out var epoch);
        if (changed == revision && epoch == catalogEpoch)
        {
            return;
        }
        var loaded = tracks.Values.ToArray();
        var deviations = new double[AnalysisFormat.FeatureDimension];
        for (var d = 0; d < deviations.Length; d++)
        {
            var mean = loaded.Length == 0 ? 0 : sums[d] / loaded.Length;
            // Variance is mean of squares minus squared mean, clamped at 0 against rounding, and
            // deviation is floored at 0.05; e.g. values 1,1,1 give variance 0 and deviation 0.05,
            // keeping divisions in distance scoring bounded.
            deviations[d] = Math.Max(0.05, Math.Sqrt(Math.Max(
                0,
                loaded.Length == 0 ? 0 : squares[d] / loaded.Length - mean * mean)));
        }
        // ToDictionary requires every loaded track key to be distinct.
        var next = new MixCatalogSnapshot(
            loaded,
            loaded.ToDictionary(t => t.Key, StringComparer.Ordinal),
            deviations);
        Volatile.Write(ref snapshot, next);
        revision = changed;
        catalogEpoch = epoch;
        }
    }
    /// <summary>
    /// Adds (direction 1) or removes (direction -1) one vector's contribution to the sums and
    /// squared sums.
    /// </summary>
    private void Accumulate(float[] vector, int direction)
    {
        for (var d = 0; d < vector.Length; d++)
        {
            sums[d] += direction * (double)vector[d];
            squares[d] += direction * (double)vector[d] * vector[d];
        }
    }
}
