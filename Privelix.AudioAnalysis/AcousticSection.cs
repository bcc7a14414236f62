/*
 * Immutable per-section tempo, beat confidence and rhythm, energy and onset arrays.
 */
namespace Privelix.AudioAnalysis;

public sealed record AcousticSection(
    double StartSeconds,
    double DurationSeconds,
    double Tempo,
    double BeatConfidence,
    float[] Rhythm,
    float[] Energy,
    float[] Onsets);
