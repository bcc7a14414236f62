/*
 * Holds the constants of the current analysis format and checks whether an AudioSignature meets
 * it. A shared summary check covers version, fingerprint prefix, feature count and analyzed time.
 * The Normal and Strong checks build on it with their own semantic, section and similarity rules,
 * and the strength argument picks which one applies. Full in-memory analyses must also carry
 * frames with matching reliability data, while saved analyses are checked against stored byte
 * sizes instead.
 */
namespace Privelix.AudioAnalysis;

using System.Text.Json;
using Privelix.LocalStorage;

public static class AnalysisFormat
{
    public const int Version = 1;
    /// <summary>
    /// Rate of the decoded audio used for acoustic analysis; a sample count divided by it gives
    /// seconds, so 330,750 samples are 30 s.
    /// </summary>
    public const int SampleRate = 11_025;
    public const int WindowSize = 2048;
    public const int HopSize = 512;
    /// <summary>
    /// Full feature vector length; Normal analysis writes 16 averaged semantic scores into slots
    /// 176 to 191, the last 16 of these 192.
    /// </summary>
    public const int FeatureCount = 192;
    public const int FeatureDimension = FeatureCount;
    public const double MaximumSeconds = 135;
    public const string FingerprintPrefix = "mcafp1:";

    /// <summary>
    /// Normal accepts either a Normal or a Strong summary, so Strong results also satisfy a Normal
    /// request; every other strength value needs a Strong summary.
    /// </summary>
    internal static bool IsCurrentSummary(
        AudioSignature? signature,
        AnalysisStrength strength = AnalysisStrength.Strong) => strength switch
    {
        AnalysisStrength.Normal => IsNormalSummary(signature) || IsStrongSummary(signature),
        _ => IsStrongSummary(signature)
    };

    /// <summary>
    /// Older vectors of 44 or 128 features pass here, but both strength checks then require the
    /// full 192.
    /// </summary>
    private static bool IsValidSummary(AudioSignature? signature) =>
        signature is not null
        && signature.Version == Version
        && signature.Fingerprint?.StartsWith(FingerprintPrefix, StringComparison.Ordinal) == true
        && signature.Features?.Length is 44 or 128 or FeatureCount
        && signature.Features.All(float.IsFinite)
        && double.IsFinite(signature.AnalyzedSeconds)
        && signature.AnalyzedSeconds > 0;

    private static bool IsNormalSummary(AudioSignature? signature) =>
        IsValidSummary(signature)
        && signature!.Strength == AnalysisStrength.Normal
        && signature.SimilarityVersion is SimilarityFormat.NormalVersion or SimilarityFormat.Version
        && signature.Features.Length == FeatureCount
        && signature.Music is { SemanticModel.Length: > 0 }
        && signature.Music.RelativeScores is { Length: 16 } normal
        && normal.All(float.IsFinite)
        && signature.Music.Labels is { Length: 16 }
        && double.IsFinite(signature.SimilarityAnalyzedSeconds)
        && signature.SimilarityAnalyzedSeconds > 0
        && signature.SimilarityStartsSeconds is { Length: > 0 }
        && signature.SimilarityStartsSeconds.All(s => double.IsFinite(s) && s >= 0);

    /// <summary>
    /// Each chord must end within its section, with 0.001 s of slack for rounding: in a 10 s
    /// section, a chord at 9.5 s lasting 0.5005 s ends at 10.0005 s and passes. Similarity time
    /// must lie between 30 s and 2700 s, with the same kind of slack at both ends.
    /// </summary>
    private static bool IsStrongSummary(AudioSignature? signature) =>
        IsValidSummary(signature)
        && signature!.Strength == AnalysisStrength.Strong
        && signature.Features.Length == FeatureCount
        && signature.Music
            is { SemanticModel.Length: > 0 } music
        && signature.SimilarityVersion == SimilarityFormat.Version
        && music.RelativeScores is { Length: 44 } scores
        && scores.All(float.IsFinite)
        && music.Labels is { Length: 44 }
        && StyleAnalysis.IsValid(music.Style)
        && signature.AcousticSections is { Length: > 0 } sections
        && sections.All(TemporalFeatures.IsValid)
        && signature.ChordSections is { Length: > 0 } chordSections
        && chordSections.All(section =>
            double.IsFinite(section.StartSeconds)
            && section.StartSeconds >= 0
            && double.IsFinite(section.DurationSeconds)
            && section.DurationSeconds > 0
            && section.Events is not null
            && section.Events.All(chord => chord.Chord is >= -1 and < 24
                && double.IsFinite(chord.StartSeconds)
                && chord.StartSeconds >= 0
                && double.IsFinite(chord.DurationSeconds)
                && chord.DurationSeconds > 0
                && chord.StartSeconds + chord.DurationSeconds <= section.DurationSeconds + 0.001
                && double.IsFinite(chord.Confidence)
                && chord.Confidence is >= 0 and <= 1))
        && double.IsFinite(signature.SimilarityAnalyzedSeconds)
        && signature.SimilarityAnalyzedSeconds is >= 29.999999 and <= 2700.000001
        && signature.SimilarityStartsSeconds is { Length: > 0 }
        && signature.SimilarityStartsSeconds.All(s => double.IsFinite(s) && s >= 0);

    public static bool IsCurrentAnalysis(
        AudioSignature? signature,
        AnalysisStrength strength = AnalysisStrength.Strong) =>
        IsValid(signature) && IsCurrentSummary(signature, strength);

    /// <summary>
    /// Frames are given as stored byte counts rather than arrays: at least 128 bytes, a whole
    /// number of four-byte values (128 bytes is 32), with reliability data of exactly the same size
    /// and encoding 1.
    /// </summary>
    internal static bool IsCurrentSavedAnalysis(
        AudioSignature? signature,
        long frameBytes,
        long reliabilityBytes,
        int encoding,
        AnalysisStrength strength = AnalysisStrength.Strong) =>
        IsValidSummary(signature)
        && encoding == 1
        && frameBytes >= 128
        && frameBytes % sizeof(uint) == 0
        && reliabilityBytes == frameBytes
        && IsCurrentSummary(signature, strength);

    /// <summary>Returns the library lookup key for a track path.</summary>
    public static string LibraryKey(string path) => LocalDatabase.Key(path);

    /// <summary>Determines whether a summary contains all persisted fields used by matching.</summary>
    public static bool IsValid(AudioSignature? signature) =>
        IsValidSummary(signature)
        && signature?.Frames is { Length: >= 32 }
        && signature.Reliability?.Length == signature.Frames!.Length;
}
