/*
 * Records for a scored descriptor estimate and a timed chord event.
 */
namespace Privelix.AudioAnalysis;

using System.Text.Json;

public sealed record DescriptorEstimate(string Label, double Confidence, float[] Scores);

public sealed record ChordEvent(double StartSeconds, double DurationSeconds, int Chord, double Confidence);
