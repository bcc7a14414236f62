/*
 * Opens one of four local SQLite files read-only and pages, counts and searches rows of a chosen
 * table. Each public call opens its own non-pooled connection through Open, which rejects any
 * schema version other than the last migration's. Count and Read both call Describe first.
 * Describe checks that the table exists, lists its columns and builds the row filter and search
 * pattern. The table name is then spliced into template SQL in quoted form.
 */
using System.Data;
using System.Text;
using Dapper;
using Microsoft.Data.Sqlite;

namespace Privelix.LocalStorage;

/// <summary>
/// Rows holds at most the requested limit of rows, and More is true when the query found one row
/// beyond that limit.
/// </summary>
public sealed record DatabasePage(DataTable Rows, bool More);

public sealed class DatabaseBrowserRepository : IDatabaseBrowserRepository
{
    /// <summary>
    /// When this is null, PathFor falls back to LocalDatabase.DirectoryPath.
    /// </summary>
    private readonly string? directory;

    public DatabaseBrowserRepository(string? directory = null) => this.directory = directory;

    private string PathFor(LocalDatabaseSelection selection)
    {
        // Any selection other than the three named ones resolves to scanner.db.
        return Path.Combine(directory ?? LocalDatabase.DirectoryPath, selection switch
        {
            LocalDatabaseSelection.Library => "media-index.db",
            LocalDatabaseSelection.Analysis => "analysis.db",
            LocalDatabaseSelection.Settings => "settings.db",
            _ => "scanner.db"
        });
    }

    private SqliteConnection Open(LocalDatabaseSelection selection)
    {
        var db = new SqliteConnection(new SqliteConnectionStringBuilder
        {
            DataSource = PathFor(selection),
            Mode = SqliteOpenMode.ReadOnly,
            Pooling = false,
            DefaultTimeout = LocalDatabase.LockTimeoutSeconds
        }.ToString());
        // If the open, the read-only statement or the version check fails, the connection is
        // disposed before the exception is rethrown.
        try
        {
            db.Open();
            LocalDatabase.Execute(db, null, SqlStatements.Get("Connection.ReadOnly"));
            var version = Convert.ToInt32(LocalDatabase.Scalar(db, null, SqlStatements.Get("Schema.ReadVersion")));
            var migrations = SchemaMigrations.ForDatabase(PathFor(selection));
            // Only a file whose stored version equals the final migration entry's version is
            // accepted, so both older and newer files throw.
            if (version != migrations[^1].Version)
                throw new InvalidOperationException("This database schema is not supported by this viewer. Run the matching HomeServer version first.");
            return db;
        }
        catch
        {
            db.Dispose();
            throw;
        }
    }

    public IReadOnlyList<string> Tables(LocalDatabaseSelection selection)
    {
        // A missing file gives an empty list and Open is not attempted.
        if (!File.Exists(PathFor(selection))) return Array.Empty<string>();
        using var db = Open(selection);
        return db.Query<string>(SqlStatements.Get("Browse.Tables")).AsList();
    }

    /// <summary>
    /// Embedded quotes are doubled, so my"t becomes "my""t" and can be spliced into SQL text as a
    /// quoted identifier.
    /// </summary>
    private static string Identifier(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

    private static (List<string> ReadableColumns, string Filter, string Search) Describe(SqliteConnection db, LocalDatabaseSelection selection, string table, string? search)
    {
        // The name must match an available table exactly (ordinal) before it is used in any SQL
        // text.
        if (!db.Query<string>(SqlStatements.Get("Browse.Tables")).Contains(table, StringComparer.Ordinal))
            throw new ArgumentException("The selected table is not available.");
        using var command = LocalDatabase.Command(db, null, SqlStatements.Get("Browse.Columns").Replace("{table}", Identifier(table)));
        var columns = new List<string>();
        var searchable = new List<string>();
        using (var schema = command.ExecuteReader()) while (schema.Read())
        {
            var name = schema.GetString(1);
            columns.Add(name);
            // Columns declared BLOB are still returned for display but are left out of the search
            // filter.
            if (!schema.GetString(2).Equals("BLOB", StringComparison.OrdinalIgnoreCase)) searchable.Add(name);
        }
        // With no search text, or no searchable columns, every row matches. Otherwise each
        // searchable column gets its own clause and the clauses are joined with OR.
        var filter = string.IsNullOrEmpty(search) || searchable.Count == 0 ? SqlStatements.Get("Browse.AllRows").Trim() : string.Join(" OR ", searchable.Select(name => "(" + SqlStatements.Get("Browse.SearchColumn").Trim().Replace("{column}", Identifier(name)) + ")"));
        // Protected rows of the settings table are always hidden, whatever the search.
        if (selection == LocalDatabaseSelection.Settings && table.Equals("settings", StringComparison.Ordinal)) filter = Identifier("is_protected") + "=0 AND (" + filter + ")";
        // Backslash, % and _ are escaped before wrapping, so the search 50%_a becomes %50\%\_a%,
        // and a null search becomes %%.
        var pattern = "%" + (search ?? string.Empty).Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_") + "%";
        return (columns, filter, pattern);
    }

    public long Count(LocalDatabaseSelection selection, string table, string? search, CancellationToken cancellation)
    {
        cancellation.ThrowIfCancellationRequested();
        using var db = Open(selection);
        var metadata = Describe(db, selection, table, search);
        var sql = SqlStatements.Get("Browse.Count").Replace("{table}", Identifier(table)).Replace("{filter}", metadata.Filter);
        using var command = LocalDatabase.Command(db, null, sql, ("$search", metadata.Search));
        // A cancelled token cancels the running command. The check after ExecuteScalar still
        // throws if cancellation came just as the count finished.
        using var registration = cancellation.Register(command.Cancel);
        var count = Convert.ToInt64(command.ExecuteScalar());
        cancellation.ThrowIfCancellationRequested();
        return count;
    }

    public DatabasePage Read(LocalDatabaseSelection selection, string table, int offset, int limit, string? search, CancellationToken cancellation)
    {
        cancellation.ThrowIfCancellationRequested();
        // A requested limit of 0 becomes 1, and 1000 becomes 500.
        limit = Math.Clamp(limit, 1, 500);
        using var db = Open(selection);
        var metadata = Describe(db, selection, table, search);
        var columns = metadata.ReadableColumns;
        var projection = string.Join(",", columns.Select(name => SqlStatements.Get("Browse.PreviewColumn").Replace("{column}", Identifier(name))));
        var sql = SqlStatements.Get("Browse.Page").Replace("{columns}", projection).Replace("{table}", Identifier(table)).Replace("{filter}", metadata.Filter);
        // One row beyond the limit is requested so the reader can tell whether more rows exist,
        // and a negative offset is treated as 0.
        using var command = LocalDatabase.Command(db, null, sql, ("$limit", limit + 1), ("$offset", Math.Max(0, offset)), ("$search", metadata.Search));
        using var registration = cancellation.Register(command.Cancel);
        using var reader = command.ExecuteReader();
        var page = new DataTable();
        foreach (var name in columns) page.Columns.Add(name, typeof(string));
        while (reader.Read())
        {
            // Checked for each row so a long read stops promptly after cancellation.
            cancellation.ThrowIfCancellationRequested();
            var values = new object[reader.FieldCount];
            reader.GetValues(values);
            page.Rows.Add(values);
        }
        // For example, with limit 50 and 51 rows read, More is true and the 51st row is dropped.
        var more = page.Rows.Count > limit;
        if (more) page.Rows.RemoveAt(page.Rows.Count - 1);
        return new DatabasePage(page, more);
    }
}
