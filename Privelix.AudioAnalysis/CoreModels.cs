namespace Privelix.AudioAnalysis;

/// <summary>Aggregate counts produced by ingestion and offline analysis.</summary>
public sealed record AnalysisCounts(int Total, int Ready, int Failed)
{
    public int Rejected { get; init; }
}
