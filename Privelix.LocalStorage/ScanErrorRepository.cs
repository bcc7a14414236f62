/*
 * Reads the most recent scan errors from the scanner database, and returns an empty list when that
 * database file does not exist yet.
 */
using Dapper;
using Microsoft.Data.Sqlite;

namespace Privelix.LocalStorage;

public sealed record ScanError(string Path, string Message, string Category);

public sealed class ScanErrorRepository : IScanErrorRepository
{
    public IReadOnlyList<ScanError> ReadLatest()
    {
        if (!File.Exists(LocalDatabase.ScannerPath)) return [];
        using var db = LocalDatabase.OpenRead(LocalDatabase.ScannerPath);
        return db.Query<ScanError>(SqlStatements.Get("Scanner.LatestErrors")).AsList();
    }
}
