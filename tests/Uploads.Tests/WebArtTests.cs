using Newtonsoft.Json.Linq;
using Syvolio.HomeDJ.Configuration;

namespace Uploads.Tests;

// 014 WebArt <id>: TEMP/<id>.ctl (artist, album, a third line) in, TEMP/<id>.out (image URLs) out.
public class WebArtTests
{
    /// <summary>
    /// Returns the .out path without creating the file, so a test reads only what the program
    /// wrote.
    /// </summary>
    static string Ask(Install install, string id)
    {
        Directory.CreateDirectory(install["TEMP"]);
        File.WriteAllLines(Path.Combine(install["TEMP"], id + ".ctl"), ["Artist", "Album", ""]);
        return Path.Combine(install["TEMP"], id + ".out");
    }

    // The query's cache file under the temp folder the program sees.
    static string Cache(Install install) => Path.Combine(install["tmp"], "Privelix", Crypto.HashToFileNameCI("Artist Album ") + ".tmp");

    [Fact]
    public void AnswersFromTheCacheWithoutSearching()
    {
        using var install = new Install();
        string output = Ask(install, "7");
        // The cache sits in the tmp folder that Install.Run gives the program as TMPDIR. It is
        // named by a hash of the literal "Artist Album ".
        Directory.CreateDirectory(Path.GetDirectoryName(Cache(install))!);
        File.WriteAllLines(Cache(install), ["http://images.example/a.jpg", "http://images.example/b.png"]);

        // A search would fail here (nothing listens), so an answer can only come from the cache.
        install.Environment["PRIVELIX_WEBART_SEARCH"] = "http://127.0.0.1:" + Loopback.FreePort() + "/search";
        install.Run("WebArt", "7");

        Assert.Equal(["http://images.example/a.jpg", "http://images.example/b.png"], File.ReadAllLines(output));
    }

    [Fact]
    public void WritesAnEmptyAnswerAndNoCacheWhenThePageHasNoImages()
    {
        using var install = new Install();
        using var central = new StandIn(install);
        string output = Ask(install, "8");

        install.Environment["PRIVELIX_WEBART_SEARCH"] = "http://" + central.Host + "/webart/search";
        install.Run("WebArt", "8");

        // The answer file exists but is empty.
        Assert.Equal("", File.ReadAllText(output));
        Assert.False(File.Exists(Cache(install)));
    }

    [Fact]
    public void TakesOnlyTheImagesOfAtLeast300Pixels()
    {
        using var install = new Install();
        using var central = new StandIn(install);
        string output = Ask(install, "9");
        var index = new JObject();
        foreach (int size in new[] { 200, 500 })
        {
            Tones.Picture(Path.Combine(Directory.CreateDirectory(Path.Combine(central.Data, "artwork")).FullName, size + ".jpg"), size, size);
            index[size.ToString()] = new JObject { ["ARTIST_NAME"] = "Artist", ["ALBUM_NAME"] = "Album", ["File"] = size + ".jpg" };
        }
        File.WriteAllText(Path.Combine(central.Data, "artwork.json"), index.ToString());

        install.Environment["PRIVELIX_WEBART_SEARCH"] = "http://" + central.Host + "/webart/search";
        install.Run("WebArt", "9");

        // Only 500.jpg is returned, served under /webart/artwork/. The 200 pixel picture is under
        // the 300 pixel floor named by the test.
        Assert.Equal(["http://" + central.Host + "/webart/artwork/500.jpg"], File.ReadAllLines(output));
    }
}
