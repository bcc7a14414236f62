/*
 * Holds one track's stored analysis state as read back by AnalysisRepository.CheckBatch, which
 * fills the positional fields and sets Strength separately.
 */
using System;
using System.Text.Json;

namespace Privelix.LocalStorage;

/// <summary>Optimistic-concurrency guard for one analysis write.</summary>
public sealed record AnalysisCheckRow(
    StoredTrack Track,
    string SourcePath,
    int? Version,
    string? InputJson,
    long Length,
    long WriteTicks,
    string? SignatureJson,
    int RejectedVersion,
    long FrameBytes,
    long ReliabilityBytes,
    int Encoding)
{
    public AnalysisStrength Strength { get; init; }
}
