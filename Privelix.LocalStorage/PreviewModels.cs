namespace Privelix.LocalStorage;

public sealed record PreviewLease(long TrackId, long Revision, string Owner);

public sealed record PreviewWorkTrack(string Metadata, long? ServerId);

public sealed record PreviewTrack(long ServerId, string? Source, double Start);

public sealed record PreviewFile(long ServerId, string RelativePath);

public sealed record PreviewStatus(long Total, long Pending, long Running, long Ready, long Failed);
