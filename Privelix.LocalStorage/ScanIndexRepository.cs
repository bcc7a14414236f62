/*
 * Records which source files a library scan observed and stores per-path scan state, all in the
 * database at the injected LibraryStore's path. Bulk writers split their input into batches of 200
 * and open a separate write transaction for each batch, so the batches are written independently
 * of one another. Source rows are addressed by LocalDatabase.SourceKey of a path and tagged with
 * the scan id, while index rows use LocalDatabase.Key of the lookup path.
 */
using Dapper;
using Microsoft.Data.Sqlite;

namespace Privelix.LocalStorage;

/// <summary>
/// State is null when the stored column is NULL.
/// </summary>
public sealed record ScanIndexEntry(string LookupPath, string SourcePath, string? State);
public sealed record SourceObservation(string Path, long Size, long ModifiedTicks);
/// <summary>
/// Seen decides whether Save also stamps the source row with the current scan id.
/// </summary>
public sealed record ScanIndexUpdate(
    string LookupPath,
    string SourcePath,
    string State,
    bool Seen,
    long? Size,
    long? ModifiedTicks);

public sealed class ScanIndexRepository : IScanIndexRepository
{
    readonly LibraryStore library;

    public ScanIndexRepository(LibraryStore library)
    {
        this.library = library;
    }

    public void ObserveFiles(IEnumerable<SourceObservation> files, long scanId)
    {
        // Chunking bounds the size of each transaction: for example, 450 files become three
        // transactions of 200, 200 and 50 rows.
        foreach (var batch in files.Chunk(200))
            LocalDatabase.WriteTransaction(library.DatabasePath, (db, tx) =>
            {
                foreach (var item in batch)
                    LocalDatabase.Execute(db, tx, SqlStatements.Get("Sources.ObserveFile"),
                        ("$path", item.Path), ("$key", LocalDatabase.SourceKey(item.Path)),
                        ("$size", item.Size), ("$ticks", item.ModifiedTicks), ("$scan", scanId));
            });
    }

    public IReadOnlyList<string> SourceKeys()
    {
        using var db = library.Open();
        // A null transaction runs this as a plain read outside any write transaction.
        using var command = LocalDatabase.Command(db, null, SqlStatements.Get("Sources.ObservedKeys"));
        using var reader = command.ExecuteReader();
        var keys = new List<string>();
        while (reader.Read()) keys.Add(reader.GetString(0));
        return keys;
    }

    public void ObserveSources(IEnumerable<string> paths, long scanId)
    {
        foreach (var batch in paths.Chunk(200))
            LocalDatabase.WriteTransaction(library.DatabasePath, (db, tx) =>
            {
                foreach (var path in batch)
                    LocalDatabase.Execute(db, tx, SqlStatements.Get("Sources.Observe"),
                        ("$path", path), ("$key", LocalDatabase.SourceKey(path)), ("$scan", scanId));
            });
    }

    public IReadOnlyList<ScanIndexEntry> Load()
    {
        using var db = library.Open();
        using var command = LocalDatabase.Command(db, null, SqlStatements.Get("Index.Load"));
        using var reader = command.ExecuteReader();
        var entries = new List<ScanIndexEntry>();
        while (reader.Read())
            entries.Add(new(reader.GetString(0), reader.GetString(1),
                reader.IsDBNull(2) ? null : reader.GetString(2)));
        return entries;
    }

    public void Save(IEnumerable<ScanIndexUpdate> entries, long scanId)
    {
        foreach (var batch in entries.Chunk(200))
            LocalDatabase.WriteTransaction(library.DatabasePath, (db, tx) =>
            {
                foreach (var entry in batch)
                {
                    // The index row and the source row use different key functions: Key on
                    // LookupPath and SourceKey on SourcePath.
                    LocalDatabase.Execute(db, tx, SqlStatements.Get("Index.Save"),
                        ("$json", entry.State), ("$key", LocalDatabase.Key(entry.LookupPath)));
                    if (entry.Seen)
                        LocalDatabase.Execute(db, tx, SqlStatements.Get("Sources.MarkSeen"),
                            ("$scan", scanId), ("$key", LocalDatabase.SourceKey(entry.SourcePath)));
                }
            });
    }

    public bool HasSources()
    {
        using var db = library.Open();
        // The scalar is converted to Int64, so any nonzero result counts as true.
        return Convert.ToInt64(LocalDatabase.Scalar(db, null, SqlStatements.Get("Sources.HasObserved"))) != 0;
    }

    /// <summary>
    /// The existence check and the observe write share one transaction, so the result shows whether
    /// the key was already observed just before this call. A path seen for the first time returns
    /// false.
    /// </summary>
    public bool ObserveSource(string path, long scanId) => LocalDatabase.WriteTransaction(
        library.DatabasePath, (db, tx) =>
        {
            var key = LocalDatabase.SourceKey(path);
            var existed = Convert.ToInt64(LocalDatabase.Scalar(db, tx,
                SqlStatements.Get("Sources.WasObserved"), ("$key", key))) != 0;
            LocalDatabase.Execute(db, tx, SqlStatements.Get("Sources.Observe"),
                ("$path", path), ("$key", key), ("$scan", scanId));
            return existed;
        });
}
