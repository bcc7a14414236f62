using Microsoft.Data.Sqlite;
using Privelix.LocalStorage;

namespace LocalStorage.Tests;

// Jobs that find their databases under the installation root, as the programs do.
public class InstalledJobs : IDisposable
{
    static readonly string Root = Path.Combine(Path.GetTempPath(), "localstorage-root-" + Guid.NewGuid().ToString("N"));
    readonly object? baseDirectory = AppContext.GetData("APP_CONTEXT_BASE_DIRECTORY");

    public InstalledJobs() => AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", Root + Path.DirectorySeparatorChar);

    public void Dispose()
    {
        AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", baseDirectory);
        SqliteConnection.ClearAllPools();
        if (Directory.Exists(Root)) Directory.Delete(Root, true);
    }

    [Fact]
    public void SettingsAreWrittenReadAndProtected()
    {
        var settings = new ConfigurationSettings();
        var reader = new ConfigurationSettings();
        string stamp = settings.ChangeStamp;
        settings.WriteValue("Media", "Folders", "[\"/music\"]");
        settings.WriteValue("Security", "Password", "s3cret");
        Assert.NotEqual(stamp, settings.ChangeStamp);

        Assert.Equal("[\"/music\"]", reader.ReadValue("media", "folders"));
        Assert.Equal("s3cret", reader.ReadValue("Security", "Password"));
        string snapshot = reader.DiagnosticSnapshot();
        Assert.Contains("password=[protected]", snapshot);
        Assert.DoesNotContain("s3cret", snapshot);

        // Another instance sees the change through the settings revision, not its cache.
        settings.UpdateValue("Media", "Folders", _ => null);
        Assert.Equal("", reader.ReadValue("media", "folders"));
    }

    [Fact]
    public void ScanRequestsProgressAndSettingsAreKept()
    {
        ScannerStore.Current.RequestScan();
        Assert.Equal("1", ScannerStore.Setting("scan_requested"));
        ScannerStore.Current.SuspendRequest();
        Assert.Equal("0", ScannerStore.Setting("scan_requested"));
        Assert.True(ScannerStore.Current.RestoreInterruptedRequest());
        Assert.Equal("1", ScannerStore.Setting("scan_requested"));
        Assert.False(ScannerStore.Current.RestoreInterruptedRequest());
        ScannerStore.Current.CancelRequest();
        Assert.Equal("0", ScannerStore.Setting("scan_requested"));

        ScannerStore.SetSetting("sync_status", "Compressing");
        Assert.Equal("Compressing", ScannerStore.Setting("sync_status"));

        ScannerStore.Current.Begin("full");
        ScannerStore.Current.Progress("Reading tags", 10, 4);
        Assert.Equal(("Reading tags", 10, 4), ScannerStore.Progress());
        ScannerStore.Error("/music/bad.mp3", "unreadable");
        Assert.Equal(new ScanError("/music/bad.mp3", "unreadable", "metadata"), Assert.Single(new ScanErrorRepository().ReadLatest()));
        ScannerStore.Current.End("complete");
        Assert.Null(ScannerStore.Progress());
    }
}
