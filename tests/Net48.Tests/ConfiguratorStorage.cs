/*
 * Exercises the configurator's storage classes on the net48 build: settings round trips with an
 * encrypted token, the database viewer hiding protected settings, and scanner backup, clear and
 * restore. The constructor points the app domain's APP_CONTEXT_BASE_DIRECTORY at a fresh temp
 * root. Classes built without a path therefore keep their Databases folder under it, as the direct
 * read of Root/Databases/settings.db shows. Dispose puts the old value back, clears SQLite pools,
 * then deletes the root.
 */
using Microsoft.Data.Sqlite;
using Privelix.LocalStorage;
using Xunit;

namespace Net48.Tests;

// The configurator's settings, database viewer and maintenance jobs on the net48 build, run under Mono.
public class ConfiguratorStorage : IDisposable
{
    /// <summary>
    /// The Guid in "N" format gives each test its own folder, since xUnit builds a new class
    /// instance for every test.
    /// </summary>
    readonly string Root = Path.Combine(Path.GetTempPath(), "net48-root-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Saved before the constructor replaces it, so that Dispose can restore it.
    /// </summary>
    readonly object baseDirectory = AppDomain.CurrentDomain.GetData("APP_CONTEXT_BASE_DIRECTORY");

    // The installation root (AppContext.BaseDirectory) is a fresh folder, as on a new install.
    public ConfiguratorStorage() => AppDomain.CurrentDomain.SetData("APP_CONTEXT_BASE_DIRECTORY", Root + Path.DirectorySeparatorChar);

    public void Dispose()
    {
        AppDomain.CurrentDomain.SetData("APP_CONTEXT_BASE_DIRECTORY", baseDirectory);
        // Pools are cleared first so pooled connections don't hold the files while the folder is
        // deleted. The finally deletes the folder even if clearing throws.
        try { SqliteConnection.ClearAllPools(); }
        finally { if (Directory.Exists(Root)) Directory.Delete(Root, true); }
    }

    [Fact]
    public void SettingsRoundTripAndTheTokenIsStoredEncrypted()
    {
        // Two separate instances write and a third one reads, so the values must come back from
        // the settings database rather than from the writing object.
        new ConfigurationSettings().WriteValue("configurator", "windowplacement", "{\"Width\":800}");
        new ConfigurationSettings().WriteValue("security", "token", "t0ken-value");

        var reader = new ConfigurationSettings();
        Assert.Equal("{\"Width\":800}", reader.ReadValue("configurator", "windowplacement"));
        Assert.Equal("t0ken-value", reader.ReadValue("security", "token"));

        using var db = new SqliteConnection("Data Source=" + Path.Combine(Root, "Databases", "settings.db") + ";Pooling=False");
        db.Open();
        // Rows are keyed "section/key". This reads the raw row to see how the token is stored.
        using var command = new SqliteCommand("SELECT value, is_protected FROM settings WHERE key = 'security/token'", db);
        using var row = command.ExecuteReader();
        Assert.True(row.Read());
        // is_protected is set, and the stored value no longer contains the plain text "t0ken".
        Assert.True(row.GetBoolean(1));
        Assert.DoesNotContain("t0ken", row.GetString(0));
    }

    [Fact]
    public void SettingsViewerHidesProtectedRows()
    {
        var settings = new ConfigurationSettings();
        settings.WriteValue("server", "port", "8080");
        settings.WriteValue("security", "password", "s3cret");

        // Built without arguments, the browser finds settings.db under the same temp root.
        var browser = new DatabaseBrowserRepository();
        Assert.Contains("settings", browser.Tables(LocalDatabaseSelection.Settings));
        // Two settings were written but only 1 is counted: the server/port row. The protected
        // password row is left out of both Count and Read.
        Assert.Equal(1, browser.Count(LocalDatabaseSelection.Settings, "settings", "", CancellationToken.None));
        var row = Assert.Single(browser.Read(LocalDatabaseSelection.Settings, "settings", 0, 50, "", CancellationToken.None).Rows.Rows.Cast<System.Data.DataRow>());
        Assert.Equal("server/port", row["key"]);
    }

    [Fact]
    public void MaintenanceBacksUpClearsAndRestoresButNotProtectedSettings()
    {
        new ScanStateRepository().Error("/music/bad.mp3", "unreadable");
        var maintenance = new DatabaseMaintenanceRepository();
        string backup = Path.Combine(Root, "scanner-backup.db");
        maintenance.Backup(LocalDatabaseSelection.Scanner, backup);

        // Clear returns the path of a file that must exist, and scan_errors is empty afterwards.
        Assert.True(File.Exists(maintenance.Clear(DatabaseCleanup.ScanHistory)));
        Assert.Equal(0, new DatabaseBrowserRepository().Count(LocalDatabaseSelection.Scanner, "scan_errors", "", CancellationToken.None));
        maintenance.Restore(LocalDatabaseSelection.Scanner, backup);
        // A search for "bad.mp3" finds the restored error row again.
        Assert.Equal(1, new DatabaseBrowserRepository().Count(LocalDatabaseSelection.Scanner, "scan_errors", "bad.mp3", CancellationToken.None));

        // Off Windows a settings backup can't be limited to the account, so it is refused.
        new ConfigurationSettings().WriteValue("security", "token", "t0ken-value");
        Assert.Throws<PlatformNotSupportedException>(() => maintenance.Backup(LocalDatabaseSelection.Settings, Path.Combine(Root, "settings-backup.db")));
    }
}
