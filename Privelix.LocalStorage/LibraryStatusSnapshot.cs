/*
 * An immutable count of library tracks by state.
 */
namespace Privelix.LocalStorage;

public sealed record LibraryStatusSnapshot(
    int Total,
    int Ready,
    int Excluded,
    int Rejected,
    long UpdatedTicks = 0,
    int AnalyzerVersion = 0,
    int SimilarityVersion = 0)
{
    public int Failed { get; init; }
    /// <summary>
    /// Clamped at zero: 10 total, 4 ready, 1 excluded, 2 rejected and 1 failed leaves 2.
    /// </summary>
    public int Remaining => Math.Max(0, Total - Ready - Excluded - Rejected - Failed);
}
