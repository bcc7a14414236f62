using Dapper;

namespace Privelix.LocalStorage;

/// <summary>
/// Track totals for operational views.
/// </summary>
public sealed record LibraryStatistics(long Total, long Excluded);

/// <summary>
/// Reads simple track totals without loading paths or metadata.
/// </summary>
public sealed class LibraryStatisticsRepository : ILibraryStatisticsRepository
{
    private readonly LibraryStore library;

    /// <summary>
    /// Creates a statistics repository backed by a library store.
    /// </summary>
    public LibraryStatisticsRepository(LibraryStore library)
    {
        this.library = library;
    }

    /// <summary>
    /// Returns aggregate totals.
    /// </summary>
    public LibraryStatistics Read()
    {
        if (!File.Exists(library.DatabasePath)) return new LibraryStatistics(0, 0);
        using var db = library.OpenRead();
        return db.QuerySingle<LibraryStatistics>(SqlStatements.Get("Tracks.Statistics"));
    }
}
