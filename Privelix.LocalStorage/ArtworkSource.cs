namespace Privelix.LocalStorage;

/// <summary>Local artwork evidence for a queued file.</summary>
public sealed record ArtworkSource(long FileId, string SourcePath, string? ArtworkJson);
