/*
 * Builds a playlist of library keys from seed paths. Seeds found in the catalog lead; other tracks
 * are ranked by distance to their nearest seed, cut to a bounded shortlist, then picked greedily.
 * Each pick weighs that distance against repeated artists and albums, the step from the previous
 * pick and random jitter scaled by variety. Distance compares clamped z-scores using the
 * snapshot's deviations, plus an optional style term.
 */
namespace Privelix.AudioAnalysis;

public static class MixSelection
{
    public static string[] Select(
        MixCatalogSnapshot catalog,
        IEnumerable<string> seedPaths,
        MixOptions options)
    {
        // Paths are normalized through LibraryKey and deduplicated, keeping first-seen order.
        var seedKeys = seedPaths.Select(AnalysisFormat.LibraryKey).Distinct(StringComparer.Ordinal).ToArray();
        var seedSet = seedKeys.ToHashSet(StringComparer.Ordinal);
        var seeds = seedKeys
            .Where(catalog.ByKey.ContainsKey)
            .Select(k => catalog.ByKey[k])
            .ToArray();
        // No seed known to the catalog means no playlist.
        if (seeds.Length == 0) return [];
        var seedGenres = seeds.SelectMany(t => Genres(t.Genre)).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Variety 0..9 maps to 0..1; style 20..200 maps to 0..1, so Style 110 gives 0.5.
        var variety = Math.Clamp(options.Variety, 0, 9) / 9.0;
        const int dimension = AnalysisFormat.FeatureDimension;
        var style = (Math.Clamp(options.Style, 20, 200) - 20) / 180.0;
        double Distance(MixTrack a, MixTrack b)
        {
            double score = 0;
            for (var d = 0; d < dimension; d++)
            {
                // Clamping z to ±4 stops one outlying dimension from dominating; weights then
                // scale dimension bands.
                var z = Math.Clamp((a.Features[d] - b.Features[d]) / catalog.Deviations[d], -4, 4);
                var weight = d < 24
                    ? 1.0
                    : d < 36 ? 1.25
                    : d < 44 ? 1.5
                    : d < 68 ? .75
                    : d < 128 ? .4
                    : d < 152 ? .75 : 1.25;
                score += z * z * weight;
            }
            // Weighted root-mean-square of z, plus style distance when style is above 0.
            return Math.Sqrt(score / dimension) + (style > 0
                ? style * StyleAnalysis.Distance(a.Style, b.Style)
                : 0);
        }
        var count = Math.Clamp(options.Count, 1, 1_000);
        // With at least count seeds, the first count seeds are returned unchanged.
        if (seeds.Length >= count)
        {
            return seeds.Take(count).Select(track => track.Key).ToArray();
        }
        // Retain a distance-ranked shortlist first.
        var factor = count * (2 + (1 - style) * 4 + variety * 8);
        var poolSize = Math.Max(count, (int)factor);
        var genreCache = new Dictionary<string, string[]>(StringComparer.Ordinal);
        // Priorities are negated, so the min-heap root is the farthest candidate, latest on ties;
        // a closer newcomer replaces it, keeping the poolSize nearest.
        var pool = new PriorityQueue<(MixTrack Track, double Distance, long Sequence), (double Distance, long Sequence)>();
        long sequence = 0;
        foreach (var candidate in catalog.Tracks)
        {
            if (seedSet.Contains(candidate.Key)) continue;
            // Genre filtering applies only when requested and seeds have genres; it needs a
            // case-insensitive overlap, and split results are cached per genre string.
            if (options.MatchGenre && seedGenres.Count > 0)
            {
                if (!genreCache.TryGetValue(candidate.Genre, out var genres))
                {
                    genreCache[candidate.Genre] = genres = Genres(candidate.Genre).ToArray();
                }
                if (!genres.Any(seedGenres.Contains)) continue;
            }
            var nearest = double.PositiveInfinity;
            foreach (var seed in seeds) nearest = Math.Min(nearest, Distance(candidate, seed));
            var item = (candidate, nearest, sequence++);
            if (pool.Count < poolSize)
            {
                pool.Enqueue(item, (-nearest, -item.Item3));
            }
            else if (pool.TryPeek(out var worst, out _) && nearest < worst.Distance)
            {
                pool.DequeueEnqueue(item, (-nearest, -item.Item3));
            }
        }
        // Ascending distance, earlier catalog order breaking ties.
        var ranked = pool.UnorderedItems
            .Select(i => i.Element)
            .OrderBy(i => i.Distance)
            .ThenBy(i => i.Sequence)
            .ToList();
        var selected = new List<MixTrack>(count);
        var artists = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        var albums = new Dictionary<(string, string), int>(new AlbumComparer());
        // Blank artists add no tally, and an album is tallied only alongside a non-blank artist.
        void Add(MixTrack track)
        {
            selected.Add(track);
            if (string.IsNullOrWhiteSpace(track.Artist)) return;
            artists[track.Artist] = artists.GetValueOrDefault(track.Artist) + 1;
            if (!string.IsNullOrWhiteSpace(track.Album))
            {
                var album = (track.Artist, track.Album);
                albums[album] = albums.GetValueOrDefault(album) + 1;
            }
        }
        // Seeds go in first so their artists and albums already count against candidates.
        foreach (var seed in seeds) Add(seed);
        while (selected.Count < count && ranked.Count > 0)
        {
            var best = 0;
            var bestScore = double.PositiveInfinity;
            for (var i = 0; i < ranked.Count; i++)
            {
                var candidate = ranked[i].Track;
                artists.TryGetValue(candidate.Artist, out var artistUses);
                albums.TryGetValue((candidate.Artist, candidate.Album), out var albumUses);
                // Lower wins: e.g. distance 1, style 0, one earlier use of the artist, variety 0
                // and no transition term give 0.6 + 0.65 = 1.25.
                var score = ranked[i].Distance * (.6 + style * .4)
                    + artistUses * .65 + albumUses * .4
                    + (selected.Count == 0 ? 0 : Distance(selected[^1], candidate) * .15)
                    + Random.Shared.NextDouble() * variety * .6;
                if (score < bestScore) { bestScore = score; best = i; }
            }
            var track = ranked[best].Track;
            Add(track);
            ranked.RemoveAt(best);
        }
        // Preserve the unavoidable case: explicit seed/genre choices can
        // constrain the library below the requested length.
        return selected.Select(t => t.Key).ToArray();
    }

    /// <summary>
    /// Treats artist/album pairs as equal ignoring case, hashing consistently with that.
    /// </summary>
    private sealed class AlbumComparer : IEqualityComparer<(string, string)>
    {
        public bool Equals((string, string) a, (string, string) b)
            => StringComparer.OrdinalIgnoreCase.Equals(a.Item1, b.Item1) &&
                StringComparer.OrdinalIgnoreCase.Equals(a.Item2, b.Item2);
        public int GetHashCode((string, string) value)
            => HashCode.Combine(
                StringComparer.OrdinalIgnoreCase.GetHashCode(value.Item1),
                StringComparer.OrdinalIgnoreCase.GetHashCode(value.Item2));
    }

    /// <summary>
    /// Splits on semicolons, slashes and commas, trimming and dropping empty parts.
    /// </summary>
    private static IEnumerable<string> Genres(string value)
        => value.Split([';', '/', ','], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
}
