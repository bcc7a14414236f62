/*
 * Records the album and track gain in decibels, with flags for whether each value came from tags.
 * A separate record carries the data a gain calculation needs for one track.
 */
namespace Privelix.LocalStorage;

public sealed record ReplayGainValues
{
    public ReplayGainValues()
    {
    }

    public ReplayGainValues(double? albumGainDb, double? trackGainDb, bool albumFromTags, bool trackFromTags)
    {
        AlbumGainDb = albumGainDb;
        TrackGainDb = trackGainDb;
        AlbumFromTags = albumFromTags;
        TrackFromTags = trackFromTags;
    }

    public double? AlbumGainDb { get; init; }
    public double? TrackGainDb { get; init; }
    public bool AlbumFromTags { get; init; }
    public bool TrackFromTags { get; init; }
    /// <summary>
    /// Defaults to true, and the four-argument constructor leaves it that way.
    /// </summary>
    public bool NeedsServerSync { get; init; } = true;
    /// <summary>
    /// Needs both gains present and finite. For example, an album gain of -6.5 with no track gain
    /// is not complete.
    /// </summary>
    public bool Complete => AlbumGainDb is { } album && !double.IsNaN(album) && !double.IsInfinity(album) &&
                            TrackGainDb is { } track && !double.IsNaN(track) && !double.IsInfinity(track);
}

public sealed record ReplayGainTrack(
    long Id,
    string LibraryPath,
    string SourcePath,
    string Metadata,
    double Start,
    double Duration,
    long? ServerId);
