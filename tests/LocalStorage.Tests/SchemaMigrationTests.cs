/*
 * Checks how LocalDatabase.Open brings database files to their schema versions. Empty files are
 * built up to the current version, with one schema_history row per version. A file marked newer
 * than the code knows is refused by both Open and OpenRead and left as it was.
 */
using Microsoft.Data.Sqlite;
using Privelix.LocalStorage;

namespace LocalStorage.Tests;

public class SchemaMigrationTests : Library
{
    [Fact]
    public void EmptyFilesAreBuiltUpToTheCurrentVersions()
    {
        Directory.CreateDirectory(Databases);
        File.WriteAllBytes(MediaPath, []);
        foreach (var (name, version) in new[] { ("media-index.db", 14), ("scanner.db", 4), ("settings.db", 1) })
        {
            string path = Path.Combine(Databases, name);
            using (LocalDatabase.Open(path)) { }
            // user_version and the schema_history row count must both equal the expected number.
            // For media-index.db that is 14 and 14.
            Assert.Equal(version, Scalar(path, "PRAGMA user_version"));
            Assert.Equal(version, Scalar(path, "SELECT count(*) FROM schema_history"));
        }
        // analysis.db is not opened in the loop, yet it stands at version 2 afterwards.
        Assert.Equal(2, Scalar(Path.Combine(Databases, "analysis.db"), "PRAGMA user_version"));
    }

    [Fact]
    public void NewerDatabaseIsRefusedAndLeftUnchanged()
    {
        Directory.CreateDirectory(Databases);
        string path = Path.Combine(Databases, "scanner.db");
        using (var db = new SqliteConnection("Data Source=" + path + ";Pooling=False"))
        {
            db.Open();
            using var command = db.CreateCommand();
            // The file gets a table the code does not know and user_version 5, one above the 4
            // expected for scanner.db in the test above.
            command.CommandText = "CREATE TABLE future(id INTEGER); PRAGMA user_version=5;";
            command.ExecuteNonQuery();
        }
        var error = Assert.Throws<InvalidOperationException>(() => LocalDatabase.Open(path).Dispose());
        Assert.Contains("newer", error.Message);
        Assert.Throws<InvalidOperationException>(() => LocalDatabase.OpenRead(path).Dispose());
        Assert.Equal(5, Scalar(path, "PRAGMA user_version"));
        // scan_runs is absent, so no migration step was applied to the refused file.
        Assert.Equal(0, Scalar(path, "SELECT count(*) FROM sqlite_master WHERE name = 'scan_runs'"));
    }
}
