/*
 * Covers the maintenance and table browsing repositories on a test library's databases. The tests
 * back up, clear and restore the library, and refuse a backup taken from another database. They
 * also clear only the analysis results, and read tables page by page with a search term. Each test
 * seeds rows through the base class helpers, calls one repository method, and checks the result
 * through Store, through Counts, or through a count query run straight on a database file.
 */
using Privelix.LocalStorage;

namespace LocalStorage.Tests;

public class MaintenanceJobs : Library
{
    [Fact]
    public void BackupClearAndRestoreTheLibrary()
    {
        SaveTrack("one");
        var maintenance = new DatabaseMaintenanceRepository(Databases);
        string backup = Path.Combine(Root, "library-backup.db");
        maintenance.Backup(LocalDatabaseSelection.Library, backup);

        // Clear returns the path of a safety file. The test checks only that the file exists and
        // that the catalog holds no tracks afterwards.
        string safety = maintenance.Clear(DatabaseCleanup.Catalog);
        Assert.True(File.Exists(safety));
        Assert.Empty(Store.Tracks());

        // Restoring the backup taken before the clear brings back the one track saved at the
        // start.
        maintenance.Restore(LocalDatabaseSelection.Library, backup);
        Assert.Single(Store.Tracks());

        // Another database's backup is refused and the library stays as it was.
        var scanner = new ScanStateRepository(Path.Combine(Databases, "scanner.db"));
        // One scan error gives the scanner database a row. Its backup then has content, and the
        // later ScanHistory clear has something to remove.
        scanner.Error("/music/bad.mp3", "unreadable");
        string scannerBackup = Path.Combine(Root, "scanner-backup.db");
        maintenance.Backup(LocalDatabaseSelection.Scanner, scannerBackup);
        // A scanner backup offered for the library slot raises InvalidDataException. The
        // single-track check after it shows the library kept its data.
        Assert.Throws<InvalidDataException>(() => maintenance.Restore(LocalDatabaseSelection.Library, scannerBackup));
        Assert.Single(Store.Tracks());

        maintenance.Clear(DatabaseCleanup.ScanHistory);
        // The count is read straight from scanner.db with SQL rather than through a repository.
        Assert.Equal(0, Scalar(Path.Combine(Databases, "scanner.db"), "SELECT count(*) FROM scan_errors"));
    }

    [Fact]
    public void ClearAnalysisKeepsTheCatalog()
    {
        string path = SaveTrack("one");
        var analysis = new AnalysisRepository(Store);
        analysis.Write(path, path, new AnalysisRecord(1, "{}", 1, 1, "{}", null, 0, null, null), "ready", 5, null!);
        // Counts is asked with the same 1 and 5 that Write used, and reports one ready result.
        Assert.Equal(1, analysis.Counts(1, 5).Ready);

        new DatabaseMaintenanceRepository(Databases).Clear(DatabaseCleanup.Analysis);
        // After the analysis clear the first value stays at 1, matching the one saved track, while
        // the other three drop to 0.
        Assert.Equal(new AnalysisStatistics(1, 0, 0, 0), analysis.Counts(1, 5));
    }

    [Fact]
    public void TableBrowserListsCountsAndSearches()
    {
        SaveTrack("alpha");
        // This name holds _ and %, which SQL LIKE treats as wildcards. The search for "_100%"
        // below must pick out this row alone from the two.
        SaveTrack("beta_100%");
        var browser = new DatabaseBrowserRepository(Databases);
        var none = CancellationToken.None;
        Assert.Contains("tracks", browser.Tables(LocalDatabaseSelection.Library));
        Assert.Contains("track_analysis", browser.Tables(LocalDatabaseSelection.Analysis));

        // An empty search term counts every row, so both saved tracks: 2.
        Assert.Equal(2, browser.Count(LocalDatabaseSelection.Library, "tracks", "", none));
        Assert.Equal(1, browser.Count(LocalDatabaseSelection.Library, "tracks", "_100%", none));
        var page = browser.Read(LocalDatabaseSelection.Library, "tracks", 0, 10, "beta", none);
        Assert.False(page.More);
        // The one matching row carries the saved name inside its metadata column.
        Assert.Contains("beta_100%", (string)Assert.Single(page.Rows.Rows.Cast<System.Data.DataRow>())["metadata"]);
        // With a page size of 1 and 2 rows, More is true. Searching "beta" with a page size of 10
        // matched one row, so More was false there.
        Assert.True(browser.Read(LocalDatabaseSelection.Library, "tracks", 0, 1, "", none).More);

        // An unknown table name is refused with ArgumentException.
        Assert.Throws<ArgumentException>(() => browser.Count(LocalDatabaseSelection.Library, "missing", "", none));
    }
}
