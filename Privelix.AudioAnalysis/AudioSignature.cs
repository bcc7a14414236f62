namespace Privelix.AudioAnalysis;

using System.Text.Json.Serialization;
/// <summary>
/// Audio content comparable across volume changes and format changes.
/// Deliberately retains no decodable audio or persistent file location.
/// </summary>
public sealed record AudioSignature(
    int Version,
    string Fingerprint,
    uint[] Frames,
    uint[] Reliability,
    float[] Features,
    double AnalyzedSeconds,
    double Tempo,
    double BeatConfidence)
{
    /// <summary>
    /// Similarity uses slightly different framing than the matcher that
    /// produced every library signature. Its shape is therefore independent
    /// of <see cref="Version"/> and may still be compared across versions.
    /// </summary>
    public int SimilarityVersion                   { get; init; }
    /// <summary>
    /// Analysis detail that was requested for this signature.
    /// Signatures queued by older clients are solid.
    /// </summary>
    public Privelix.LocalStorage.AnalysisStrength Strength { get; init; } =
        Privelix.LocalStorage.AnalysisStrength.Strong;
    /// <summary>Seconds covered by musical overlap, absent from duration-only distance.</summary>
    public double SimilarityAnalyzedSeconds         { get; init; }
    /// <summary>Relative clip starts, used only to align overlapping audio.</summary>
    public double[] SimilarityStartsSeconds         { get; init; } = [];
    public MusicalSummary Music                    { get; init; }
    /// <summary>Harmony and structure, grouped only as far as their proportions are similar.</summary>
    public ChordSection[] ChordSections            { get; init; } = [];
    /// <summary>
    /// Piano, stereo panning and short-term level changes over time.
    /// </summary>
    public AcousticSection[] AcousticSections      { get; init; } = [];
}
/// <summary>Portable estimates of key, chord and semantic labels.</summary>
public sealed record MusicalSummary(
    string EstimatedKey,
    double KeyConfidence,
    string EstimatedChord,
    double ChordConfidence,
    string SemanticModel,
    string[] Labels,
    float[] RelativeScores)
{
    /// <summary>
    /// Style characteristics of a track.
    /// </summary>
    public StyleCharacteristics Style { get; init; }
}
/// <summary>Labelled relative semantic scores; never an identity judgement.</summary>
public sealed record SemanticScores(
    string Model,
    string[] Labels,
    float[] Scores)
{
    /// <summary>
    /// Full model-space semantic embedding. Unlike <see cref="Scores"/>, which are
    /// relative softmax distances to individual targets, this captures the absolute
    /// placement of the recording within the model's concept space. Suitable for
    /// cosine-distance track-to-genre comparison.
    /// </summary>
    public float[] Embedding { get; init; } = [];
}
/// <summary>A full decode-bearing result whose cache fields remain available.</summary>
public sealed record AnalyzedTrack(
    TrackInput Input,
    long SourceLength,
    long SourceWriteTicks,
    AudioSignature Signature)
{
    [JsonIgnore] public bool ReusedFromCache { get; init; }
}
/// <summary>Close acoustic match between separately retained analyses.</summary>
public sealed record RecordingMatch(string LibraryPath, double Similarity);
