/*
 * Keeps per-track preview work and preview cache records in a local database, with each method
 * running named SQL statements from SqlStatements through LocalDatabase helpers. Work is queued by
 * key, by server id or by reconciling pages of ids. A worker then claims a lease, renews it while
 * busy and finishes it with a state. Observe, Ready, Failed, Missing and Remove update cache
 * entries, and Status and Progress read counters. Multi-row writes share one transaction. Reads
 * open their own read connection.
 */
using System.Globalization;
using Dapper;

namespace Privelix.LocalStorage;

public sealed record PreviewCounts(
    long Total,
    long Ready);

public sealed class PreviewRepository(string? databasePath = null) : IPreviewRepository, IPreviewWorkRepository
{
    /// <summary>
    /// A null constructor argument falls back to LocalDatabase.LibraryPath, and the fallback is
    /// read again on every access.
    /// </summary>
    private string DatabasePath => databasePath ?? LocalDatabase.LibraryPath;

    public void Recover() =>
        LocalDatabase.Write(DatabasePath, SqlStatements.Get("Previews.Recover"));

    public void Enqueue(IEnumerable<string> keys)
    {
        // Duplicates are dropped with ordinal comparison, so keys that differ only in case are
        // both queued. Every key goes through LocalDatabase.Key inside one transaction.
        var batch = keys.Distinct(StringComparer.Ordinal).ToArray();
        LocalDatabase.WriteTransaction(DatabasePath, (db, tx) =>
        {
            foreach (var key in batch)
                db.Execute(SqlStatements.Get("Previews.Enqueue"), new
                {
                    Key = LocalDatabase.Key(key)
                }, tx);
        });
    }

    /// <summary>
    /// Walks ids in pages after a cursor and queues each page. It returns false as soon as
    /// shouldPause answers true, and true once a page comes back empty.
    /// </summary>
    public bool ReconcileMissing(Func<bool>? shouldPause = null)
    {
        var lastId = 0L;
        while (true)
        {
            // The pause check runs before each page is read, so a pause never lands between
            // reading a page and writing it.
            if (shouldPause?.Invoke() == true) return false;

            long[] page;
            using (var db = LocalDatabase.OpenRead(DatabasePath))
                page = db.Query<long>(SqlStatements.Get("Previews.ReconcilePage"),
                        param: new
                        {
                            After = lastId
                        })
                    .ToArray();
            if (page.Length == 0) return true;

            // The last element becomes the next cursor, so the page query must return ids in
            // ascending order. For example, page [5, 9, 12] sets lastId to 12, and the next query
            // asks for ids after 12.
            var maximum = page[^1];
            LocalDatabase.WriteTransaction(DatabasePath, (db, tx) => db.Execute(
                SqlStatements.Get("Previews.EnqueueMissing"),
                new
                {
                    Ids = page
                }, tx));
            lastId = maximum;
        }
    }

    public void EnqueueServerIds(IEnumerable<long> ids)
    {
        // Repeated ids are removed before the single transaction, so each id is queued once per
        // call.
        var batch = ids.Distinct().ToArray();
        LocalDatabase.WriteTransaction(DatabasePath, (db, tx) =>
        {
            foreach (var id in batch)
                db.Execute(SqlStatements.Get("Previews.EnqueueServer"), new
                {
                    Id = id
                }, tx);
        });
    }

    /// <summary>
    /// Each claim gets a fresh owner string and a deadline ten minutes after now. It returns null
    /// when the statement yields no row.
    /// </summary>
    public PreviewLease? Claim() =>
        LocalDatabase.WriteTransaction(DatabasePath,
            (db, tx) => db.QuerySingleOrDefault<PreviewLease>(
                SqlStatements.Get("Previews.Claim"),
                new
                {
                    Now = DateTime.UtcNow.Ticks,
                    Deadline = DateTime.UtcNow.AddMinutes(10).Ticks,
                    Owner = Guid.NewGuid().ToString("N")
                }, tx));

    public PreviewWorkTrack? WorkTrack(long id)
    {
        using var db = LocalDatabase.OpenRead(DatabasePath);
        return db.QuerySingleOrDefault<PreviewWorkTrack>(SqlStatements.Get("Previews.WorkTrack"),
            new
            {
                Id = id
            });
    }

    /// <summary>
    /// delaySeconds shifts the Next tick value forward from now. With the default 0, Next is the
    /// current time.
    /// </summary>
    public void Finish(PreviewLease lease, string state, string? error = null, int delaySeconds = 0) =>
        LocalDatabase.WriteCommand(DatabasePath, SqlStatements.Get("Previews.FinishWork"),
            new
            {
                lease.TrackId,
                lease.Revision,
                lease.Owner,
                State = state,
                Error = error,
                Next = DateTime.UtcNow.AddSeconds(delaySeconds).Ticks
            });

    /// <summary>
    /// The deadline is pushed to ten minutes from the moment of renewal, not from the old deadline,
    /// so a long job must call this again before that window ends.
    /// </summary>
    public void Renew(PreviewLease lease) => LocalDatabase.WriteCommand(DatabasePath,
        SqlStatements.Get("Previews.Renew"),
        new
        {
            lease.TrackId,
            lease.Revision,
            lease.Owner,
            Deadline = DateTime.UtcNow.AddMinutes(10).Ticks
        });

    public PreviewStatus Status()
    {
        // Without a database file, all five counters are returned as zero and no connection is
        // opened.
        if (!File.Exists(DatabasePath))
            return new PreviewStatus(0, 0, 0, 0, 0);
        using var db = LocalDatabase.OpenRead(DatabasePath);
        return db.QuerySingle<PreviewStatus>(
            SqlStatements.Get("Previews.Status"),
            new
            {
                Now = DateTime.UtcNow.Ticks
            });
    }

    public PreviewCounts Progress()
    {
        // A missing database file gives zero totals instead of an error.
        if (!File.Exists(DatabasePath))
            return new PreviewCounts(0, 0);
        using var db = LocalDatabase.OpenRead(DatabasePath);
        return db.QuerySingle<PreviewCounts>(SqlStatements.Get("Previews.Progress"));
    }

    public void Observe(IEnumerable<PreviewTrack> tracks, string run)
    {
        var batch = tracks.ToArray();
        LocalDatabase.WriteTransaction(DatabasePath, (db, tx) =>
        {
            foreach (var t in batch)
            {
                db.Execute(SqlStatements.Get("Previews.Observe"),
                    new
                    {
                        Id = t.ServerId,
                        SourceKey = string.IsNullOrWhiteSpace(t.Source)
                            ? null
                            : LocalDatabase.SourceKey(t.Source),
                        Start = t.Start,
                        Path = $@"Previews\{t.ServerId}.preview",
                        Run = run
                    }, tx);
                // BindServer runs right after Observe for the same id in the same transaction, so
                // both rows change together or not at all.
                db.Execute(
                    SqlStatements.Get("Previews.BindServer"),
                    new
                    {
                        Id = t.ServerId
                    }, tx);
            }
        });
    }

    public void Ready(long serverId, string relativePath, long size, DateTime generated) =>
        LocalDatabase.WriteTransaction(DatabasePath, (db, tx) =>
        {
            // The row is first upserted through Observe with no source, run or start, so Ready has
            // a row to update.
            db.Execute(SqlStatements.Get("Previews.Observe"), new
                {
                    Id = serverId,
                    SourceKey = (string?)null,
                    Start = 0,
                    Path = relativePath,
                    Run = (string?)null
                },
                tx);
            db.Execute(SqlStatements.Get("Previews.Ready"), new
                {
                    Id = serverId,
                    RelativePath = relativePath,
                    Size = size,
                    Generated = generated.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)
                }, tx);
        });

    public void Failed(long serverId, string error) => LocalDatabase.WriteCommand(DatabasePath,
        SqlStatements.Get("Previews.Failed"),
        new
        {
            Id = serverId,
            Error = error
        });

    public long[] Unseen(string run)
    {
        using var db = LocalDatabase.OpenRead(DatabasePath);
        return db.Query<long>(SqlStatements.Get("Previews.Unseen"),
                new
                {
                    Run = run
                })
            .ToArray();
    }

    public void Remove(long serverId) => LocalDatabase.WriteCommand(DatabasePath,
        SqlStatements.Get("Previews.Delete"),
        new
        {
            Id = serverId
        });

    public PreviewFile[] CachedFiles(long after)
    {
        using var db = LocalDatabase.OpenRead(DatabasePath);
        return db.Query<PreviewFile>(SqlStatements.Get("Previews.CachedFiles"),
                new
                {
                    After = after
                })
            .ToArray();
    }

    /// <summary>
    /// Marking a preview missing and queueing the same id for regeneration happen in one
    /// transaction.
    /// </summary>
    public void Missing(long serverId) => LocalDatabase.WriteTransaction(DatabasePath, (db, tx) =>
    {
        db.Execute(SqlStatements.Get("Previews.Missing"),
            new
            {
                Id = serverId
            }, tx);
        db.Execute(
            SqlStatements.Get("Previews.EnqueueServer"),
            new
            {
                Id = serverId
            }, tx);
    });
}
