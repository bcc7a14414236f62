/*
 * Declares storage for tracks keyed by path: saving with metadata, tags, timing and an optional
 * central id, and finding, listing and deleting them.
 */
using Dapper;

namespace Privelix.LocalStorage;

public interface ITrackRepository
{
    void Save(string path, string source, string metadata, string tags, double start, double duration, long? centralId);
    void Save(string path, string source, string metadata, string tags, double start, double duration, long? centralId, string indexState, TrackMetadataSnapshot? snapshot = null, bool analysisOnly = false);
    StoredTrack? Find(string path);
    List<StoredTrack> Tracks(bool pendingSyncOnly = false);
    void Delete(string path);
}
