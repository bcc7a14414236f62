/*
 * Checks that MixCatalogCache is empty before any analysis and picks up new analyses on Refresh.
 * It also checks that a Refresh with nothing changed keeps the very same snapshot object, and that
 * one Refresh reflects both a new analysis and a deletion from the store.
 */
using Privelix.AudioAnalysis;
using Privelix.LocalStorage;

namespace Analysis.Tests;

public class MixCatalogTests
{
    [Fact]
    public void CacheFollowsAnalysesAndDeletionsAfterItsFirstLoad()
    {
        using var temp = new TempFolder();
        var store = new LibraryStore(Path.Combine(temp.Path, "Databases", "media-index.db"));
        var engine = new AnalysisEngine(store.DatabasePath);
        var cache = new MixCatalogCache(new MixCatalogRepository(store));
        string Analyse(int i, string source)
        {
            string audio = Audio.Make(temp.Path, "song" + i, source, "Artist" + i, "Rock");
            string path = Path.Combine(temp.Path, "library", "Artist" + i, "song" + i + ".mp3");
            engine.Analyze(new TrackInput(path, audio, "Artist" + i, "Album" + i, "song" + i, "Rock", 2020, 40));
            return AnalysisFormat.LibraryKey(path);
        }
        cache.Refresh();
        Assert.Empty(cache.Snapshot.Tracks);

        string first = Analyse(0, Audio.Pink), second = Analyse(1, Audio.Brown);
        cache.Refresh();
        var loaded = cache.Snapshot;
        // Keys are sorted before comparing, so the snapshot's own order is not tested.
        Assert.Equal([first, second], loaded.Tracks.Select(t => t.Key).Order());
        Assert.Equal("Artist1", loaded.ByKey[second].Artist);
        cache.Refresh();
        // With the database unchanged, Refresh keeps the same snapshot instance.
        Assert.Same(loaded, cache.Snapshot);

        string third = Analyse(2, Audio.Tones);
        store.Delete(first);
        cache.Refresh();
        Assert.Equal([second, third], cache.Snapshot.Tracks.Select(t => t.Key).Order());
    }
}
