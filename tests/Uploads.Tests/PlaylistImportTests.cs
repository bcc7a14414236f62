using Newtonsoft.Json.Linq;
using Syvolio.HomeDJ.Client.Shared;
using Syvolio.HomeDJ.Configuration;

namespace Uploads.Tests;

// 003 plimport: finds the playlists under the configured folders and publishes them on the central server.
public class PlaylistImportTests
{
    [Fact]
    public void PublishesTheFoundPlaylistsOnceAndAgainOnlyWhenADayOld()
    {
        using var install = new Install();
        using var central = new StandIn(install);
        string music = Directory.CreateDirectory(install["music"]).FullName;
        Directory.CreateDirectory(Path.Combine(music, "rock", "live"));
        // The #EXTM3U header is not an item. The relative a.mp3 becomes music/rock/a.mp3, and
        // /elsewhere/b.mp3 is kept as written.
        File.WriteAllLines(Path.Combine(music, "rock", "best.m3u"), ["#EXTM3U", "a.mp3", "/elsewhere/b.mp3"]);
        File.WriteAllLines(Path.Combine(music, "rock", "live", "night.m3u8"), ["c.mp3"]);
        File.WriteAllText(Path.Combine(music, "party.wpl"), "<smil><head><title>Party</title></head><body><seq><media src=\"rock/a.mp3\"/></seq></body></smil>");
        // This file must not appear: only best, night and party are published.
        File.WriteAllText(Path.Combine(music, "notes.txt"), "not a playlist");
        StreamerSettings.UserName = StandIn.User;
        FolderSettings.Folders = [music];
        string uploaded = Path.Combine(central.Data, "playlists", "uploaded.json");

        Assert.Equal(0, install.Run("plimport").Code);

        var published = JArray.Parse(central.Read("playlists", "published.json"));
        Assert.Equal(["best", "night", "party"], published.Select(p => (string)p["n"]!).Order());
        Assert.Equal([Path.Combine(music, "rock", "a.mp3"), "/elsewhere/b.mp3"], published.Single(p => (string)p["n"]! == "best")["items"]!.Select(i => (string)i!));
        // /elsewhere is the only folder named by an item that lies outside the configured music
        // folder.
        Assert.Equal(["/elsewhere"], File.ReadAllLines(install["plfiles.txt"]));
        Assert.True(File.Exists(install["published.pl"]));
        Assert.False(File.Exists(install["to_publish.pl"]));

        // With uploaded.json removed, its return shows whether a run uploaded. It stays absent
        // after the second run.
        File.Delete(uploaded);
        Assert.Equal(0, install.Run("plimport").Code);
        Assert.False(File.Exists(uploaded));

        File.SetLastWriteTime(install["published.pl"], DateTime.Now.AddDays(-2));
        Assert.Equal(0, install.Run("plimport").Code);
        Assert.True(File.Exists(uploaded));
    }
}
