using System.Diagnostics;
using System.IO.Compression;

namespace Uploads.Tests;

// 004 hdjupdater <ip> <version>: downloads the update from the central server and applies it to its installation.
public class UpdaterTests
{
    [Fact]
    public void AppliesTheDownloadedUpdateThenStartsTheServer()
    {
        using var install = new Install();
        using var central = new StandIn(install);
        // 20,000 random bytes stored without compression, so a byte-for-byte comparison shows any
        // damage in the copy.
        byte[] library = new byte[20_000];
        Random.Shared.NextBytes(library);
        // A running program in the package, named without ".exe" as the programs here are, and by a name of its own
        // (the updater stops programs by name machine-wide).
        string program = "update-test-" + Environment.ProcessId;
        File.Copy("/bin/sleep", install[program]);
        // sleep 300 keeps the process alive well past the updater's run, so its exit shows the
        // updater stopped it.
        using var running = Process.Start(install[program], "300");
        using (var zip = ZipFile.Open(Path.Combine(Directory.CreateDirectory(Path.Combine(central.Data, "updates")).FullName, "9.2.0.0.zip"), ZipArchiveMode.Create))
        {
            using (var w = new StreamWriter(zip.CreateEntry("Release/readme.txt").Open())) w.Write("new");
            using (var s = zip.CreateEntry("Release/plugins/library.bin", CompressionLevel.NoCompression).Open()) s.Write(library);
            using (var w = new StreamWriter(zip.CreateEntry("Release/" + program).Open())) w.Write("new");
        }
        File.WriteAllText(install["readme.txt"], "old");
        // The pending version is recorded here, and the file must be gone after a successful
        // update.
        File.WriteAllText(install["startupdate.txt"], "9.2.0.0");
        string server = install.Starts("Syvolio.HomeDJ.Server");

        var run = install.Run("hdjupdater", "192.168.1.20", "9.2.0.0");

        Assert.Equal(0, run.Code);
        Assert.Equal("new", File.ReadAllText(install["readme.txt"]));
        Assert.Equal(library, File.ReadAllBytes(Path.Combine(install.Root, "plugins", "library.bin")));
        Assert.True(running.HasExited);
        Assert.Equal("new", File.ReadAllText(install[program]));
        // The replaced program is still executable, although its new content came from a plain zip
        // entry.
        Assert.True(File.GetUnixFileMode(install[program]).HasFlag(UnixFileMode.UserExecute));
        Assert.Empty(Directory.GetFiles(install.Root, "_backup_*", SearchOption.AllDirectories));
        Assert.False(File.Exists(install["startupdate.txt"]));
        Assert.True(Install.Appears(server), run.Output);
    }

    [Fact]
    public void AShortReplyIsTheReasonTheUpdateFailed()
    {
        using var install = new Install();
        using var central = new StandIn(install);
        File.WriteAllText(install["readme.txt"], "old");

        var run = install.Run("hdjupdater", "192.168.1.20", "9.3.0.0");

        Assert.Equal(1, run.Code);
        Assert.Contains("Update Failed because: No update package for version 9.3.0.0.", run.Output);
        Assert.Equal("old", File.ReadAllText(install["readme.txt"]));
    }
}
