using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;

// The programs keep their databases, TEMP and exchange files beside themselves: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Uploads.Tests;

// A copy of the built programs in a temp folder (their installation root). While it lives, this process's
// base directory points there too, so the tests write the settings and library the programs read.
sealed class Install : IDisposable
{
    static readonly string Bin = Path.GetDirectoryName(typeof(Install).Assembly.Location)!;
    readonly object? baseDirectory = AppContext.GetData("APP_CONTEXT_BASE_DIRECTORY");
    public readonly string Root = Directory.CreateTempSubdirectory("uploads-tests-").FullName;
    public readonly Dictionary<string, string> Environment = new();

    public Install()
    {
        foreach (var file in Directory.EnumerateFiles(Bin, "*", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(Root, Path.GetRelativePath(Bin, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy)!);
            File.Copy(file, copy);
        }
        AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", Root + Path.DirectorySeparatorChar);
    }

    public string this[string relative] => Path.Combine(Root, relative);

    // Starts a program through its apphost, as the programs start each other.
    public (int Code, string Output) Run(string program, params string[] args)
    {
        var start = new ProcessStartInfo(Path.Combine(Root, program)) { RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Root };
        foreach (var a in args) start.ArgumentList.Add(a);
        start.Environment["TMPDIR"] = Directory.CreateDirectory(this["tmp"]).FullName;
        foreach (var e in Environment) start.Environment[e.Key] = e.Value;
        using var p = Process.Start(start)!;
        var error = p.StandardError.ReadToEndAsync();
        string output = p.StandardOutput.ReadToEnd();
        Assert.True(p.WaitForExit(180_000), program + " did not end");
        return (p.ExitCode, output + error.Result);
    }

    public void Dispose()
    {
        SqliteConnection.ClearAllPools();
        AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", baseDirectory);
        Directory.Delete(Root, true);
    }

    // Puts a program the tested one starts in place: a script that leaves <name>.started; returns that file's path.
    public string Starts(string name)
    {
        string started = this[name + ".started"];
        File.WriteAllText(this[name], "#!/bin/sh\necho \"$@\" > '" + started + "'\n");
        File.SetUnixFileMode(this[name], UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        return started;
    }

    public static bool Appears(string file)
    {
        for (int i = 0; i < 50 && !File.Exists(file); i++) Thread.Sleep(100);
        return File.Exists(file);
    }

}

// The central-server stand-in (stubs/CentralServer) on 127.0.0.1, keeping what it receives under Data.
sealed class StandIn : IDisposable
{
    // Its one user: a name of these tests, so that an upload reaching another stand-in is refused there.
    public const string User = "uploads-tests";
    readonly Process process;
    public readonly string Data;
    public readonly string Host;

    public StandIn(Install install, int tcpUpload = 65001)
    {
        Data = install["central"];
        int port = Loopback.FreePort();
        Host = "127.0.0.1:" + port;
        install.Environment["PRIVELIX_CENTRAL_HOST"] = Host;
        var settings = JObject.Parse(File.ReadAllText(install["settings.json"]));
        settings["UserName"] = User;
        File.WriteAllText(install["settings.json"], settings.ToString());
        var start = new ProcessStartInfo(install["CentralServer"]) { RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = install.Root };
        foreach (var a in new[] { "--port", port.ToString(), "--tcp-upload", tcpUpload.ToString(), "--data", Data, "--settings", install["settings.json"] })
            start.ArgumentList.Add(a);
        process = Process.Start(start)!;
        process.OutputDataReceived += (_, _) => { };
        process.ErrorDataReceived += (_, _) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        for (int i = 0; ; i++)
        {
            try { using var c = new TcpClient("127.0.0.1", port); break; }
            catch (SocketException) when (i < 100 && !process.HasExited) { Thread.Sleep(200); }
        }
    }

    public string[] Log(string name) => File.Exists(Path.Combine(Data, "log", name + ".jsonl")) ? File.ReadAllLines(Path.Combine(Data, "log", name + ".jsonl")) : [];

    public string Read(params string[] path) => File.ReadAllText(Path.Combine([Data, .. path]));

    public void Dispose()
    {
        process.Kill(true);
        process.WaitForExit();
        process.Dispose();
    }
}
