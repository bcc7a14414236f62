namespace Privelix.LocalStorage;

public sealed record AnalysisRecord(
    int Version,
    string InputJson,
    long Length,
    long WriteTicks,
    string? SignatureJson,
    string? Error,
    int RejectedVersion,
    byte[]? Frames,
    byte[]? Reliability)
{
    public AnalysisStrength Strength { get; init; }
}

public sealed record AnalysisWrite(
    string LibraryPath,
    string SourcePath,
    AnalysisRecord Entry,
    string State,
    int SimilarityVersion,
    string? Fingerprint);

public sealed record AnalysisStatistics(int Total, int Ready, int Failed, int Rejected);
