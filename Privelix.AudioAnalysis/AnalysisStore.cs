/*
 * Stores per-track audio analysis through a repository built on a LibraryStore opened at the given
 * database path, and returns a stored result only while its source file is unchanged. On write,
 * Prepare splits a signature into a JSON summary with empty Frames and Reliability arrays plus two
 * little-endian blobs holding those arrays. On read, Entries reverses this: it restores Strength
 * from its own column and, when fingerprints are requested, decodes the blobs. Find and IsRejected
 * accept a record only if its version, its stored input fields, and the length and write ticks
 * from a fresh readSource snapshot all match. Batches reuse Prepare and PrepareFailure to queue
 * writes instead of persisting them.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Privelix.LocalStorage;

namespace Privelix.AudioAnalysis;

public sealed class AnalysisStore : IAnalysisStore
{
    private readonly IAnalysisRepository repository;
    private readonly LibraryStore library;
    /// <summary>
    /// Returns whether a source path exists, with its length and write ticks; a reader passed to
    /// the constructor replaces SourceSnapshot.Read.
    /// </summary>
    private readonly Func<string, SourceSnapshot> readSource;

    public AnalysisStore(string databasePath, Func<string, SourceSnapshot>? sourceReader = null)
    {
        library = new LibraryStore(databasePath);
        repository = new AnalysisRepository(library);
        readSource = sourceReader ?? SourceSnapshot.Read;
    }

    private sealed record Entry(int Version, TrackInput Input, long Length, long WriteTicks, AudioSignature? Signature, string? Error, int RejectedVersion);

    /// <summary>
    /// Deserializes records lazily; a lookup narrows the read to one library path. With
    /// fingerprints true, a signature missing either blob becomes null, so callers see it as
    /// invalid rather than as having empty frames. With fingerprints false, Frames and Reliability
    /// keep their serialized values, which Prepare always writes as empty arrays.
    /// </summary>
    private IEnumerable<Entry> Entries(bool fingerprints, string? lookup = null)
    {
        foreach (AnalysisRecord record in repository.Read(fingerprints, lookup))
        {
            TrackInput input = JsonSerializer.Deserialize<TrackInput>(record.InputJson)!;
            AudioSignature? signature = record.SignatureJson is null ? null : JsonSerializer.Deserialize<AudioSignature>(record.SignatureJson);
            if (signature is not null)
                signature = signature with { Strength = record.Strength };
            if (signature is not null && fingerprints)
                signature = record.Frames is not null && record.Reliability is not null
                    ? signature with { Frames = Decode(record.Frames), Reliability = Decode(record.Reliability) }
                    : null;
            yield return new Entry(record.Version, input, record.Length, record.WriteTicks, signature, record.Error, record.RejectedVersion);
        }
    }

    /// <summary>
    /// Writes each value as four little-endian bytes, e.g. {1, 256} becomes 01 00 00 00 00 01 00
    /// 00; checked makes an oversized length throw instead of wrapping.
    /// </summary>
    private static byte[] Encode(uint[] values)
    {
        byte[] bytes = new byte[checked(values.Length * sizeof(uint))];
        for (int index = 0; index < values.Length; index++)
            BinaryPrimitives.WriteUInt32LittleEndian(bytes.AsSpan(index * sizeof(uint)), values[index]);
        return bytes;
    }

    /// <summary>
    /// A blob whose length is not a multiple of four is rejected as corrupt rather than truncated.
    /// </summary>
    private static uint[] Decode(byte[] bytes)
    {
        if (bytes.Length % sizeof(uint) != 0)
            throw new InvalidDataException("Invalid fingerprint blob length.");
        uint[] values = new uint[bytes.Length / sizeof(uint)];
        for (int index = 0; index < values.Length; index++)
            values[index] = BinaryPrimitives.ReadUInt32LittleEndian(bytes.AsSpan(index * sizeof(uint)));
        return values;
    }

    public AnalyzedTrack? Find(TrackInput input, bool requireCurrentSimilarity = true)
    {
        // SingleOrDefault throws if more than one record comes back for the library path.
        Entry? entry = Entries(true, input.LibraryPath).SingleOrDefault();
        // Source path, start and segment must equal the stored input exactly. PrepareFailure turns
        // off requireCurrentSimilarity so it can still reuse an older signature.
        if (entry is null || entry.Version != 1 || !AnalysisFormat.IsValid(entry.Signature)
            || entry.Input.SourcePath != input.SourcePath || entry.Input.StartSeconds != input.StartSeconds
            || entry.Input.SegmentSeconds != input.SegmentSeconds
            || requireCurrentSimilarity && !AnalysisFormat.IsCurrentAnalysis(entry.Signature))
            return null;
        SourceSnapshot source = readSource(input.SourcePath);
        // Any change in the file's length or write time invalidates the cached analysis.
        if (!source.Exists || source.Length != entry.Length || source.WriteTicks != entry.WriteTicks)
            return null;
        return new AnalyzedTrack(input, entry.Length, entry.WriteTicks, entry.Signature!);
    }

    public bool IsRejected(TrackInput input)
    {
        Entry? entry = Entries(false, input.LibraryPath).SingleOrDefault();
        // Unlike Find, this also requires an equal duration and a rejected version of 1; the
        // signature is not checked.
        if (entry is null || entry.Version != 1 || entry.RejectedVersion != 1
            || entry.Input.SourcePath != input.SourcePath || entry.Input.StartSeconds != input.StartSeconds
            || entry.Input.SegmentSeconds != input.SegmentSeconds || entry.Input.DurationSeconds != input.DurationSeconds)
            return false;
        SourceSnapshot source = readSource(input.SourcePath);
        return source.Exists && source.Length == entry.Length && source.WriteTicks == entry.WriteTicks;
    }

    public void Save(AnalyzedTrack track) => Write(track.Input, track.SourceLength, track.SourceWriteTicks, track.Signature, null);

    public void RecordFailure(TrackInput input, Exception error)
    {
        Persist(PrepareFailure(input, error));
    }

    public AnalysisWriteBatch BeginBatch() => new AnalysisWriteBatch(this, repository, library);

    internal AnalysisWrite PrepareFailure(TrackInput input, Exception error)
    {
        AnalyzedTrack? previous = Find(input, requireCurrentSimilarity: false);
        SourceSnapshot source = readSource(input.SourcePath);
        // The message is cut to at most 2048 characters, e.g. a 5000-character message keeps its
        // first 2048. AudioContentException marks the record rejected (1); any other exception
        // marks it failed. The earlier signature is carried over when Find still accepts it.
        return Prepare(input, source.Length, source.WriteTicks, previous?.Signature, error.Message[..Math.Min(2048, error.Message.Length)],
            error is AudioContentException ? 1 : 0);
    }

    private void Write(TrackInput input, long length, long ticks, AudioSignature signature, string? error, int rejected = 0) => Persist(Prepare(input, length, ticks, signature, error, rejected));

    private void Persist(AnalysisWrite entry) => repository.Write(entry.LibraryPath, entry.SourcePath, entry.Entry, entry.State, entry.SimilarityVersion, entry.Fingerprint);

    internal AnalysisWrite Prepare(TrackInput input, long length, long ticks, AudioSignature? signature, string? error, int rejected)
    {
        // The normalized key replaces LibraryPath both in the serialized input and as the write
        // key.
        input = input with { LibraryPath = LocalDatabase.Key(input.LibraryPath) };
        AnalysisRecord entry = new(AnalysisFormat.Version, JsonSerializer.Serialize(input), length, ticks,
            signature is null ? null : JsonSerializer.Serialize(signature with { Frames = System.Array.Empty<uint>(), Reliability = System.Array.Empty<uint>() }), error, rejected,
            signature is null ? null : Encode(signature.Frames), signature is null ? null : Encode(signature.Reliability)) { Strength = signature?.Strength ?? default };
        // Rejection takes precedence over an error message, and an error takes precedence over
        // ready.
        string state = rejected > 0 ? "rejected" : error is not null ? "failed" : "ready";
        return new AnalysisWrite(input.LibraryPath, input.SourcePath, entry, state, signature?.SimilarityVersion ?? 0, signature?.Fingerprint);
    }

    /// <summary>
    /// Keeps only version 1 records with a current summary and exactly FeatureCount features, all
    /// of them finite; fingerprint arrays are decoded only when requested.
    /// </summary>
    public List<AnalyzedTrack> ReadCatalog(bool includeFingerprints = false) =>
        Entries(includeFingerprints).Where(e => e.Version == 1 && e.Signature is not null
            && AnalysisFormat.IsCurrentSummary(e.Signature) && e.Signature.Features is { Length: AnalysisFormat.FeatureCount } &&
            e.Signature.Features.All(float.IsFinite)).Select(e => new AnalyzedTrack(e.Input, e.Length, e.WriteTicks, e.Signature!)).ToList();

    public IEnumerable<AnalyzedTrack> ReadFingerprints() =>
        Entries(true).Where(e => e.Version == 1 && AnalysisFormat.IsValid(e.Signature))
            .Select(e => new AnalyzedTrack(e.Input, e.Length, e.WriteTicks, e.Signature!));

    public AnalysisCounts Counts()
    {
        // The current analysis and similarity versions are passed in so the repository can count
        // against them.
        AnalysisStatistics statistics = repository.Counts(AnalysisFormat.Version, SimilarityFormat.Version);
        return new AnalysisCounts(statistics.Total, statistics.Ready, statistics.Failed) { Rejected = statistics.Rejected };
    }
}
