/*
 * Reads and writes track records in a SQLite library database at DatabasePath, with a shared
 * Current instance on the default path. Saves go through SaveBatch, which runs each record in one
 * WriteTransaction callback. For each record, EnsureTrack resolves the source and track ids. Named
 * statements from SqlStatements then run in a fixed order, and a sync row is queued when the
 * change check reports a difference. Delete tombstones a track and queues a "delete" operation
 * instead of removing the row. Read methods return null, false or empty when the database file
 * does not exist, and open a fresh read connection per call.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json;
using Dapper;
using Microsoft.Data.Sqlite;

namespace Privelix.LocalStorage;


public sealed class LibraryStore : ITrackRepository
{
    /// <summary>
    /// Process-wide instance on the default path; other instances can target other database files.
    /// </summary>
    public static LibraryStore Current { get; } = new();

    public string DatabasePath { get; }
    /// <summary>
    /// A null path falls back to LocalDatabase.LibraryPath.
    /// </summary>
    public LibraryStore(string? databasePath = null) => DatabasePath = databasePath ?? LocalDatabase.LibraryPath;

    public SqliteConnection Open() => LocalDatabase.Open(DatabasePath);
    public SqliteConnection OpenRead() => LocalDatabase.OpenRead(DatabasePath);

    /// <summary>
    /// Must run on the caller's connection and transaction. Both ids are read back by key after
    /// their write statements, so the same code path serves new and existing rows; the source is
    /// keyed by SourceKey and the track by Key.
    /// </summary>
    public long EnsureTrack(SqliteConnection db, SqliteTransaction tx, string libraryPath, string sourcePath)
    {
        LocalDatabase.Execute(db, tx, SqlStatements.Get("Sources.Upsert"), ("$path", sourcePath), ("$key", LocalDatabase.SourceKey(sourcePath)));

        var fileId = Convert.ToInt64(LocalDatabase.Scalar(db, tx, SqlStatements.Get("Sources.FindId"),
            ("$key", LocalDatabase.SourceKey(sourcePath))));

        LocalDatabase.Execute(db, tx, SqlStatements.Get("Tracks.Ensure"), ("$file", fileId), ("$key", LocalDatabase.Key(libraryPath)));

        return Convert.ToInt64(LocalDatabase.Scalar(db, tx, SqlStatements.Get("Tracks.FindId"),
            ("$key", LocalDatabase.Key(libraryPath))));
    }

    /// <summary>
    /// Same as the longer overload with no checkpoint state, no snapshot and analysisOnly false.
    /// </summary>
    public void Save(string path, string source, string metadata, string tags, double start, double duration, long? centralId)
        => Save(path, source, metadata, tags, start, duration, centralId, null);

    /// <summary>
    /// Even a single save goes through SaveBatch, so it gets its own write transaction.
    /// </summary>
    public void Save(string path, string source, string metadata, string tags, double start, double duration, long? centralId,
        string? indexState, TrackMetadataSnapshot? snapshot = null, bool analysisOnly = false)
        => SaveBatch(new[] { new TrackWrite(path, source, metadata, tags, start, duration, centralId, indexState, snapshot, analysisOnly) });

    public void SaveBatch(IEnumerable<TrackWrite> records)
    {
        // Enumerates the input once, before the write transaction opens.
        var batch = records.ToArray();
        LocalDatabase.WriteTransaction(DatabasePath, (db, tx) =>
        {
            // Every record shares one connection and transaction.
            foreach (var record in batch) Save(db, tx, record);
        });
    }

    internal void Save(SqliteConnection db, SqliteTransaction tx,
        TrackWrite record)
    {
        var (path, source, metadata, tags, start, duration, centralId, indexState,
            snapshot, analysisOnly) = record;
        var id = EnsureTrack(db, tx, path, source);

        // Uses the new start and duration, and runs before Tracks.Save.
        LocalDatabase.Execute(db, tx, SqlStatements.Get("Analysis.InvalidateTrack"), ("$id", id), ("$start", start), ("$duration", duration));

        // This check must run before Tracks.Save overwrites the stored JSON. A nonzero result
        // becomes both the $changed parameter and the trigger for the queueing below.
        var changed = Convert.ToInt64(LocalDatabase.Scalar(db, tx, SqlStatements.Get("Tracks.HasChanged"),
            ("$json", metadata), ("$id", id))) != 0;

        LocalDatabase.Execute(db, tx, SqlStatements.Get("Tracks.Save"),
            ("$json", metadata), ("$tags", tags), ("$start", start), ("$duration", duration),
            ("$segment", start.ToString("R", CultureInfo.InvariantCulture)),
            ("$details", snapshot?.DetailsJson), ("$raw", snapshot?.RawTagsJson),
            ("$central", centralId), ("$changed", changed ? 1 : 0), ("$id", id));

        // analysisOnly suppresses only the sync "upsert"; Mix.MarkMetadataChanged still runs for
        // any change.
        if (changed)
        {
            if (!analysisOnly) Enqueue(db, tx, id, "upsert");
            LocalDatabase.Execute(db, tx, SqlStatements.Get("Mix.MarkMetadataChanged"),
                ("$id", id), ("$key", LocalDatabase.Key(path)));
        }

        // An ordinal substring test on the raw metadata text, applied whether or not the metadata
        // changed.
        if (metadata.Contains("mcafp1:", StringComparison.Ordinal))
            LocalDatabase.Execute(db, tx, SqlStatements.Get("AnalysisSync.Enqueue"), ("$id", id));

        // A null indexState leaves any stored checkpoint as it is.
        if (indexState != null)
        {
            LocalDatabase.Execute(db, tx, SqlStatements.Get("Tracks.SaveCheckpoint"),
                ("$id", id), ("$state", indexState));
        }
    }

    /// <summary>
    /// Each queued operation gets a fresh GUID in "N" format (32 hex digits, no hyphens) as its $op
    /// value.
    /// </summary>
    static void Enqueue(SqliteConnection db, SqliteTransaction tx, long id, string operation)
        => LocalDatabase.Execute(db, tx, SqlStatements.Get("Sync.Enqueue"), ("$op", Guid.NewGuid().ToString("N")), ("$kind", operation), ("$id", id));

    public StoredTrack? Find(string path)
    {
        if (!System.IO.File.Exists(DatabasePath)) return null;
        using var db = OpenRead();
        using var cmd = LocalDatabase.Command(db, null, SqlStatements.Get("Tracks.Find"), ("$key", LocalDatabase.Key(path)));
        using var reader = cmd.ExecuteReader();
        // Only the first row is used.
        return reader.Read() ? Read(reader) : null;
    }

    /// <summary>
    /// Reads by column position: columns 0 and 4 are Int64, column 1 must be non-null, and columns
    /// 2 and 3 may be NULL. Tracks.Find must select in this order.
    /// </summary>
    static StoredTrack Read(SqliteDataReader r)
        => new(r.GetInt64(0), r.GetString(1), r.IsDBNull(2) ? null : r.GetString(2), r.IsDBNull(3) ? null : r.GetString(3),
            r.GetInt64(4));

    public List<StoredTrack> Tracks(bool pendingSyncOnly = false)
    {
        if (!File.Exists(DatabasePath)) return new List<StoredTrack>();
        using var db = OpenRead();
        // Dapper maps result columns to StoredTrack by name; the flag is passed as 1 or 0.
        return db.Query<StoredTrack>(SqlStatements.Get("Tracks.List"), new { PendingSyncOnly = pendingSyncOnly ? 1 : 0 }).AsList();
    }

    public string[] LookupPaths()
    {
        if (!File.Exists(DatabasePath)) return Array.Empty<string>();
        using var db = OpenRead();
        return db.Query<string>(SqlStatements.Get("Tracks.LookupPaths")).ToArray();
    }

    /// <summary>
    /// This is a lazy iterator, so the file check and connection open only happen when enumeration
    /// starts. The connection stays open until enumeration ends. Paths without a row are skipped,
    /// and QuerySingleOrDefault throws if one key matches several rows.
    /// </summary>
    public IEnumerable<TrackWorkItem> WorkItems(IEnumerable<string> paths)
    {
        if (!File.Exists(DatabasePath)) yield break;
        using var db = OpenRead();
        foreach (var path in paths)
        {
            var item = db.QuerySingleOrDefault<TrackWorkItem>(
                SqlStatements.Get("Tracks.WorkItem"), new { Key = LocalDatabase.Key(path) });
            if (item != null) yield return item;
        }
    }

    public void Delete(string path)
    {
        LocalDatabase.WriteTransaction(DatabasePath, (db, tx) =>
        {
            // Tombstone rather than delete so the removal can be synced later.
            var key = LocalDatabase.Key(path);
            // A path with no active track leaves the transaction without changes and queues
            // nothing.
            var id = LocalDatabase.Scalar(db, tx, SqlStatements.Get("Tracks.FindActiveId"), ("$key", key));
            if (id != null)
            {
                LocalDatabase.Execute(db, tx, SqlStatements.Get("Tracks.Tombstone"), ("$id", id));
                LocalDatabase.Execute(db, tx, SqlStatements.Get("Analysis.MarkDeleted"), ("$id", id), ("$key", key));
                // Scalar returns an object, so the id is converted for Enqueue.
                Enqueue(db, tx, Convert.ToInt64(id), "delete");
            }
        });
    }

    public bool HasPendingChanges()
    {
        if (!System.IO.File.Exists(DatabasePath)) return false;
        using var db = OpenRead();
        return Convert.ToInt64(LocalDatabase.Scalar(db, null, SqlStatements.Get("Sync.HasPending"))) != 0;
    }

    /// <summary>Queued or attempted but unconfirmed changes.</summary>
    public bool HasUnacknowledgedChanges()
    {
        if (!System.IO.File.Exists(DatabasePath)) return false;
        using var db = OpenRead();
        return Convert.ToInt64(LocalDatabase.Scalar(db, null, SqlStatements.Get("Sync.HasOutstanding"))) != 0;
    }

    public bool SourceMatches(string source, long size, long modifiedTicks)
    {
        if (!File.Exists(DatabasePath)) return false;
        using var db = OpenRead();
        // Returns true only when the query's result is nonzero for this source key, size and
        // timestamp.
        return Convert.ToInt64(LocalDatabase.Scalar(db, null, SqlStatements.Get("Sources.Matches"),
            ("$key", LocalDatabase.SourceKey(source)), ("$size", size), ("$ticks", modifiedTicks))) != 0;
    }


    public string? Setting(string key)
    {
        if (!File.Exists(DatabasePath)) return null;
        using var db = OpenRead();
        // The "as string" cast turns both a missing row and a NULL value into null.
        return LocalDatabase.Scalar(db, null, SqlStatements.Get("Settings.Read"), ("$key", key))
            as string;
    }

    /// <summary>
    /// A null value is passed through as a parameter instead of being rejected.
    /// </summary>
    public void SetSetting(string key, string? value)
        => LocalDatabase.Write(DatabasePath, SqlStatements.Get("Settings.Write"), ("$key", key), ("$value", value));

    public string? Cue(string source)
    {
        if (!File.Exists(DatabasePath)) return null;
        using var db = OpenRead();
        return LocalDatabase.Scalar(db, null, SqlStatements.Get("Sources.ReadCue"),
            ("$key", LocalDatabase.SourceKey(source)))
            as string;
    }

    public long? CueModifiedTicks(string source)
    {
        if (!File.Exists(DatabasePath)) return null;
        using var db = OpenRead();
        var value = LocalDatabase.Scalar(db, null, SqlStatements.Get("Sources.CueStamp"),
            ("$key", LocalDatabase.SourceKey(source)));
        // A missing row and a NULL stamp both return null.
        return value is null or DBNull ? null : Convert.ToInt64(value);
    }

    public void SaveCue(string source, string text, long modifiedTicks)
        => LocalDatabase.Write(DatabasePath, SqlStatements.Get("Sources.SaveCue"), ("$path", source), ("$key", LocalDatabase.SourceKey(source)), ("$text", text), ("$ticks", modifiedTicks));
}
