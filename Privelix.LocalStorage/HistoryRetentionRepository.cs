/*
 * Deletes old event rows from an operational database at most once every ten days per file, and
 * never from analysis.db. A checkpoint setting in the same database records the last finished
 * pass. Reading the checkpoint, the deletes and the checkpoint write all share one write
 * transaction. Each statement deletes at most BatchSize rows, and the checkpoint moves forward
 * only when no statement reached that limit, so a backlog is worked off over later calls.
 */
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace Privelix.LocalStorage;

/// <summary>
/// Result of checking or pruning one operational event table.
/// </summary>
public sealed record HistoryRetentionResult(
    bool Ran,
    int DeletedRows,
    bool MorePending);

/// <summary>
/// Deletes completed operational history on a bounded interval.
/// </summary>
public sealed class HistoryRetentionRepository : IHistoryRetentionRepository
{
    private const int BatchSize = 10000;
    private const string checkpoint = "history_retention_completed_ticks";
    private readonly int days;

    /// <summary>
    /// Creates a retention maintenance repository.
    /// </summary>
    public HistoryRetentionRepository(int days = 30)
    {
        this.days = days;
    }

    /// <summary>
    /// Deletes completed history only when the 10-day checkpoint is due.
    /// </summary>
    public HistoryRetentionResult PruneIfDue(string databasePath)
    {
        // The days value is checked on each call rather than in the constructor; zero or a
        // negative value throws here.
        if (days < 1) throw new ArgumentOutOfRangeException(nameof(days));
        if (!File.Exists(databasePath)) return new(false, 0, false);
        string file = Path.GetFileName(databasePath);
        if (file.Equals("analysis.db", StringComparison.OrdinalIgnoreCase))
        {
            return new(false, 0, false);
        }
        return LocalDatabase.WriteTransaction(databasePath, (db, transaction) =>
        {
            var now = DateTime.UtcNow;
            var last = LocalDatabase.Scalar(
                db, transaction, SqlStatements.Get("Settings.Read"),
                ("$key", checkpoint)) as string;
            // Pruning is skipped only when the stored ticks parse, are not in the future and are
            // less than ten days old. A three-day-old checkpoint skips; a missing, unparsable or
            // future value lets pruning run.
            if (long.TryParse(last, out long ticks) && ticks <= now.Ticks && now.Ticks - ticks < TimeSpan.TicksPerDay * 10)
            {
                return new HistoryRetentionResult(false, 0, false);
            }
            // The cutoff is passed both as UTC ticks and as local-time text; each statement uses
            // whichever form its SQL expects.
            var parameters = new[]
            {
                ("$cutoff", (object)now.AddDays(-days).Ticks),
                ("$local_cutoff", (object)now.ToLocalTime().AddDays(-days)
                    .ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)),
                ("$limit", (object)BatchSize),
            };
            string[] ids = file.Equals("scanner.db", StringComparison.OrdinalIgnoreCase)
                ? new[] { "Retention.ScanErrors", "Retention.ScanWork", "Retention.ScanRuns" }
                : new[] { "Retention.Outbox" };
            int deleted = 0;
            bool more = false;
            foreach (string id in ids)
            {
                int changed = LocalDatabase.Execute(db, transaction, SqlStatements.Get(id), parameters);
                deleted += changed;
                // Exactly 10000 changed rows marks the statement as possibly unfinished, as when
                // 25000 rows are eligible.
                more |= changed >= BatchSize;
            }
            // Without a new checkpoint, the next call runs again instead of waiting ten days.
            if (!more)
            {
                LocalDatabase.Execute(db, transaction, SqlStatements.Get("Settings.Write"),
                    ("$key", checkpoint),
                    ("$value", now.Ticks.ToString(CultureInfo.InvariantCulture)));
            }
            return new HistoryRetentionResult(true, deleted, more);
        });
    }
}
