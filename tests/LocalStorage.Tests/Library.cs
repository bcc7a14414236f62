global using Xunit;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using Privelix.LocalStorage;

// Some jobs use the installation root (AppContext.BaseDirectory) and static stores: run classes one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LocalStorage.Tests;

// A fresh Databases folder per test class; each test opens the real SQLite files there, created from nothing.
public abstract class Library : IDisposable
{
    protected readonly string Root = Path.Combine(Path.GetTempPath(), "localstorage-tests-" + Guid.NewGuid().ToString("N"));
    protected string Databases => Path.Combine(Root, "Databases");
    protected string MediaPath => Path.Combine(Databases, "media-index.db");
    protected readonly LibraryStore Store;

    protected Library() => Store = new LibraryStore(MediaPath);

    // Saves one track as the scanner does; returns its library path.
    protected string SaveTrack(string name, double start = 0, string? artwork = null, string? fingerprint = null)
    {
        string source = Path.Combine(Root, "Music", name + ".mp3");
        string metadata = JsonSerializer.Serialize(new { Name = name, Artist = "Artist", Album = "Album", FilePath = source, SourceFilePath = source, Seconds = 200, HomeDJPrint = fingerprint });
        Store.Save(source, source, metadata, "{}", start, 200, null, null,
            artwork is null ? null : new TrackMetadataSnapshot(JsonSerializer.Serialize(new { Artwork = JsonDocument.Parse(artwork).RootElement }), "{}"));
        return source;
    }

    protected long Scalar(string path, string sql)
    {
        using var db = new SqliteConnection("Data Source=" + path + ";Pooling=False");
        db.Open();
        using var command = db.CreateCommand();
        command.CommandText = sql;
        return Convert.ToInt64(command.ExecuteScalar());
    }

    public void Dispose()
    {
        SqliteConnection.ClearAllPools();
        if (Directory.Exists(Root)) Directory.Delete(Root, true);
    }
}
