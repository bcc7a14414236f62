/*
 * Tests the home server end to end through the shared Home fixture. Each test puts data where the
 * server looks: tracks in the central server's library.json, rows in the local stores, settings,
 * stop.txt or a scan request. It then sends relay commands and checks the replies, or waits on the
 * central server's logs and upload files. The fixture lives for the whole class, so a test that
 * changes a shared setting puts it back in a finally block, and each published track gets its own
 * id.
 */
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using Privelix.LocalStorage;
using Syvolio.HomeDJ.Client.Shared;
using Syvolio.HomeDJ.Configuration;

namespace HomeServer.Tests;

// Syvolio.HomeDJ.Server (011): signs in, keeps the relay to the central server open and answers its commands
// through MainService (009) from the local library; a scan request left in scanner.db starts libscan.
public class HomeServerTests(Home home) : IClassFixture<Home>
{
    /// <summary>Puts a generated track in the library the central server knows (as the library upload leaves it).</summary>
    string Publish(long id, string name, int seconds)
    {
        string source = home.Tone("published", name, "Artist", "Album", seconds);
        // The existing list is read and extended, so tracks published by earlier tests stay known.
        var library = File.Exists(Path.Combine(home.Central, "library.json")) ? JArray.Parse(File.ReadAllText(Path.Combine(home.Central, "library.json"))) : new JArray();
        library.Add(new JObject
        {
            ["TrackID"] = id, ["Artist"] = "Artist", ["Album"] = "Album", ["AlbumID"] = 7, ["Name"] = name, ["Seconds"] = seconds, ["Bitrate"] = 128,
            ["FilePath"] = "Library/Album\\" + name + "_toprocess.mp3", ["SourceFilePath"] = source,
        });
        File.WriteAllText(Path.Combine(home.Central, "library.json"), library.ToString());
        return source;
    }

    [Fact]
    public async Task SignsInAndAnswersGetServerState()
    {
        Guid token = StreamerSettings.Token;
        Assert.NotEqual(Guid.Empty, token);
        // The home server's sign-in stored this token, and the central server keeps a session
        // under the same key.
        Assert.NotNull(JObject.Parse(File.ReadAllText(Path.Combine(home.Central, "sessions.json")))[token.ToString()]);

        async Task<JToken> Library()
        {
            var reply = await home.Relay("GetServerState");
            Assert.Null((string?)reply["ErrorMessage"]);
            return reply["Data"]!["Library"]!;
        }
        int before = (int)(await Library())["TrackCount"]!;
        string path = Path.Combine(home.Root, "Libraries", "state", "known_toprocess.mp3");
        // Saving one track row must raise the reported TrackCount by exactly one.
        LibraryStore.Current.Save(path, path, "{\"Name\":\"known\"}", "{}", 0, 200, null);

        var library = await Library();
        Assert.Equal(before + 1, (int)library["TrackCount"]!);
        Assert.False(string.IsNullOrEmpty((string?)library["Status"]));
    }

    [Fact]
    public async Task GetPreviewConvertsTheMiddleOfTheTrack()
    {
        Publish(101, "preview", 40);

        byte[] data = await home.RelayData("GetPreview", "id=101");

        string preview = Path.Combine(home.Root, "Previews", "101.preview");
        Assert.Equal(File.ReadAllBytes(preview), data);
        // A 40-second track should give a preview of about 25 seconds.
        Assert.InRange(Home.Seconds(preview), 24, 26);
    }

    [Fact]
    public async Task GetPreviewConvertsATrackShorterThanASecond()
    {
        string source = Publish(105, "short", 1);
        // The published file is replaced with a half-second tone, so the preview must come out
        // between 0.4 and 0.7 seconds.
        Tones.Make(Path.GetDirectoryName(source)!, "short.mp3", "short", "Artist", "Album", seconds: 0.5);

        byte[] data = await home.RelayData("GetPreview", "id=105");

        string preview = Path.Combine(home.Root, "Previews", "105.preview");
        Assert.Equal(File.ReadAllBytes(preview), data);
        Assert.InRange(Home.Seconds(preview), 0.4, 0.7);
    }

    [Fact]
    public async Task GetPreviewOfAnUnknownTrackAnswersNotFoundAtOnce()
    {
        var clock = Stopwatch.StartNew();

        var reply = await home.Relay("GetPreview", "id=999");

        Assert.Contains("Track 999 not found.", (string?)reply["ErrorMessage"]);
        // The unknown id must be answered within 20 seconds, without waiting for any conversion.
        Assert.InRange(clock.Elapsed.TotalSeconds, 0, 20);
    }

    [Fact]
    public async Task GetArtworkAnswersTheAlbumFoldersCover()
    {
        // cover.jpg is placed in the published track's folder, and the reply must be that file
        // byte for byte.
        string cover = Tones.Picture(Path.Combine(Path.GetDirectoryName(Publish(104, "artwork", 3))!, "cover.jpg"), 100, 100);

        byte[] data = await home.RelayData("GetArtwork", "artist=Artist&album=Album&thumb=false&nocache=true");

        Assert.Equal(File.ReadAllBytes(cover), data);
    }

    [Fact]
    public async Task StreamFileUploadsTheConvertedTrackToTheCentralServer()
    {
        Publish(102, "stream", 20);

        var reply = await home.Relay("StreamFile", "track=stream&album=Album&artist=Artist&bitrate=203&start=0");

        string outFile = (string)reply["Data"]!["OutFile"]!;
        Assert.EndsWith(".mp3", outFile);
        // The upload happens after the reply, so the test waits for the StreamSong entry in the
        // upload log.
        Home.Until(() => home.Log("uploads").Any(u => (string?)u["Action"] == "StreamSong"), 60);
        Assert.InRange(Home.Seconds(Path.Combine(home.Central, "uploads", "tracks", outFile)), 19, 21);

        // A central server's stream token names the file and a track id past int's range.
        string token = new Crypto(Class1.SecStream).EncryptToBase64(string.Join("@SEP@", "", home.Tone("published", "hashed", "Artist", "Album", 5), "0", "5", "4294967296", "5", "128"));
        // The fields are joined with @SEP@, and 4294967296 is 2^32. The token is URL-encoded once
        // by HttpUtility and escaped again as a query value.
        reply = await home.Relay("StreamFile", "artist=HASHED&album=&bitrate=203&start=0&track=" + Uri.EscapeDataString(System.Web.HttpUtility.UrlEncode(token)));

        Assert.Null((string?)reply["ErrorMessage"]);
        outFile = Path.Combine(home.Central, "uploads", "tracks", (string)reply["Data"]!["OutFile"]!);
        Home.Until(() => home.Log("uploads").Any(u => (string?)u["File"] == outFile), 60);
        Assert.InRange(Home.Seconds(outFile), 4, 6);
    }

    [Fact]
    public async Task StreamFileOverTcpAsksForAPortThenSendsTheTrack()
    {
        Publish(103, "streamtcp", 20);
        // This switches uploads to TCP only for this test; the finally block restores "wcf".
        StreamerSettings.UploadType = "tcp";
        try
        {
            var reply = await home.Relay("StreamFile", "track=streamtcp&album=Album&artist=Artist&bitrate=203&start=0");
            string outFile = (string)reply["Data"]!["OutFile"]!;
            Home.Until(() => home.Log("uploads").Any(u => (string?)u["Type"] == "TRACK"), 60);
            Assert.InRange(Home.Seconds(Path.Combine(home.Central, "uploads", "tracks", outFile)), 19, 21);
        }
        finally { StreamerSettings.UploadType = "wcf"; }
    }

    [Fact]
    public async Task CreateMixAnswersFromTheAnalysedLibrary()
    {
        // Three 35-second tones at 220, 440 and 660 Hz are indexed into the library database under
        // library/ArtistN/songN.mp3 by the Fingerprint program. Each must exit with code 0 within
        // two minutes.
        string[] library = Enumerable.Range(0, 3).Select(i =>
        {
            string audio = home.Tone("mix", "song" + i, "Artist" + i, "Album" + i, 35, 220 * (i + 1));
            string path = Path.Combine(home.Root, "library", "Artist" + i, "song" + i + ".mp3");
            using var index = home.Start("Syvolio.HomeDJ.Fingerprint", "--index", LocalDatabase.LibraryPath, audio, path);
            Assert.True(index.WaitForExit(120_000) && index.ExitCode == 0);
            return path;
        }).ToArray();
        // The mix server is started only after indexing, so it sees all three tracks.
        home.Start("Syvolio.Privelix.MixServer");

        JToken? mix = null;
        Home.Until(() =>
        {
            // The command is repeated until it returns a non-empty array, since the mix server
            // needs time before it answers.
            mix = home.Relay("CreateMix", "count=3&style=20&variety=0&mixgenre=false&rejectsize=0&seeds=" + Uri.EscapeDataString(library[1])).Result["Data"];
            return mix is JArray { Count: > 0 };
        }, 90);

        string[] titles = mix!.Select(m => (string)m["Title"]!).ToArray();
        // The first title is the seed track, song1, with a lower-case artist folder.
        Assert.Equal(Path.Combine("Library", "artist1\\song1_final.mp3"), titles[0]);
        Assert.Equal(3, titles.Distinct().Count());
    }

    [Fact]
    public async Task StopFileReopensTheRelayWithTheNewRelayType()
    {
        // Only relay events written after this count are checked below.
        int connected = home.Log("relay").Length;
        StreamerSettings.RelayType = RelayTypes.Tcp;
        try
        {
            // Writing stop.txt makes the home server reopen its relay with the stored relay type.
            File.WriteAllText(home["stop.txt"], "");
            Home.Until(() => home.Log("relay").Skip(connected).Any(l => (string?)l["Event"] == "connected" && (string?)l["Via"] == "tcp"), 60);
            var reply = await home.Relay("GetServerState");
            Assert.Null((string?)reply["ErrorMessage"]);
            Assert.NotEmpty((string?)reply["Data"]!["Library"]!["Status"]!);
        }
        finally
        {
            // The default relay type is restored, and the test waits for a reconnect with no Via
            // field, so later tests use the normal relay.
            StreamerSettings.RelayType = RelayTypes.WebSocket80;
            connected = home.Log("relay").Length;
            File.WriteAllText(home["stop.txt"], "");
            Home.Until(() => home.Log("relay").Skip(connected).Any(l => (string?)l["Event"] == "connected" && l["Via"] == null), 60);
        }
    }

    [Fact]
    public void AScanRequestStartsLibscan()
    {
        string music = Path.GetDirectoryName(home.Tone("scan", "scanned", "Scanner", "Scanned", 3))!;
        FolderSettings.Folders = new[] { music };

        ScanFile.StartLibraryScan();

        // The request is done once scan_requested is back to "0" and no libscan process remains.
        Home.Until(() => ScannerStore.Setting("scan_requested") == "0" && Process.GetProcessesByName("libscan").Length == 0, 90);
        using (var db = LocalDatabase.OpenRead(LocalDatabase.ScannerPath))
            Assert.Equal("complete", LocalDatabase.Scalar(db, null, "SELECT state FROM scan_runs ORDER BY id DESC LIMIT 1"));
        // The scanned file's path must appear in some track's metadata in the library store.
        Assert.Contains(LibraryStore.Current.Tracks(), t => t.Metadata.Contains(Path.Combine(music, "scanned.mp3")));
    }
}
