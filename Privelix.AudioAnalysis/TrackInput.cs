/*
 * Holds the fields describing one track for analysis, and a file-state stamp of existence, length
 * and last UTC write ticks.
 */
namespace Privelix.AudioAnalysis;

public sealed record TrackInput(
    string LibraryPath,
    string SourcePath,
    string Artist,
    string Album,
    string Title,
    string Genre,
    int Year,
    double DurationSeconds,
    double StartSeconds = 0,
    double SegmentSeconds = 0);

public readonly record struct SourceSnapshot(
    bool Exists,
    long Length,
    long WriteTicks)
{
    /// <summary>
    /// A missing file yields default: Exists false, length and ticks 0.
    /// </summary>
    public static SourceSnapshot Read(string path)
    {
        var info = new FileInfo(path);
        return info.Exists
            ? new SourceSnapshot(true, info.Length, info.LastWriteTimeUtc.Ticks)
            : default;
    }
}
