/*
 * Builds one installation shared by a test class. It copies the test output to a temp root and
 * makes that root this process's base directory, so settings written here are the ones the
 * programs read. It stores the central server's user and a free mix port, then starts the central
 * server and the home server from the copy. Construction waits until the relay log records a
 * connection, and tests then reach the home server only through the central server's relay route
 * over Http, or through its JSON-lines logs. Dispose kills every process Start launched, restores
 * the earlier base directory and deletes the root.
 */
global using Xunit;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Privelix.Mixing;
using Syvolio.HomeDJ.Configuration;

namespace HomeServer.Tests;

// A copy of the built programs in a temp folder (the installation root; this process takes it as its base directory,
// so it writes the settings the programs read), the central-server stand-in on 127.0.0.1, and Syvolio.HomeDJ.Server
// started from the copy with the stand-in's user stored as the configurator stores it.
public sealed class Home : IDisposable
{
    static readonly string Bin = Path.GetDirectoryName(typeof(Home).Assembly.Location)!;
    /// <summary>
    /// The base directory before the fixture, put back in Dispose so the process is not left
    /// pointing at a deleted folder.
    /// </summary>
    readonly object? baseDirectory = AppContext.GetData("APP_CONTEXT_BASE_DIRECTORY");
    readonly List<Process> processes = new();
    public readonly string Root = Directory.CreateTempSubdirectory("homeserver-tests-").FullName;
    public readonly string Central;
    public readonly HttpClient Http;

    public Home()
    {
        foreach (var file in Directory.EnumerateFiles(Bin, "*", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(Root, Path.GetRelativePath(Bin, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy)!);
            File.Copy(file, copy);
        }
        // The link target is relative to the link's own folder, so Root/Converters resolves to
        // Root/converters.
        if (!Path.Exists(Path.Combine(Root, "Converters"))) Directory.CreateSymbolicLink(Path.Combine(Root, "Converters"), "converters");
        // This must come before the settings writes below, which go under the base directory.
        AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", Root + Path.DirectorySeparatorChar);

        var user = JObject.Parse(File.ReadAllText(Path.Combine(Root, "settings.json")));
        StreamerSettings.UserName = (string)user["UserName"];
        StreamerSettings.Password = (string)user["Password"];
        // A free port for the mix server's first port, so it does not clash with one already in
        // use.
        new MixServiceSettings().Write("InitialPort", Loopback.FreePort().ToString());

        int port = Loopback.FreePort();
        Central = Path.Combine(Root, "central");
        Http = new HttpClient(new SocketsHttpHandler { UseProxy = false }) { BaseAddress = new Uri($"http://127.0.0.1:{port}/"), Timeout = TimeSpan.FromMinutes(3) };
        Start("CentralServer", "--port", port.ToString(), "--tcp-upload", Loopback.FreePort().ToString(), "--tcp-relay", Loopback.FreePort().ToString(),
            "--data", Central, "--settings", Path.Combine(Root, "settings.json"));
        // The central server counts as up once its port accepts a TCP connection.
        Until(() => { try { using var c = new TcpClient("127.0.0.1", port); return true; } catch (SocketException) { return false; } }, 30);
        Start("Syvolio.HomeDJ.Server");
        // A connected event in the relay log means the home server has signed in and opened its
        // relay.
        Until(() => Log("relay").Any(l => (string)l["Event"] == "connected"), 60);
    }

    public string this[string relative] => Path.Combine(Root, relative);

    /// <summary>Starts a program of the copy through its apphost, pointed at the stand-in.</summary>
    public Process Start(string program, params string[] args)
    {
        var start = new ProcessStartInfo(this[program]) { WorkingDirectory = Root, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var a in args) start.ArgumentList.Add(a);
        start.Environment["PRIVELIX_CENTRAL_HOST"] = Http.BaseAddress!.Authority;
        // Temp files go under the root, so Dispose deletes them with it.
        start.Environment["TMPDIR"] = Directory.CreateDirectory(this["tmp"]).FullName;
        var process = Process.Start(start)!;
        // The output is read and dropped, so a child never stalls on a full pipe.
        process.OutputDataReceived += (_, _) => { };
        process.ErrorDataReceived += (_, _) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        processes.Add(process);
        return process;
    }

    /// <summary>Sends a command through the stand-in's relay route to the home server; its reply.</summary>
    public async Task<JObject> Relay(string command, string query = "")
    {
        var reply = await Http.GetAsync($"relay/{command}?{query}");
        string text = await reply.Content.ReadAsStringAsync();
        Assert.True(reply.IsSuccessStatusCode, text);
        return JObject.Parse(text);
    }

    /// <summary>The bytes of the home server's reply to a relay command.</summary>
    public async Task<byte[]> RelayData(string command, string query)
    {
        var reply = await Http.GetAsync($"relay/{command}?raw=1&{query}");
        Assert.True(reply.IsSuccessStatusCode, await reply.Content.ReadAsStringAsync());
        return await reply.Content.ReadAsByteArrayAsync();
    }

    public JObject[] Log(string name)
    {
        string file = Path.Combine(Central, "log", name + ".jsonl");
        // A log that has not been written yet reads as empty.
        return File.Exists(file) ? File.ReadAllLines(file).Select(JObject.Parse).ToArray() : [];
    }

    public static void Until(Func<bool> done, int seconds)
    {
        var until = DateTime.UtcNow.AddSeconds(seconds);
        while (!done())
        {
            Assert.True(DateTime.UtcNow < until, "Timed out");
            Thread.Sleep(200);
        }
    }

    /// <summary>A tagged tone made with ffmpeg.</summary>
    public string Tone(string folder, string name, string artist, string album, int seconds, int hz = 440)
        => Tones.Make(Directory.CreateDirectory(Path.Combine(Root, "music", folder)).FullName, name + ".mp3", name, artist, album, null, seconds, hz);

    /// <summary>The length of an audio file in seconds, as ffprobe reads it.</summary>
    public static double Seconds(string path)
    {
        var start = new ProcessStartInfo("ffprobe") { RedirectStandardOutput = true };
        foreach (var a in new[] { "-v", "error", "-show_entries", "format=duration", "-of", "csv=p=0", path })
            start.ArgumentList.Add(a);
        using var p = Process.Start(start)!;
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        // Invariant culture, so a duration such as "25.03" parses whatever the machine's locale
        // is.
        return double.Parse(output, System.Globalization.CultureInfo.InvariantCulture);
    }


    public void Dispose()
    {
        foreach (var process in processes)
        {
            // Kill(true) ends the whole process tree, including children such as converters or
            // libscan.
            try { if (!process.HasExited) process.Kill(true); process.WaitForExit(); } catch (InvalidOperationException) { }
            process.Dispose();
        }
        Http.Dispose();
        // Pooled SQLite connections are closed so the database files can be deleted.
        SqliteConnection.ClearAllPools();
        AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", baseDirectory);
        Directory.Delete(Root, true);
    }
}
