/*
 * Immutable records that carry track data: a stored row, a work item, a metadata snapshot and a
 * pending write.
 */
using System.Text.Json;

namespace Privelix.LocalStorage;

public sealed record StoredTrack(long Id, string Path, string Metadata, string Tags, long Revision);
public sealed record TrackWorkItem(long Id, string Path, string SourcePath);
public sealed record TrackMetadataSnapshot(string DetailsJson, string RawTagsJson);
/// <summary>
/// IndexState, Snapshot and AnalysisOnly default to null, null and false, so callers may omit them.
/// </summary>
public sealed record TrackWrite(string Path, string Source, string Metadata, string Tags, double Start, double Duration,
    long? CentralId, string? IndexState = null, TrackMetadataSnapshot? Snapshot = null, bool AnalysisOnly = false);
