/*
 * Turns per-frame energy and onset series into fixed-size rhythm and envelope vectors, then merges
 * those vectors into song-level envelopes. Describe handles one window: it computes 64
 * tempo-relative autocorrelation taps and two 32-bin averages, and returns a section starting at 0
 * that callers shift to its real offset. SongEnvelope maps each section's bins onto 32 equal
 * slices of the whole song. IsValid checks cached sections against the same sizes and ranges.
 */
using System;
using System.Linq;

namespace Privelix.AudioAnalysis;

/// <summary>Derives fixed-length temporal descriptors from synchronized PCM windows.</summary>
public static class TemporalFeatures
{
    public const int RhythmCount = 64;
    public const int EnvelopeCount = 32;

    /// <summary>Returns whether a loaded cached section has all required temporal fields.</summary>
    public static bool IsValid(AcousticSection section) =>
        double.IsFinite(section.StartSeconds) && section.StartSeconds >= 0d &&
        double.IsFinite(section.DurationSeconds) && section.DurationSeconds > 0d &&
        double.IsFinite(section.Tempo) && section.Tempo is >= 0d and <= 300d &&
        double.IsFinite(section.BeatConfidence) && section.BeatConfidence is >= 0d and <= 1d &&
        Valid(section.Rhythm, RhythmCount, 1d) && Valid(section.Energy, EnvelopeCount, 1d) &&
        Valid(section.Onsets, EnvelopeCount, double.MaxValue);

    /// <summary>
    /// Null or wrong-length arrays fail. Every value must be finite and within [0, maximum], so
    /// onsets, given double.MaxValue, are effectively bounded only below.
    /// </summary>
    private static bool Valid(float[]? values, int count, double maximum) =>
        values?.Length == count && values.All(v => float.IsFinite(v) && v >= 0f && v <= maximum);

    /// <summary>Creates per-section features from onsets, energy, estimated tempo and confidence.</summary>
    public static AcousticSection Describe(
        System.Collections.Generic.IReadOnlyList<double> energy,
        System.Collections.Generic.IReadOnlyList<double> onsets, double seconds, double tempo, double confidence)
    {
        // Zeroes the first onset in a copy, so that frame enters neither the mean nor the lag
        // products.
        onsets = onsets.Select((value, index) => index == 0 ? 0d : value).ToArray();
        var rhythm = new float[RhythmCount];
        var onsetMean = onsets.Count == 0 ? 0d : onsets.Average();
        const double HopSeconds = (double)AnalysisFormat.HopSize / AnalysisFormat.SampleRate;
        // Frames per beat at the given tempo; 100 BPM is used when tempo is zero or negative.
        var beatFrames = 60d / HopSeconds / (tempo > 0 ? tempo : 100d);
        for (var tap = 0; tap < rhythm.Length; tap++)
        {
            // Tap t probes a lag of (t+1)/8 beats, so the 64 taps span eight beats. For example,
            // 40 frames per beat gives lags 5, 10, … 320 frames, never below 1.
            var lag = Math.Max(1, (int)Math.Round(beatFrames * (tap + 1) / 8d));
            // A lag of half the series or more is skipped, which leaves that tap at 0.
            if (lag >= onsets.Count / 2) continue;
            double sum = 0, leftEnergy = 0, rightEnergy = 0;
            for (var index = lag; index < onsets.Count; index++)
            {
                // Only onset excess above the mean is correlated, giving a normalized
                // half-wave-rectified autocorrelation.
                var left = Math.Max(0d, onsets[index] - onsetMean);
                var right = Math.Max(0d, onsets[index - lag] - onsetMean);
                sum += left * right; leftEnergy += left * left; rightEnergy += right * right;
            }
            // The 1e-20 term keeps flat input at 0 instead of NaN. Clamping keeps each tap within
            // [0, 1], as IsValid requires.
            rhythm[tap] = (float)Math.Clamp(sum / Math.Sqrt(leftEnergy * rightEnergy + 1e-20), 0d, 1d);
        }
        return new(0d, seconds, tempo, confidence, rhythm, Envelope(energy), Envelope(onsets));
    }

    private static float[] Envelope(System.Collections.Generic.IReadOnlyList<double> values)
    {
        var result = new float[EnvelopeCount];
        if (values.Count == 0) return result;
        for (var tenth = 0; tenth < result.Length; tenth++)
        {
            // Bin i averages indices [i·n/32, (i+1)·n/32), widened to at least one index. For
            // example, n = 10 puts index 0 in bins 0 through 3, so short series repeat values.
            var start = tenth * values.Count / result.Length;
            var end = Math.Min(values.Count, Math.Max(start + 1, (tenth + 1) * values.Count / result.Length));
            double sum = 0;
            for (var index = start; index < end; index++) sum += values[index];
            result[tenth] = (float)(sum / Math.Max(1, end - start));
        }
        return result;
    }

    /// <summary>Time-aligns section envelopes to equal parts of a song, then normalizes the maximum.</summary>
    public static float[] SongEnvelope(AcousticSection[] sections, bool onset)
    {
        var accumulated = new double[EnvelopeCount]; var weights = new double[EnvelopeCount];
        // Song length is the latest section end; sections must be non-empty, or Max throws.
        var total = sections.Max(s => s.StartSeconds + s.DurationSeconds);
        foreach (var section in sections)
        {
            var values = onset ? section.Onsets : section.Energy;
            for (var index = 0; index < values.Length; index++)
            {
                var start = section.StartSeconds + section.DurationSeconds * index / values.Length;
                var end = section.StartSeconds + section.DurationSeconds * (index + 1) / values.Length;
                // Each envelope value covers a time span and is added to every song bin it
                // overlaps, weighted by the overlapping seconds.
                var first = Math.Clamp((int)(start / total * EnvelopeCount), 0, EnvelopeCount - 1);
                var last = Math.Clamp((int)(end / total * EnvelopeCount), 0, EnvelopeCount - 1);
                for (var bin = first; bin <= last; bin++)
                {
                    var overlap = Math.Max(0, Math.Min(end, total * (bin + 1) / EnvelopeCount) -
                        Math.Max(start, total * bin / EnvelopeCount));
                    accumulated[bin] += values[index] * overlap; weights[bin] += overlap;
                }
            }
        }
        // Bins that no section covers divide 0 by 1e-12 and stay 0.
        var result = accumulated.Select((value, i) => (float)(value / Math.Max(weights[i], 1e-12))).ToArray();
        var maximum = result.Max();
        // Scales so the largest bin is 1, unless every bin is near zero.
        if (maximum > 1e-12) for (var i = 0; i < result.Length; i++) result[i] /= maximum;
        return result;
    }
}
