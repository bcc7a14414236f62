using Privelix.LocalStorage;
using Syvolio.HomeDJ.Client.Shared;
using Syvolio.HomeDJ.Configuration;

namespace Library.Tests;

[Collection("install")]
public class WorkerTests(Install install)
{
    // Scans a folder of one album (two tones) and signs in as the stand-in's user.
    string[] ScanAlbum(string name, Central central)
    {
        string music = install.NewFolder(name);
        string album = Directory.CreateDirectory(Path.Combine(music, "Album")).FullName;
        var files = new[]
        {
            Tones.Make(album, "01.flac", "Low", "Artist", "Album", 1, hz: 220),
            Tones.Make(album, "02.flac", "High", "Artist", "Album", 2, seconds: 4, hz: 3000)
        };
        FolderSettings.Folders = new[] { music };
        Assert.Equal(0, install.Run("libscan"));
        StreamerSettings.UserName = "demo";
        StreamerSettings.Token = central.Token;
        return files;
    }

    static string Where(string[] files) => "s.path IN ('" + string.Join("','", files) + "')";

    [Fact]
    public void ReplayGainWritesAlbumAndTrackValues()
    {
        using var central = new Central(install);
        string[] files = ScanAlbum("replaygain", central);
        StreamerSettings.EnableReplayGainScan = true;

        Assert.Equal(0, install.Run("Syvolio.HomeDJ.ReplayGain", central.Host));

        Assert.Equal("", ScannerStore.Setting("replaygain_error"));
        string sql = "SELECT {0} FROM replaygain r JOIN tracks t ON t.id = r.track_id JOIN sources s ON s.id = t.file_id WHERE " + Where(files);
        Assert.Equal("2", Install.Scalar(LocalDatabase.LibraryPath, string.Format(sql, "count(*)")));
        Assert.Equal("1", Install.Scalar(LocalDatabase.LibraryPath, string.Format(sql, "count(DISTINCT album_gain)")));
        Assert.Equal("2", Install.Scalar(LocalDatabase.LibraryPath, string.Format(sql, "count(DISTINCT track_gain)")));
        Assert.Equal("100", ScannerStore.Setting("replaygain_progress"));
    }

    [Fact]
    public void PreviewWritesAPreviewFileAndMarksItReady()
    {
        using var central = new Central(install);
        string[] files = ScanAlbum("preview", central);
        StreamerSettings.GeneratePreviews = true;
        var tracks = new ReplayGainRepository().Tracks().Where(t => files.Contains(t.SourcePath)).ToArray();
        foreach (var track in tracks) new ReplayGainRepository().BindServer(track.Id, 900_000 + track.Id);

        Assert.Equal(0, install.Run("Syvolio.HomeDJ.Preview", central.Host));

        foreach (var track in tracks)
        {
            Assert.True(new FileInfo(Path.Combine(install.Root, "Previews", 900_000 + track.Id + ".preview")).Length > 0);
            Assert.Equal("ready", Install.Scalar(LocalDatabase.LibraryPath, "SELECT state FROM preview_files WHERE server_id = " + (900_000 + track.Id)));
            Assert.Equal("ready", Install.Scalar(LocalDatabase.LibraryPath, "SELECT state FROM preview_work WHERE track_id = " + track.Id));
        }
        Assert.Equal("Idle", ScannerStore.Setting("preview_worker_state"));
    }
}
