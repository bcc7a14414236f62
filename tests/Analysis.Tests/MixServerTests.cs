/*
 * Tests the mix server end to end. It indexes four tracks into the shared library database, holds
 * the initial port so the server has to move to another, and runs a process named libscan so the
 * server reports itself not ready. It then checks token rejection, status, refusal while libscan
 * runs, readiness after libscan ends and a refresh, request limits, mix results, key lookup,
 * MixServices, and shutdown on SIGTERM. The Databases and Logs folders are removed before and
 * after, so no state carries over between runs.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using Privelix.AudioAnalysis;
using Privelix.LocalStorage;
using Privelix.Mixing;

namespace Analysis.Tests;

// The MixServer runs from this test's own folder, so both read the same Databases/settings.db and media-index.db.
public class MixServerTests
{
    /// <summary>
    /// Both folders are deleted at the start and in the finally block.
    /// </summary>
    static readonly string[] Folders = [LocalDatabase.DirectoryPath, Path.Combine(AppContext.BaseDirectory, "Logs")];

    [Fact]
    public async Task ServesIndexedTracksOnceLibscanIsDone()
    {
        foreach (var folder in Folders) if (Directory.Exists(folder)) Directory.Delete(folder, true);
        using var temp = new TempFolder();
        Process? server = null, libscan = null;
        TcpListener? taken = null;
        try
        {
            string[] library = new[] { Audio.Pink, Audio.Brown, Audio.White, Audio.Tones }.Select((source, i) =>
            {
                string audio = Audio.Make(temp.Path, "song" + i, source, "Artist" + i, "Rock");
                string path = Path.Combine(temp.Path, "library", "Artist" + i, "song" + i + ".mp3");
                Assert.Equal(0, Audio.Program("Syvolio.HomeDJ.Fingerprint", "--index", LocalDatabase.LibraryPath, audio, path).Code);
                return path;
            }).ToArray();
            string[] keys = library.Select(AnalysisFormat.LibraryKey).ToArray();

            var settings = new MixServiceSettings();
            // If the initial port is already in use elsewhere, taken stays null and the later port
            // assertion is relaxed.
            try { taken = new TcpListener(IPAddress.Loopback, settings.InitialPort); taken.Start(); } catch (SocketException) { taken = null; }
            var sleep = new ProcessStartInfo(Path.Combine(temp.Path, "libscan"), "300");
            // Copies sleep from the first PATH directory that has it (split on ':', as on Unix)
            // under the name libscan, so a running process of that name exists for 300 seconds.
            File.Copy(Environment.GetEnvironmentVariable("PATH")!.Split(':').Select(d => Path.Combine(d, "sleep")).First(File.Exists), sleep.FileName);
            libscan = Process.Start(sleep)!;
            server = Audio.Start("Syvolio.Privelix.MixServer");
            var started = Stopwatch.StartNew();
            while (settings.ActivePort == 0 && started.Elapsed < TimeSpan.FromSeconds(60)) await Task.Delay(200);
            int port = settings.ActivePort;
            Assert.NotEqual(0, port);
            Assert.True(port > settings.InitialPort || taken is null);

            using var http = new HttpClient(new SocketsHttpHandler { UseProxy = false }) { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
            HttpRequestMessage Request(HttpMethod method, string route, object? body = null, string? token = null) =>
                new(method, route) { Headers = { { "X-Privelix-Mix-Token", token ?? settings.AccessToken } }, Content = body is null ? null : JsonContent.Create(body) };
            var options = new MixOptions(3);

            // A request without the token header and one with a wrong 64-character token are both
            // refused with 401.
            Assert.Equal(HttpStatusCode.Unauthorized, (await http.GetAsync("status")).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await http.SendAsync(Request(HttpMethod.Get, "status", token: new string('0', 64)))).StatusCode);
            var status = await (await http.SendAsync(Request(HttpMethod.Get, "status"))).Content.ReadFromJsonAsync<MixServerStatus>();
            // Four tracks are indexed, and the server is not ready while libscan runs.
            Assert.Equal(new MixServerStatus(4, false), status);
            // A mix request while the server is not ready gets 503.
            Assert.Equal(HttpStatusCode.ServiceUnavailable, (await http.SendAsync(Request(HttpMethod.Post, "mix", new MixRequest([library[0]], options)))).StatusCode);

            libscan.Kill();
            // Polls refresh?complete=true until the server is ready, or until 90 seconds have
            // passed since the stopwatch started.
            while (!status!.Ready && started.Elapsed < TimeSpan.FromSeconds(90))
            {
                await Task.Delay(200);
                status = await (await http.SendAsync(Request(HttpMethod.Post, "refresh?complete=true"))).Content.ReadFromJsonAsync<MixServerStatus>();
            }
            Assert.True(status.Ready);

            // An empty seed list and a list of 101 seeds are both rejected with 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await http.SendAsync(Request(HttpMethod.Post, "mix", new MixRequest([], options)))).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await http.SendAsync(Request(HttpMethod.Post, "mix",
                new MixRequest(Enumerable.Repeat(library[0], 101).ToArray(), options)))).StatusCode);
            var mix = await (await http.SendAsync(Request(HttpMethod.Post, "mix", new MixRequest([library[0]], options)))).Content.ReadFromJsonAsync<string[]>();
            Assert.Equal(3, mix!.Length);
            Assert.Equal(keys[0], mix[0]);
            Assert.Subset(keys.ToHashSet(), mix.ToHashSet());
            // contains is queried with the library path itself, escaped, not with its key.
            Assert.True(await (await http.SendAsync(Request(HttpMethod.Get, "contains?key=" + Uri.EscapeDataString(library[1])))).Content.ReadFromJsonAsync<bool>());
            Assert.False(await (await http.SendAsync(Request(HttpMethod.Get, "contains?key=elsewhere%2Fnone.mp3"))).Content.ReadFromJsonAsync<bool>());

            // The home server's mix command goes through MixServices over the same settings.
            Assert.Equal(keys.Order(), new MixServices().Mix([keys[2]], 10, 20, 0, false, 0).Order());

            // A stop request ends the server cleanly and clears the port it announced.
            using (var stop = Process.Start("kill", ["-TERM", server.Id.ToString()])) stop.WaitForExit();
            // The server gets 30 seconds to end after SIGTERM, and afterwards its announced port
            // must read 0 again.
            Assert.True(server.WaitForExit(30_000));
            Assert.Equal(0, settings.ActivePort);
        }
        finally
        {
            taken?.Stop();
            foreach (var process in new[] { libscan, server })
                if (process is not null) { if (!process.HasExited) process.Kill(true); process.WaitForExit(); process.Dispose(); }
            foreach (var folder in Folders) if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }
    }
}
