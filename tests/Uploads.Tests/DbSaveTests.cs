using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Privelix.LocalStorage;
using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.ServiceModel.Scan;

namespace Uploads.Tests;

// 021 Syvolio.HomeDJ.DbSave: exports the library changes of the outbox and uploads them to the central server.
public class DbSaveTests
{
    // Saves tracks as the library scanner does (ScanTrack metadata JSON by Newtonsoft), which queues them in the outbox.
    static void Scan(Install install, string uploadType, params string[] names)
    {
        StreamerSettings.UserName = StandIn.User;
        StreamerSettings.UploadType = uploadType;
        StreamerSettings.EnableReplayGainScan = false;
        var store = new LibraryStore(LocalDatabase.LibraryPath);
        foreach (var name in names)
        {
            string source = Path.Combine(install.Root, "music", name + ".mp3");
            // Each track is stored as <name>_toprocess.mp3 under Libraries/album1, with its source
            // under music. The server sees it as "Library/album1\one_toprocess.mp3", so the
            // expected paths are relative and use a backslash.
            string path = Path.Combine(install.Root, "Libraries", "album1", name + "_toprocess.mp3");
            // The name is saved with surrounding quotes. The expected names below have none, so
            // the quotes are removed on the way to the server.
            var track = new ScanTrack { Name = "\"" + name + "\"", Artist = "Artist", Album = "Album", Genre = "Rock", Seconds = 200, FilePath = path, SourceFilePath = source };
            store.Save(path, source, JsonConvert.SerializeObject(track), "{}", 0, 200, null);
        }
    }

    static JObject[] Uploads(StandIn central) => central.Log("uploads").Select(JObject.Parse).ToArray();

    /// <summary>
    /// Each track becomes "Name FilePath" and the list is sorted, so the checks do not depend on
    /// upload order.
    /// </summary>
    static string[] Library(StandIn central) => JArray.Parse(central.Read("library.json")).Select(t => (string)t["Name"] + " " + (string)t["FilePath"]).Order().ToArray();

    [Fact]
    public void UploadsTheChangesOverWcfMarksThemDeliveredAndStartsReplayGain()
    {
        using var install = new Install();
        using var central = new StandIn(install);
        Scan(install, "wcf", "one", "two");
        StreamerSettings.EnableReplayGainScan = true;
        // Starts puts a script in place of the ReplayGain program that leaves a .started file.
        // Appears later waits up to about 5 seconds for it: 50 checks, 100 ms apart.
        string replayGain = install.Starts("Syvolio.HomeDJ.ReplayGain");

        var run = install.Run("Syvolio.HomeDJ.DbSave");

        var upload = Assert.Single(Uploads(central));
        Assert.Equal(("wcf", "db_new"), ((string)upload["Via"]!, (string)upload["Type"]!));
        Assert.Equal(["one Library/album1\\one_toprocess.mp3", "two Library/album1\\two_toprocess.mp3"], Library(central));
        // Nothing is left pending in the outbox. The program's output is shown if this fails.
        Assert.False(new SyncOutboxRepository(new LibraryStore(LocalDatabase.LibraryPath)).HasPendingChanges(), run.Output);
        // The exported alltracks.json and Temp/Sync/db.zip are gone, and sync_status is back to
        // "Idle".
        Assert.False(File.Exists(install["alltracks.json"]));
        Assert.False(File.Exists(Path.Combine(install.Root, "Temp", "Sync", "db.zip")));
        Assert.Equal("Idle", ScannerStore.Setting("sync_status"));
        Assert.True(Install.Appears(replayGain));

        // Nothing new: the next run sends nothing.
        install.Run("Syvolio.HomeDJ.DbSave");
        // Still one upload: the second run sent nothing.
        Assert.Single(Uploads(central));
    }

    [Fact]
    public void ForceFullSendsTheWholeLibrary()
    {
        using var install = new Install();
        using var central = new StandIn(install);
        Scan(install, "wcf", "one");
        install.Run("Syvolio.HomeDJ.DbSave");
        // "two" is added only after the first upload, so the forced run must send it together with
        // "one".
        Scan(install, "wcf", "two");

        install.Run("Syvolio.HomeDJ.DbSave", "forcefull");

        Assert.Equal([("wcf", "db_new"), ("wcf", "db_full")], Uploads(central).Select(u => ((string)u["Via"]!, (string)u["Type"]!)));
        // The second upload's result reports 2 tracks, the whole library rather than only the new
        // one.
        Assert.StartsWith("True: 2 tracks received", (string)Uploads(central)[1]["Result"]!);
    }

    [Fact]
    public void AnalysisOnlySendsTheAnalysedTracksWithTheirFingerprint()
    {
        using var install = new Install();
        using var central = new StandIn(install);
        Scan(install, "wcf", "one", "two");
        install.Run("Syvolio.HomeDJ.DbSave");
        string features = System.Text.Json.JsonSerializer.Serialize(new { Features = new double[192] });
        string fingerprint = "mcafp1:" + new string('b', 64);
        // An analysis result is written only for "two".
        new AnalysisRepository(new LibraryStore(LocalDatabase.LibraryPath)).Write(Path.Combine(install.Root, "Libraries", "album1", "two_toprocess.mp3"),
            Path.Combine(install.Root, "music", "two.mp3"), new AnalysisRecord(1, "{}", 0, 0, features, null, 0, [1], [1]), "ready", 5, fingerprint);

        install.Run("Syvolio.HomeDJ.DbSave", "analysisonly");

        Assert.Equal([("wcf", "db_new"), ("wcf", "db_analysis")], Uploads(central).Select(u => ((string)u["Via"]!, (string)u["Type"]!)));
        // The analysed track comes back under its _final.mp3 path, with the quotes gone from its
        // name.
        var analysed = JArray.Parse(central.Read("library.json")).Single(t => ((string)t["FilePath"]!).EndsWith("_final.mp3"));
        Assert.Equal(("two", "Library/album1\\two_final.mp3"), ((string)analysed["Name"]!, (string)analysed["FilePath"]!));
        // The fingerprint string travels Base64-encoded in MusicIpPrint. The other print field
        // stays null.
        Assert.Equal(fingerprint, System.Text.Encoding.UTF8.GetString(Convert.FromBase64String((string)analysed["MusicIpPrint"]!)));
        Assert.Null((string?)analysed["HomeDJPrint"]);
        // library.json still holds two entries after the analysis upload.
        Assert.Equal(2, JArray.Parse(central.Read("library.json")).Count);
    }

    [Fact]
    public void FallsBackToWcfWhenTcpFails()
    {
        // The TCP upload goes to the fixed port 65001: here the stand-in listens elsewhere, so nothing
        // answers there, or another program that does not know this user.
        using var install = new Install();
        using var central = new StandIn(install, tcpUpload: Loopback.FreePort());
        Scan(install, "tcp", "one");

        install.Run("Syvolio.HomeDJ.DbSave");

        // Only one upload is logged, over WCF, and the track still arrives.
        Assert.Equal([("wcf", "db_new")], Uploads(central).Select(u => ((string)u["Via"]!, (string)u["Type"]!)));
        Assert.Equal(["one Library/album1\\one_toprocess.mp3"], Library(central));
    }
}
