/*
 * Collects analysis writes and track-metadata writes from concurrent callers in two queues, then
 * hands both to the repository in a single WriteBatch call on Commit. Reads go straight to the
 * store or the library, so they see only committed data, never queued writes. Analysis writes are
 * prepared when enqueued, so the source snapshot and any previous signature are captured at that
 * moment, not at commit.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Privelix.LocalStorage;

namespace Privelix.AudioAnalysis;

public sealed class AnalysisWriteBatch : IAnalysisStore, ITrackRepository
{
    private readonly AnalysisStore store;
    private readonly IAnalysisRepository repository;
    private readonly LibraryStore library;
    private readonly ConcurrentQueue<AnalysisWrite> analysis = new();
    private readonly ConcurrentQueue<TrackWrite> metadata = new();
    internal AnalysisWriteBatch(AnalysisStore store, IAnalysisRepository repository, LibraryStore library) { this.store = store; this.repository = repository; this.library = library; }
    public void Save(AnalyzedTrack track) => analysis.Enqueue(store.Prepare(track.Input, track.SourceLength, track.SourceWriteTicks, track.Signature, null, 0));
    public void RecordFailure(TrackInput input, Exception error) => analysis.Enqueue(store.PrepareFailure(input, error));
    public AnalyzedTrack? Find(TrackInput input, bool requireCurrentSimilarity = true) => store.Find(input, requireCurrentSimilarity);
    public bool IsRejected(TrackInput input) => store.IsRejected(input);
    public List<AnalyzedTrack> ReadCatalog(bool includeFingerprints = false) => store.ReadCatalog(includeFingerprints);
    public IEnumerable<AnalyzedTrack> ReadFingerprints() => store.ReadFingerprints();
    public AnalysisCounts Counts() => store.Counts();

    /// <summary>
    /// Same as the full overload with no index state, no snapshot and analysisOnly false.
    /// </summary>
    public void Save(string path, string source, string json, string tags, double start, double duration, long? centralId) =>
        Save(path, source, json, tags, start, duration, centralId, null);

    public void Save(string path, string source, string json, string tags, double start, double duration, long? centralId, string? indexState,
        TrackMetadataSnapshot? snapshot = null, bool analysisOnly = false) =>
        metadata.Enqueue(new TrackWrite(path, source, json, tags, start, duration, centralId, indexState, snapshot, analysisOnly));

    public StoredTrack? Find(string path) => library.Find(path);
    public List<StoredTrack> Tracks(bool pendingSyncOnly = false) => library.Tracks(pendingSyncOnly);
    /// <summary>
    /// Deletion is refused for the whole batch and always throws.
    /// </summary>
    public void Delete(string path) => throw new InvalidOperationException("Analysis batches cannot delete catalog tracks.");
    /// <summary>
    /// Nothing is persisted until Commit is called. The queues are cleared only after WriteBatch
    /// returns, so if it throws the queued writes stay in place.
    /// </summary>
    public void Commit()
    {
        repository.WriteBatch(analysis.ToArray(), metadata.ToArray());
        analysis.Clear();
        metadata.Clear();
    }
}
