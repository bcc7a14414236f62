using System.Diagnostics;
using Privelix.LocalStorage;

namespace Library.Tests;

// A private copy of the programs' folder (links to the built files; the programs' own files copied, since
// a program's folder, and so its Databases folder, is where its .dll really is). The test process reads and writes
// the same settings and databases by taking this folder as its base directory.
public sealed class Install : IDisposable
{
    static readonly string[] Programs = { "libscan", "Syvolio.HomeDJ.ReplayGain", "Syvolio.HomeDJ.Preview", "CentralServer" };
    public string Root { get; } = Directory.CreateTempSubdirectory("privelix-library-").FullName;

    public Install()
    {
        foreach (var entry in new DirectoryInfo(AppContext.BaseDirectory).EnumerateFileSystemInfos())
        {
            string target = Path.Combine(Root, entry.Name);
            if (entry.Name is "Databases" or "Logs" or "Temp" or "Previews") continue;
            if (Programs.Contains(entry.Name) || Programs.Contains(Path.GetFileNameWithoutExtension(entry.Name))) File.Copy(entry.FullName, target);
            else if (entry is DirectoryInfo) Directory.CreateSymbolicLink(target, entry.FullName);
            else File.CreateSymbolicLink(target, entry.FullName);
        }
        AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", Root + Path.DirectorySeparatorChar);
    }

    public string NewFolder(string name) => Directory.CreateDirectory(Path.Combine(Root, "music", name)).FullName;

    /// <summary>Starts a program of the folder as the user's system does and waits for it.</summary>
    public Process Start(string program, string centralHost = "127.0.0.1:9", params string[] args)
    {
        var start = new ProcessStartInfo(Path.Combine(Root, program)) { WorkingDirectory = Root, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var a in args) start.ArgumentList.Add(a);
        start.Environment["PRIVELIX_CENTRAL_HOST"] = centralHost;
        return Process.Start(start)!;
    }

    public int Run(string program, string centralHost = "127.0.0.1:9", params string[] args)
    {
        using var p = Start(program, centralHost, args);
        p.StandardOutput.ReadToEndAsync();
        p.StandardError.ReadToEndAsync();
        Assert.True(p.WaitForExit(120_000), program + " did not end");
        return p.ExitCode;
    }

    public static string Scalar(string database, string sql)
    {
        using var db = LocalDatabase.OpenRead(database);
        return LocalDatabase.Scalar(db, null, sql)?.ToString();
    }

    public void Dispose()
    {
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        Directory.Delete(Root, true);
    }
}

[CollectionDefinition("install")]
public class InstallCollection : ICollectionFixture<Install> { }
