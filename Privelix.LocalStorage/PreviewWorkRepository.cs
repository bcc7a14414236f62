/*
 * Declares a preview work queue contract: enqueue by key or server id, claim a lease, renew it,
 * finish it with a state and optional delay, and report status.
 */
using System.Text.Json;

namespace Privelix.LocalStorage;

public interface IPreviewWorkRepository
{
    void Recover();
    void Enqueue(IEnumerable<string> keys);
    void EnqueueServerIds(IEnumerable<long> ids);
    bool ReconcileMissing(Func<bool>? shouldPause = null);
    PreviewLease Claim();
    PreviewWorkTrack WorkTrack(long id);
    void Finish(PreviewLease lease, string state, string? error = null, int delaySeconds = 0);
    void Renew(PreviewLease lease);
    PreviewStatus Status();
}
