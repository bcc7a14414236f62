/*
 * Builds a Normal-strength signature from one track. The main decode is analyzed acoustically, and
 * tracks longer than 180 s add up to two 45 s windows, averaged by analyzed seconds. When a
 * semantic analyzer is given, its scores from up to three 10 s windows at 48 kHz are averaged into
 * the feature vector. Key and chord summaries are then read from the features, and a semantic
 * result must pass the Normal validity check.
 */
namespace Privelix.AudioAnalysis;

using System.IO;
using Privelix.LocalStorage;

internal static class NormalTrackAnalyzer
{
    public static AudioSignature Analyze(
        FfmpegDecoder decoder,
        IMusicSemanticAnalyzer? semantics,
        TrackInput input,
        CancellationToken cancellation,
        string decodedSourcePath,
        bool segmentAlreadyExtracted,
        Func<string>? prepareDecodedSource)
    {
        // When supplied, the callback's path replaces the given one before any decode, and all
        // later windows use it.
        if (prepareDecodedSource is not null)
            decodedSourcePath = prepareDecodedSource();
        var audio = decoder.Decode(input, cancellation, decodedSourcePath, segmentAlreadyExtracted);
        SimilarityFormat.EnsureEligibleDuration(audio.Length / (double)AnalysisFormat.SampleRate);
        var acoustic = AcousticAnalyzer.Analyze(audio, cancellation, allowSilence: false, collectStyle: false);
        var analyzed = acoustic.AnalyzedSeconds;
        var duration = SimilarityFormat.Duration(input);
        // A decode shorter than 134.5 s is taken as the real length when metadata is missing or
        // longer: metadata of 200 s with 120 s analyzed gives 120 s, so no extra windows are
        // decoded.
        if (analyzed < 134.5 && (duration <= 0 || analyzed < duration)) duration = analyzed;
        List<double> starts = [0];
        if (duration > 180)
        {
            // Features are weighted by seconds: 135 s of main audio plus two 45 s windows give
            // weights of 135/225 and 45/225 each. A window that is unavailable is skipped, and its
            // start is not recorded.
            var sum = acoustic.Features.Select(value => value * analyzed).ToArray();
            foreach (var start in new[] { Math.Max(0, duration / 2 - 22.5), duration - 45 }.Distinct())
            {
                cancellation.ThrowIfCancellationRequested();
                try
                {
                    audio = decoder.DecodeWindow(input, start, 45, cancellation, decodedSourcePath, segmentAlreadyExtracted, AnalysisFormat.SampleRate);
                }
                catch (AudioWindowUnavailableException)
                {
                    continue;
                }
                var part = AcousticAnalyzer.Analyze(audio, cancellation, true, collectStyle: false);
                for (var index = 0; index < sum.Length; index++) sum[index] += part.Features[index] * part.AnalyzedSeconds;
                analyzed += part.AnalyzedSeconds;
                starts.Add(start);
            }
            acoustic = acoustic with { Features = sum.Select(value => (float)(value / analyzed)).ToArray() };
        }
        SemanticScores? best = null;
        if (semantics is not null)
        {
            // For 200 s the offsets are 20, 95 and 185 s; tracks of 30 s or less use one window at
            // 0.
            var offsets = duration > 30
                ? new[] { Math.Min(30, duration * 0.1), duration / 2 - 5, Math.Max(0, duration - 15) }.Distinct().ToArray()
                : [0.0];
            var sum = new float[16];
            var count = 0;
            foreach (var offset in offsets)
            {
                cancellation.ThrowIfCancellationRequested();
                try
                {
                    audio = decoder.DecodeWindow(input, offset, 10, cancellation, decodedSourcePath, segmentAlreadyExtracted, 48_000);
                }
                catch (AudioWindowUnavailableException)
                {
                    continue;
                }
                best = semantics.Analyze(audio, cancellation);
                // A window with fewer than 16 scores or labels, or any non-finite score, fails the
                // whole analysis rather than being skipped.
                if (best.Scores.Length < sum.Length || best.Labels.Length < sum.Length || !best.Scores.All(float.IsFinite))
                    throw new InvalidDataException("Invalid Normal semantic features.");
                for (var index = 0; index < sum.Length; index++) sum[index] += best.Scores[index];
                count++;
            }
            if (best is null || count == 0)
                throw new InvalidDataException("No semantic windows available for Normal analysis.");
            for (var index = 0; index < sum.Length; index++) sum[index] /= count;
            Array.Copy(sum, 0, acoustic.Features, 176, sum.Length);
            // The last window's model and labels are kept, its scores are replaced by the average,
            // and its embedding is dropped.
            best = best with { Scores = sum, Labels = best.Labels.Take(sum.Length).ToArray(), Embedding = [] };
        }
        var key = TonalFeatures.Summary(acoustic.Features, 128);
        var chord = TonalFeatures.Summary(acoustic.Features, 152);
        var signature = acoustic with
        {
            SimilarityVersion = SimilarityFormat.Version,
            Strength = AnalysisStrength.Normal,
            SimilarityAnalyzedSeconds = analyzed,
            SimilarityStartsSeconds = starts.ToArray(),
            ChordSections = [],
            AcousticSections = [],
            Music = new(
                key.Key,
                key.KeyConfidence,
                chord.Key,
                chord.KeyConfidence,
                best?.Model ?? "",
                best?.Labels ?? [],
                best?.Scores ?? [])
        };
        // Without semantics the model name is empty, which the Normal check rejects, so that
        // result is returned unchecked.
        if (semantics is not null && !AnalysisFormat.IsCurrentAnalysis(signature, AnalysisStrength.Normal))
            throw new InvalidDataException("The Normal analysis profile failed validation.");
        return signature;
    }
}
