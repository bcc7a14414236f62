/*
 * Makes validated SQLite backups of four database files and replaces or partly clears them only
 * after taking a safety copy. Each selection maps to a fixed file under one root folder, and every
 * copy goes through SQLite's online backup API on unpooled connections. Restore stages the backup
 * in a temporary candidate file, validates it, migrates it, validates it again, and then copies it
 * over the live file. Clear backs up first and then runs one cleanup statement in a transaction.
 * Both refuse to start while any process from a fixed list is running, and both end by resetting
 * scanner state.
 */
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace Privelix.LocalStorage;

/// <summary>
/// Read-only backups and guarded recovery of operational SQLite databases.
/// </summary>
public sealed class DatabaseMaintenanceRepository : IDatabaseMaintenanceRepository
{
    /// <summary>
    /// Null means the shared LocalDatabase directory is used; a path given here moves every file,
    /// the Backups folder included, beneath it.
    /// </summary>
    private readonly string? directory;

    /// <summary>
    /// Creates a maintenance gateway using the managed runtime directory by default.
    /// </summary>
    public DatabaseMaintenanceRepository(string? directory = null)
    {
        this.directory = directory;
    }

    private string Root => directory ?? LocalDatabase.DirectoryPath;

    /// <summary>
    /// Any selection other than Library, Analysis or Settings resolves to scanner.db.
    /// </summary>
    private string PathFor(LocalDatabaseSelection database) => database switch
    {
        LocalDatabaseSelection.Library => Path.Combine(Root, "media-index.db"),
        LocalDatabaseSelection.Analysis => Path.Combine(Root, "analysis.db"),
        LocalDatabaseSelection.Settings => Path.Combine(Root, "settings.db"),
        _ => Path.Combine(Root, "scanner.db"),
    };

    /// <summary>
    /// Pooling is off, so disposing the connection closes the file itself, which Restore relies on
    /// before deleting its candidate. If Open fails, the half-built connection is disposed before
    /// the exception is rethrown.
    /// </summary>
    private static SqliteConnection Raw(string path, SqliteOpenMode mode)
    {
        var connection = new SqliteConnection(new SqliteConnectionStringBuilder
        {
            DataSource = path,
            Mode = mode,
            Pooling = false,
            DefaultTimeout = LocalDatabase.LockTimeoutSeconds,
        }.ToString());
        try
        {
            connection.Open();
            return connection;
        }
        catch
        {
            connection.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Throws as soon as any listed name has a running process. Each returned Process object is
    /// disposed whether or not the check throws.
    /// </summary>
    private static void RequireOffline()
    {
        string[] names =
        [
            "libscan",
            "Syvolio.Privelix.MixServer",
            "Syvolio.HomeDJ.Server",
            "Syvolio.HomeDJ.WinSrv",
            "Syvolio.HomeDJ.DbSave",
            "Syvolio.HomeDJ.ReplayGain",
            "Syvolio.HomeDJ.Preview",
            "plimport"
        ];
        foreach (string name in names)
        {
            var processes = System.Diagnostics.Process.GetProcessesByName(name);
            try
            {
                if (processes.Length > 0)
                {
                    throw new InvalidOperationException(
                        "Stop HomeServer, scanning, and synchronization before restoring or clearing database data.");
                }
            }
            finally
            {
                foreach (var process in processes) process.Dispose();
            }
        }
    }

    /// <summary>
    /// Creates a consistent SQLite backup without changing the source connection.
    /// </summary>
    public void Backup(LocalDatabaseSelection database, string destination)
    {
        string source = PathFor(database);
        // Both paths are fully resolved and compared case-insensitively, so a relative or
        // differently cased name for the source is still rejected.
        if (Path.GetFullPath(source).Equals(Path.GetFullPath(destination), StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException("A backup must use a different filename.");
        }
        // Requiring a new file keeps the backup copy from overwriting an existing database.
        if (File.Exists(destination))
        {
            throw new IOException("Choose a new backup filename; the destination already exists.");
        }
        using var sourceConnection = Raw(source, SqliteOpenMode.ReadOnly);
        using var destinationConnection = Raw(destination, SqliteOpenMode.ReadWriteCreate);
        // For Settings, the destination is protected after Open has created the file and before
        // any data is copied into it.
        if (database == LocalDatabaseSelection.Settings)
        {
            if (!OperatingSystem.IsWindows())
            {
                throw new PlatformNotSupportedException("Protected settings require Windows.");
            }
            ConfigurationAccess.ProtectBackup(destination);
        }
        // The backup API copies a consistent snapshot while the source stays open read-only.
        // Validate then throws if the copy is not acceptable.
        sourceConnection.BackupDatabase(destinationConnection);
        Validate(destinationConnection, database);
    }

    /// <summary>
    /// A copy passes only if the integrity check returns exactly "ok", the schema version is at
    /// least 1, the kind check for this database's marker table returns 1, and the foreign-key
    /// check yields no rows. Settings copies must also pass VerifyReadableSecrets.
    /// </summary>
    private static void Validate(SqliteConnection db, LocalDatabaseSelection database)
    {
        if (!string.Equals(LocalDatabase.Scalar(db, null, SqlStatements.Get("Maintenance.Integrity")) as string,
            "ok", StringComparison.Ordinal))
        {
            throw new InvalidDataException("SQLite integrity validation failed.");
        }
        int schemaVersion = Convert.ToInt32(LocalDatabase.Scalar(db, null, SqlStatements.Get("Schema.ReadVersion")));
        string marker = database switch
        {
            LocalDatabaseSelection.Library => "tracks",
            LocalDatabaseSelection.Analysis => "analysis_settings",
            LocalDatabaseSelection.Settings => "settings_meta",
            _ => "scan_runs",
        };
        if (schemaVersion < 1 || Convert.ToInt32(LocalDatabase.Scalar(
                db,
                null,
                SqlStatements.Get("Maintenance.ValidateKind"),
                ("$table", marker))) != 1)
        {
            throw new InvalidDataException("This is not a compatible backup of the selected database.");
        }
        using var foreignKeys = LocalDatabase.Command(db, null, SqlStatements.Get("Maintenance.ForeignKeys"));
        using var rows = foreignKeys.ExecuteReader();
        // One row is enough, because any reported violation rejects the copy.
        if (rows.Read()) throw new InvalidDataException("The backup contains broken foreign-key references.");
        if (database == LocalDatabaseSelection.Settings)
        {
            if (!OperatingSystem.IsWindows())
            {
                throw new PlatformNotSupportedException("Protected settings require Windows.");
            }
            ConfigurationSettings.VerifyReadableSecrets(db);
        }
    }

    /// <summary>
    /// The copy goes under Root/Backups and is named from the file stem, a UTC timestamp to the
    /// second and a 32-digit hex GUID, as in media-index-&lt;yyyyMMdd-HHmmss&gt;-&lt;guid&gt;.db.
    /// Two backups in the same second therefore still get distinct names and pass Backup's
    /// existing-file check.
    /// </summary>
    private string SafetyBackup(LocalDatabaseSelection database)
    {
        string folder = Path.Combine(Root, "Backups");
        Directory.CreateDirectory(folder);
        string path = Path.Combine(
            folder,
            Path.GetFileNameWithoutExtension(PathFor(database)) + "-" +
            DateTime.UtcNow.ToString("yyyyMMdd-HHmmss") + "-" +
            Guid.NewGuid().ToString("N") + ".db");
        Backup(database, path);
        return path;
    }

    /// <summary>
    /// Restores a validated backup over the selected database after preserving the old database.
    /// </summary>
    public string Restore(LocalDatabaseSelection database, string backup)
    {
        // This first offline check keeps anything from being staged while a listed process runs.
        RequireOffline();
        Directory.CreateDirectory(Root);
        // The candidate gets a random name in Root, so staging never touches the live file. The
        // finally block removes it together with its -wal and -shm files.
        string candidate = Path.Combine(Root, "restore-" + Guid.NewGuid().ToString("N") + ".db");
        try
        {
            using (var source = Raw(backup, SqliteOpenMode.ReadOnly))
            using (var candidateDb = Raw(candidate, SqliteOpenMode.ReadWriteCreate))
            {
                source.BackupDatabase(candidateDb);
                // Validating before migration rejects a backup of the wrong kind. Validating again
                // after migration means the live file only receives a migrated, checked copy.
                Validate(candidateDb, database);
                // Migrations are chosen from the live path of the selected database, not from the
                // backup's filename.
                SchemaMigrations.Apply(
                    candidateDb,
                    SchemaMigrations.ForDatabase(PathFor(database)));
                Validate(candidateDb, database);
            }
            // The check is repeated because staging takes time and a process may have started
            // meanwhile. This is the last check before the live file changes.
            RequireOffline();
            // The result is either the safety backup path or, when no live file existed, this
            // message in its place, so the returned string is never null.
            string? safety = File.Exists(PathFor(database)) ? SafetyBackup(database) : "No previous database existed.";
            using (var refreshed = Raw(candidate, SqliteOpenMode.ReadOnly))
            using (var live = Raw(PathFor(database), SqliteOpenMode.ReadWriteCreate))
            {
                // The candidate's connections were closed by the using block above. Its content is
                // written into the live file through the backup API rather than by moving files.
                refreshed.BackupDatabase(live);
            }
            // Library connections are always reset; Settings connections are reset only when
            // Settings was the restored database.
            LocalDatabase.ResetConnections(PathFor(LocalDatabaseSelection.Library));
            if (database == LocalDatabaseSelection.Settings)
            {
                LocalDatabase.ResetConnections(PathFor(database));
            }
            switch (database)
            {
                case LocalDatabaseSelection.Scanner:
                case LocalDatabaseSelection.Settings:
                    break;
                default:
                    // Library, Analysis and any other selection not listed above run the reconcile
                    // statement against the library file, but only if that file exists.
                    if (File.Exists(PathFor(LocalDatabaseSelection.Library)))
                    {
                        LocalDatabase.Write(
                            PathFor(LocalDatabaseSelection.Library),
                            SqlStatements.Get("Analysis.Reconcile"));
                    }
                    break;
            }
            ResetOperationalState();
            return safety;
        }
        finally
        {
            // This runs on success and on failure. File.Delete does nothing for a missing file, so
            // an absent -wal or -shm is not an error.
            File.Delete(candidate);
            File.Delete(candidate + "-wal");
            File.Delete(candidate + "-shm");
        }
    }

    /// <summary>
    /// Creates a safety backup and removes only the requested data category.
    /// </summary>
    public string Clear(DatabaseCleanup cleanup)
    {
        RequireOffline();
        // Analysis backs up analysis.db, ScanHistory backs up scanner.db, and Catalog or any other
        // value backs up the library.
        var database = cleanup switch
        {
            DatabaseCleanup.Analysis => LocalDatabaseSelection.Analysis,
            DatabaseCleanup.ScanHistory => LocalDatabaseSelection.Scanner,
            _ => LocalDatabaseSelection.Library,
        };
        string backup = SafetyBackup(database);
        // Analysis cleanup executes against the library file, not analysis.db; the other cleanups
        // run against the database that was just backed up.
        LocalDatabase.WriteTransaction(
            PathFor(database == LocalDatabaseSelection.Analysis ? LocalDatabaseSelection.Library : database),
            (db, transaction) =>
            {
                // An unlisted cleanup value throws here, inside the transaction, after its library
                // safety backup already exists.
                var cleanupId = cleanup switch
                {
                    DatabaseCleanup.Analysis => "Maintenance.ClearAnalysis",
                    DatabaseCleanup.Catalog => "Maintenance.ResetCatalog",
                    DatabaseCleanup.ScanHistory => "Maintenance.ClearScanHistory",
                    _ => throw new ArgumentOutOfRangeException(nameof(cleanup)),
                };
                LocalDatabase.Execute(db, transaction, SqlStatements.Get(cleanupId));
            });
        ResetOperationalState();
        return backup;
    }

    private void ResetOperationalState()
    {
        string scanner = PathFor(LocalDatabaseSelection.Scanner);
        // The reset is skipped when scanner.db is absent, so it only runs against an existing
        // scanner file.
        if (!File.Exists(scanner)) return;
        LocalDatabase.Write(scanner, SqlStatements.Get("Maintenance.ResetScanner"));
    }
}
