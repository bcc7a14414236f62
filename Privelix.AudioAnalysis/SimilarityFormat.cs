/*
 * Duration picks the best-known length for a track, and EnsureEligibleDuration turns any length
 * outside the accepted window into an AudioContentException.
 */
namespace Privelix.AudioAnalysis;

/// <summary>Holds the similarity format versions and the track duration eligibility check.</summary>
public static class SimilarityFormat
{
    public const int Version = 5;
    public const int NormalVersion = 4;

    /// <summary>
    /// A positive finite segment length wins over the track duration. For example, segment 0 and
    /// duration 180 gives 180, while two non-finite values give 0, which callers treat as unknown.
    /// </summary>
    public static double Duration(TrackInput input) =>
        input.SegmentSeconds > 0 && double.IsFinite(input.SegmentSeconds)
            ? input.SegmentSeconds
            : input.DurationSeconds > 0 && double.IsFinite(input.DurationSeconds) ? input.DurationSeconds : 0d;

    public static void EnsureEligibleDuration(double seconds)
    {
        // The small tolerances let lengths computed by division land just under 30 or just over
        // 2700 seconds and still pass. NaN and infinity always fail.
        if (!double.IsFinite(seconds) || seconds is < 29.999999 or > 2700.000001)
            throw new AudioContentException("Audio excluded from analysis: track duration must be between 30 seconds and 45 minutes.");
    }
}
