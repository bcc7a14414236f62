/*
 * Key and chord helpers that work on a shared feature array. Keys reads the 12-value chroma at
 * 24–35 and writes 24 key correlations at 128–151. Summary picks the leading label from any
 * 24-score block, and Chord scores one chroma frame against 24 triads.
 */
using System;
using System.Linq;

namespace Privelix.AudioAnalysis;

/// <summary>Provides fixed-length key discrimination and transparent chord labels.</summary>
public static class TonalFeatures
{
    private static readonly double[] major = [6.35, 2.23, 3.48, 2.33, 4.38, 4.09, 2.52, 5.19, 2.39, 3.66, 2.29, 2.88];
    private static readonly double[] minor = [6.33, 2.68, 3.52, 5.38, 2.6, 3.53, 2.54, 4.75, 3.98, 2.69, 3.34, 3.17];
    private static readonly string[] notes = ["C", "C#", "D", "Eb", "E", "F", "F#", "G", "Ab", "A", "Bb", "B"];

    /// <summary>
    /// Indices 0–11 are major keys on that root and 12–23 are minor; for example, 21 gives "A
    /// minor".
    /// </summary>
    public static string Label(int index) => notes[index % 12] + (index < 12 ? " major" : " minor");

    /// <summary>Adds 24 zero-mean key correlations after the averaged chromagram.</summary>
    public static void Keys(float[] features)
    {
        double mean = Enumerable.Range(0, 12).Average(i => features[24 + i]);
        for (var key = 0; key < 24; key++)
        {
            var profile = key < 12 ? major : minor;
            var profileMean = profile.Average();
            double dot = 0, a = 0, b = 0;
            for (var note = 0; note < 12; note++)
            {
                var x = features[24 + note] - mean;
                // Rotating the profile by the key root aligns its tonic with that pitch class; for
                // example, key 2 reads profile[0] at note 2.
                var y = profile[(note - key % 12 + 12) % 12] - profileMean;
                dot += x * y; a += x * x; b += y * y;
            }
            // A correlation in [-1, 1]; a flat chroma yields about 0 thanks to the 1e-20 term.
            features[128 + key] = (float)(dot / Math.Sqrt(a * b + 1e-20));
        }
    }

    public static int Chord(double[] chroma, out double confidence)
    {
        var best = 0; var bestScore = 0d; var second = 0d;
        var norm = Math.Sqrt(chroma.Sum(v => v * v)) + 1e-12;
        for (var index = 0; index < 24; index++)
        {
            var root = index % 12;
            // Major triads take the third four semitones up and minor triads three. The score is
            // the chroma's projection onto an equal-weight triad.
            var third = (root + (index < 12 ? 4 : 3)) % 12;
            var fifth = (root + 7) % 12;
            var score = (chroma[root] + chroma[third] + chroma[fifth]) / (Math.Sqrt(3) * norm);
            if (score > bestScore) { second = bestScore; bestScore = score; best = index; }
            else if (score > second) second = score;
        }
        // Confidence is the margin over the runner-up; an exact tie keeps the earlier index and
        // gives 0.
        confidence = Math.Max(0, bestScore - second);
        return best;
    }

    public static (string Key, double KeyConfidence) Summary(float[] values, int offset)
    {
        var ranked = Enumerable.Range(0, 24).OrderByDescending(i => values[offset + i]).Take(2).ToArray();
        var confidence = values[offset + ranked[0]] - values[offset + ranked[1]];
        // For example, top scores of 0.61 and 0.60 leave a 0.01 margin, so the result is
        // "Unknown".
        return confidence < 0.02 ? ("Unknown", 0) : (Label(ranked[0]), Math.Clamp(confidence, 0d, 1d));
    }
}
