/*
 * Declares read contracts for library statistics, a versioned library status snapshot, and history
 * pruning when due for a database path.
 */
using Dapper;

namespace Privelix.LocalStorage;

public interface ILibraryStatisticsRepository
{
    LibraryStatistics Read();
}

public interface ILibraryStatusRepository
{
    LibraryStatusSnapshot Read(int analyzerVersion, int similarityVersion);
}

public interface IHistoryRetentionRepository
{
    HistoryRetentionResult PruneIfDue(string databasePath);
}
