/*
 * Declares preview cache bookkeeping: observing tracks per run, recording ready or failed
 * previews, listing unseen ids and cached files.
 */
namespace Privelix.LocalStorage;

public interface IPreviewRepository
{
    void Observe(IEnumerable<PreviewTrack> tracks, string run);
    void Ready(long serverId, string relativePath, long size, DateTime generated);
    void Failed(long serverId, string error);
    long[] Unseen(string run);
    void Remove(long serverId);
    PreviewFile[] CachedFiles(long after);
    void Missing(long serverId);
}
