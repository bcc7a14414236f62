namespace Privelix.AudioAnalysis;

/// <summary>
/// Descriptors of the music's style: the whole-track vocal and lead-instrument estimates, the detected
/// chord progression, the audio semantic embedding, and summaries of the audio itself — rhythm,
/// onset envelope, energy envelope, harmonic rhythm, tempo and dynamic range.
/// </summary>
/// <param name="Vocals">Whole-track voice estimate.</param>
/// <param name="LeadInstrument">Whole-track lead-instrument estimate.</param>
/// <param name="Progression">The detected chord progression.</param>
/// <param name="ProgressionConfidence">The confidence in the detected progression.</param>
/// <seealso cref="ChordEvent"/>
/// <seealso cref="ChordSection"/>
/// <seealso cref="ChordMotif"/>
public sealed record StyleCharacteristics(
    DescriptorEstimate Vocals,
    DescriptorEstimate LeadInstrument,
    ChordMotif[] Progression,
    double ProgressionConfidence)
{
    /// <summary>The audio semantic embedding; empty unless set.</summary>
    public float[] AudioEmbedding { get; init; } = System.Array.Empty<float>();

    /// <summary>The rhythm profile; empty unless set.</summary>
    public float[] Rhythm { get; init; } = System.Array.Empty<float>();

    /// <summary>The energy envelope profile; empty unless set.</summary>
    public float[] EnergyEnvelope { get; init; } = System.Array.Empty<float>();

    /// <summary>The onset envelope profile; empty unless set.</summary>
    public float[] OnsetEnvelope { get; init; } = System.Array.Empty<float>();

    /// <summary>The harmonic-rhythm profile; empty unless set.</summary>
    public float[] HarmonicRhythm { get; init; } = System.Array.Empty<float>();

    /// <summary>The tempo in beats per minute.</summary>
    public double Tempo { get; init; }

    /// <summary>How much the tempo estimate signifies.</summary>
    public double BeatConfidence { get; init; }

    /// <summary>The track's dynamic range in decibels.</summary>
    public double DynamicRangeDb { get; init; }

    /// <summary>Seconds of the track this summary describes.</summary>
    public double AnalyzedSeconds { get; init; }

    /// <summary>Seconds the semantic embedding covers.</summary>
    public double SemanticSeconds { get; init; }

    /// <summary>How consistent the semantic content is along the track.</summary>
    public double SemanticConsistency { get; init; }
}

/// <summary>
/// One contiguous run of the decoded beats, with the chord events it holds.
/// </summary>
/// <param name="StartSeconds">The run's start.</param>
/// <param name="DurationSeconds">The run's length.</param>
/// <param name="Events">The run's chord events, in time order.</param>
public sealed record ChordSection(double StartSeconds, double DurationSeconds, ChordEvent[] Events);

/// <summary>
/// One chord pattern and its weight.
/// </summary>
/// <param name="Pattern">The chord's pattern.</param>
/// <param name="Weight">The accumulated weight.</param>
/// <seealso cref="ChordEvent"/>
/// <seealso cref="ChordSection"/>
/// <seealso cref="StyleCharacteristics"/>
public readonly record struct ChordMotif(int Pattern, float Weight);
