/*
 * Reads a status summary of the local track library for a given analyzer and similarity version.
 * It runs one counting query against the library database and wraps the counts in a snapshot.
 */
using Microsoft.Data.Sqlite;

namespace Privelix.LocalStorage;

public sealed class LibraryStatusRepository : ILibraryStatusRepository
{
    private readonly LibraryStore _library;
    public LibraryStatusRepository(LibraryStore library) => _library = library;
    public LibraryStatusSnapshot Read(int analyzerVersion, int similarityVersion)
    {
        LibraryStatusSnapshot snapshot;
        // With no database file yet, it returns all-zero counts and never opens a connection.
        if (!File.Exists(_library.DatabasePath)) snapshot = new(0, 0, 0, 0);
        else
        {
            using var connection = _library.OpenRead();
            using var command = LocalDatabase.Command(connection, null, SqlStatements.Get("Status.LibraryCounts"),
                ("$version", analyzerVersion), ("$similarity", similarityVersion));
            using var reader = command.ExecuteReader();
            reader.Read();
            // The query's columns map in order to total, ready, excluded, rejected and failed
            // counts.
            snapshot = new(reader.GetInt32(0), reader.GetInt32(1), reader.GetInt32(2), reader.GetInt32(3)) { Failed = reader.GetInt32(4) };
        }
        // Both paths stamp the current UTC ticks and the requested versions.
        return snapshot with { UpdatedTicks = DateTime.UtcNow.Ticks, AnalyzerVersion = analyzerVersion, SimilarityVersion = similarityVersion };
    }
}
