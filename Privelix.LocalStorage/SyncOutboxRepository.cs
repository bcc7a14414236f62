/*
 * Captures pending library metadata and analysis changes into batches and marks them delivered,
 * each step inside one write transaction on the library database. A capture chooses between a full
 * and a delta export, reads the selected paths and stamps rows with a new batch id in the same
 * transaction. The returned batch id is what Delivered or AnalysisDelivered take afterwards.
 * Settings rows tie the two sides together: a full metadata delivery sets the analysis full-sync
 * flag, and each analysis delivery records the upload time that throttles the next delta capture.
 */
using Microsoft.Data.Sqlite;

namespace Privelix.LocalStorage;

public interface ISyncOutboxRepository
{
    SyncSnapshot Capture(bool full);
    SyncSnapshot CaptureAnalysis(bool full, int analyzerVersion, int similarityVersion, int featureCount);
    void Delivered(string batchId, bool full = false);
    void AnalysisDelivered(string batchId, bool full);
    bool HasPendingChanges();
}

/// <summary>
/// The store supplies the database path for every transaction and answers HasPendingChanges
/// directly.
/// </summary>
public sealed class SyncOutboxRepository(LibraryStore library) : ISyncOutboxRepository
{
    public bool HasPendingChanges() => library.HasPendingChanges();

    public SyncSnapshot Capture(bool full)
    {
        // Kept because the lambda overwrites full, so each run of the callback starts again from
        // the caller's request.
        var requestedFull = full;
        return LocalDatabase.WriteTransaction(library.DatabasePath, (db, tx) =>
        {
            full = requestedFull;
            // Full only when Sync.CanExportFull reads "1", and then when a full export was
            // requested or deletes exist; a requested full with the flag at "0" becomes a delta,
            // while a delta request with one delete and the flag at "1" becomes full.
            full = LocalDatabase.Scalar(db, tx, SqlStatements.Get("Sync.CanExportFull")) as string == "1"
                && (full || Convert.ToInt64(LocalDatabase.Scalar(db, tx, SqlStatements.Get("Sync.HasDeletes"))) != 0);
            var batch = Guid.NewGuid().ToString("N");
            var paths = new List<string>();
            // The query chosen here and AssignBatch below both receive the same $full value.
            using (var select = LocalDatabase.Command(db, tx, SqlStatements.Get(full ? "Sync.CaptureTracks" : "Sync.CaptureDelta"), ("$full", full ? 1 : 0)))
            using (var reader = select.ExecuteReader())
                while (reader.Read()) paths.Add(reader.GetString(0));
            LocalDatabase.Execute(db, tx, SqlStatements.Get("Sync.AssignBatch"), ("$batch", batch), ("$full", full ? 1 : 0));
            return new SyncSnapshot(batch, full, paths, false);
        });
    }

    public SyncSnapshot CaptureAnalysis(bool full, int analyzerVersion, int similarityVersion, int featureCount)
    {
        var requestedFull = full;
        return LocalDatabase.WriteTransaction(library.DatabasePath, (db, tx) =>
        {
            // A pending full request stored in analysis settings turns a delta call into a full
            // one.
            full = requestedFull || LocalDatabase.Scalar(db, tx, SqlStatements.Get("AnalysisSettings.Read"), ("$key", "analysis_full_sync_pending")) as string == "1";
            var lastUpload = LocalDatabase.Scalar(db, tx, SqlStatements.Get("AnalysisSettings.Read"), ("$key", "analysis_last_upload_ticks")) as string;
            // Delta captures are skipped within five minutes of the last upload: a stamp two
            // minutes old returns an empty snapshot, one six minutes old proceeds, and a stamp
            // later than now or one that does not parse also proceeds.
            if (!full && long.TryParse(lastUpload, out var last) && last <= DateTime.UtcNow.Ticks && DateTime.UtcNow.Ticks - last < TimeSpan.FromMinutes(5).Ticks)
            {
                // Empty batch id and no paths, and no rows are stamped.
                return new SyncSnapshot("", false, [], true);
            }

            var batch = Guid.NewGuid().ToString("N");
            // One parameter set is shared by the select and the stamping statement, so both see
            // the same versions and feature count.
            var parameters = new (string, object)[]
            {
                ("$full", full ? 1 : 0), ("$batch", batch), ("$version", analyzerVersion),
                ("$similarity", similarityVersion), ("$features", featureCount),
            };
            var paths = new List<string>();
            using (var select = LocalDatabase.Command(db, tx, SqlStatements.Get(full ? "AnalysisSync.Capture" : "AnalysisSync.CaptureDelta"), parameters))
            using (var reader = select.ExecuteReader())
                while (reader.Read()) paths.Add(reader.GetString(0));
            LocalDatabase.Execute(db, tx, SqlStatements.Get(full ? "AnalysisSync.AssignBatch" : "AnalysisSync.AssignDelta"), parameters);
            // A full capture with nothing to send runs the same clear statement that
            // AnalysisDelivered runs after a full delivery.
            if (full && paths.Count == 0)
            {
                LocalDatabase.Execute(db, tx, SqlStatements.Get("AnalysisSync.ClearFullRequest"));
            }

            return new SyncSnapshot(batch, full, paths, true);
        });
    }

    public void Delivered(string batchId, bool full = false) =>
        LocalDatabase.WriteTransaction(library.DatabasePath, (db, tx) =>
        {
            // Marking the batch and requeuing the analysis rows happen in one transaction, so a
            // metadata delivery is not recorded without the matching analysis requeue.
            LocalDatabase.Execute(db, tx, SqlStatements.Get("Sync.Delivered"), ("$batch", batchId), ("$now", DateTime.UtcNow.Ticks));
            LocalDatabase.Execute(db, tx, SqlStatements.Get(full ? "AnalysisSync.RequeueMetadata" : "AnalysisSync.RequeueDelta"), ("$batch", batchId), ("$full", full ? 1 : 0));
            // This flag makes the next CaptureAnalysis run as full.
            if (full)
            {
                LocalDatabase.Execute(db, tx, SqlStatements.Get("AnalysisSettings.Write"), ("$key", "analysis_full_sync_pending"), ("$value", "1"));
            }
            if (full)
            {
                // Written through Settings.Write, not through the analysis settings statement used
                // above.
                LocalDatabase.Execute(db, tx, SqlStatements.Get("Settings.Write"), ("$key", "metadata_full_delivered_ticks"), ("$value", DateTime.UtcNow.Ticks.ToString()));
            }
        });

    public void AnalysisDelivered(string batchId, bool full) =>
        LocalDatabase.WriteTransaction(library.DatabasePath, (db, tx) =>
        {
            LocalDatabase.Execute(db, tx, SqlStatements.Get("AnalysisSync.Delivered"), ("$batch", batchId), ("$now", DateTime.UtcNow.Ticks));
            // This stamp drives the five-minute throttle in CaptureAnalysis.
            LocalDatabase.Execute(db, tx, SqlStatements.Get("AnalysisSettings.Write"), ("$key", "analysis_last_upload_ticks"), ("$value", DateTime.UtcNow.Ticks.ToString()));
            // Within this method the full request is cleared only for a full delivery.
            if (full)
            {
                LocalDatabase.Execute(db, tx, SqlStatements.Get("AnalysisSync.ClearFullRequest"));
            }
        });
}
