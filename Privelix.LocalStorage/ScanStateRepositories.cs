/*
 * Declares contracts for scan runs, the scan index and scan errors. A run is begun, reports its
 * phase and progress, and then ends, while queued tracks are claimed, renewed and completed under
 * an owner string.
 */
namespace Privelix.LocalStorage;

public interface IScanStateRepository
{
    long RunId { get; }
    void Begin(string mode);
    void Progress(string phase, int total, int current);
    (string Phase, int Total, int Current)? Progress();
    void End(string state);
    void Queue(IEnumerable<TrackWorkItem> tracks);
    /// <summary>
    /// Claim returns a nullable owner string, which Renew and Complete take back together with the
    /// track id.
    /// </summary>
    string? Claim(long trackId);
    void Renew(long trackId, string owner);
    void Complete(long trackId, string owner, string? error);
    void Error(string path, string message, string category = "metadata");
    string? Setting(string key);
    void SetSetting(string key, string value);
    void RequestScan();
    void CancelRequest();
    void SuspendRequest();
    bool RestoreInterruptedRequest();
}

public interface IScanIndexRepository
{
    IReadOnlyList<ScanIndexEntry> Load();
    void Save(IEnumerable<ScanIndexUpdate> entries, long scanId);
    bool HasSources();
    bool ObserveSource(string path, long scanId);
    IReadOnlyList<string> SourceKeys();
    void ObserveSources(IEnumerable<string> paths, long scanId);
    void ObserveFiles(IEnumerable<SourceObservation> files, long scanId);
}

public interface IScanErrorRepository
{
    IReadOnlyList<ScanError> ReadLatest();
}
