/*
 * Declares the local databases that can be targeted and the cleanups that can be run, with
 * contracts for backing up, restoring and clearing them and for browsing their tables.
 */
using Microsoft.Data.Sqlite;

namespace Privelix.LocalStorage;

public enum LocalDatabaseSelection { Library, Scanner, Analysis, Settings }

public enum DatabaseCleanup { Analysis = 0, Catalog = 1, ScanHistory = 2 }

public interface IDatabaseMaintenanceRepository
{
    void Backup(LocalDatabaseSelection database, string destination);
    string Restore(LocalDatabaseSelection database, string backup);
    string Clear(DatabaseCleanup cleanup);
}

public interface IDatabaseBrowserRepository
{
    IReadOnlyList<string> Tables(LocalDatabaseSelection database);
    /// <summary>
    /// Count and Read take the same table and search arguments, so a count can size the pages that
    /// Read returns by offset and limit.
    /// </summary>
    long Count(LocalDatabaseSelection database, string table, string search, CancellationToken cancellation);
    DatabasePage Read(LocalDatabaseSelection database, string table, int offset, int limit, string search, CancellationToken cancellation);
}
