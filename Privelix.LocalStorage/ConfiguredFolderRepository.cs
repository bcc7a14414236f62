using System.Text.Json;
using Microsoft.Data.Sqlite;

namespace Privelix.LocalStorage;

public sealed class ConfiguredFolderRepository
{
    private readonly LibraryStore library;

    public ConfiguredFolderRepository(LibraryStore library) => this.library = library;
    public int RemoveUnconfigured(IEnumerable<string> folders)
    {
        var scope = new Scope(folders);
        using (LocalDatabase.Open(LocalDatabase.ScannerPath, "RemoveUnconfigured")) { }
        var removed = new List<long>();
        var prefixes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        using (var db = library.OpenRead())
        using (var command = LocalDatabase.Command(db, null, SqlStatements.Get("Folders.Sources")))
        using (var rows = command.ExecuteReader())
        {
            while (rows.Read())
            {
                var path = rows.GetString(1);
                if (scope.Contains(path, rows.GetString(2))) continue;
                removed.Add(rows.GetInt64(0));
                prefixes.Add(scope.RemovedPrefix(path));
            }
        }
        var affected = 0;
        foreach (var batch in removed.Chunk(200))
        {
            affected += LocalDatabase.WriteTransaction(library.DatabasePath, (db, tx) =>
            {
                SqliteConnection.ClearPool(db);
                var attached = false;
                using (var command = LocalDatabase.Command(db, tx, SqlStatements.Get("Connection.Databases"))) using (var rows = command.ExecuteReader()) while (rows.Read()) attached |= rows.GetString(1) == "folder_scanner";
                if (!attached) LocalDatabase.Execute(db, tx, SqlStatements.Get("Folders.AttachScanner"), ("$path", LocalDatabase.ScannerPath));
                LocalDatabase.Execute(db, tx, SqlStatements.Get("Folders.Stage"), ("$files", JsonSerializer.Serialize(batch)));
                var count = Convert.ToInt32(LocalDatabase.Scalar(db, tx, "SELECT count(*) FROM folder_purge_tracks;"));
                LocalDatabase.Execute(db, tx, SqlStatements.Get("Folders.Purge"));
                LocalDatabase.Execute(db, tx, SqlStatements.Get("Settings.Write"), ("$key", "folder_catalog_epoch"), ("$value", Guid.NewGuid().ToString("N")));
                return count;
            });
        }
        var errors = new List<long>();
        using (var db = LocalDatabase.OpenRead(LocalDatabase.ScannerPath)) using (var command = LocalDatabase.Command(db, null, SqlStatements.Get("Folders.Errors"))) using (var rows = command.ExecuteReader()) while (rows.Read()) {
            var path = rows.GetString(1);
            var details = path + "\n" + rows.GetString(2);
#if NET
            if ((Path.IsPathFullyQualified(path) && !scope.Contains(path)) || prefixes.Any(prefix => details.Contains(prefix, StringComparison.OrdinalIgnoreCase))) errors.Add(rows.GetInt64(0));
#else
            if ((Path.IsPathRooted(path) && !scope.Contains(path)) || prefixes.Any(prefix => details.Contains(prefix, StringComparison.OrdinalIgnoreCase))) errors.Add(rows.GetInt64(0));
#endif
        }
        foreach (var batch in errors.Chunk(200)) LocalDatabase.Write(LocalDatabase.ScannerPath, SqlStatements.Get("Folders.PurgeErrors"), ("$ids", JsonSerializer.Serialize(batch)));
        if (removed.Count > 0) LocalDatabase.Write(LocalDatabase.ScannerPath, SqlStatements.Get("Folders.ResetProgress"));
        return affected;
    }

    private sealed class Scope
    {
        private readonly string[] roots;
        public Scope(IEnumerable<string> folders) => roots = folders.Where(path => !string.IsNullOrWhiteSpace(path)).Select(LocalDatabase.SourceKey).Select(path => path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)).Distinct(StringComparer.Ordinal).ToArray();
        public bool Contains(string path, string? owners = null)
        {
            var key = LocalDatabase.SourceKey(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (roots.Any(root => key == root || (!root.EndsWith(".XML", StringComparison.OrdinalIgnoreCase) && key.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal))))
                return true;
            var sources = owners == null ? Array.Empty<string?>() : JsonSerializer.Deserialize<string?[]>(owners) ?? Array.Empty<string?>();
            if (sources.Any(owner => owner != null && roots.Contains(owner, StringComparer.Ordinal)))
                return true;
            return owners != null && sources.All(owner => owner == null) && roots.Any(root => root.EndsWith(".XML", StringComparison.OrdinalIgnoreCase));
        }

        public string RemovedPrefix(string path)
        {
            var prefix = LocalDatabase.SourceKey(path);
            while ((Path.GetDirectoryName(prefix) is { Length: > 0 } directory))
            {
                var key = directory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                if (roots.Any(root => root == key || root.StartsWith(key + Path.DirectorySeparatorChar, StringComparison.Ordinal))) break;
                prefix = directory;
            }
            return prefix;
        }
    }
}
