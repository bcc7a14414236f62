/*
 * Keeps one relay connection open for the life of the process, and on a timer thread polls signal
 * files every two seconds. Each pass of the loop signs in again, opens a relay of the configured
 * type and waits for stop, restart or the relay failing. Only a failure waits the configured delay
 * before the next pass; a restart reconnects at once. The signal check starts the scanner, updater
 * and playlist importer as separate executables from the program folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

using Enterprise.Diagnostics;

using Syvolio.HomeDJ.Client.Shared;
using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.Extensions.Security;
using Syvolio.HomeDJ.Model.Security;
using Syvolio.Privelix.Client.Interfaces;
using Syvolio.Privelix.ServiceLib.Relay;

namespace Syvolio.HomeDJ.Server;

/// <summary>
/// The home server: signs in with the stored user, keeps the relay to the central server open and answers its
/// commands through MainService until stopped, and acts on the signal files the other programs write.
/// </summary>
internal static class Program
{
    private static readonly string ClassName = "Program";
    /// <summary>
    /// Manual reset: once Ctrl+C or process exit sets it, it stays set, which ends the loop and
    /// cuts the retry delay short.
    /// </summary>
    private static readonly ManualResetEvent _stopping = new ManualResetEvent(false);
    /// <summary>
    /// Auto reset: one WaitAny consumes it, so each stop.txt causes exactly one reconnect.
    /// </summary>
    private static readonly AutoResetEvent _restart = new AutoResetEvent(false);
    /// <summary>
    /// The client IP from the latest sign-in, passed to the updater as its first argument.
    /// </summary>
    private static string _ip = string.Empty;
    /// <summary>
    /// The write time of the startupdate.txt that was last acted on.
    /// </summary>
    private static DateTime _updateRequested;

    static void Main()
    {
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        LogInit.Init(Assembly.GetExecutingAssembly());
        global::Syvolio.Privelix.RestClients.UnityConfig.Register();
        // Cancelling the event keeps Ctrl+C from ending the process at once, so the loop can
        // finish and dispose the relay.
        Console.CancelKeyPress += (sender, e) => { e.Cancel = true; _stopping.Set(); };
        AppDomain.CurrentDomain.ProcessExit += (sender, e) => _stopping.Set();
        // working folders of the conversions (both spellings are used)
        Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "Temp"));
        Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "TEMP"));

        using var signals = new Timer(_ => CheckSignals(), null, 0, 2000);
        while (!_stopping.WaitOne(0))
        {
            bool failed = true;
            RelayClient relay = null;
            try
            {
                SignIn();
                var closed = new ManualResetEvent(false);
                relay = CreateRelay();
                relay.Failed += (sender, e) =>
                {
                    Logging.LogWarn($"Relay closed at {e.Step}: {e.Exception?.Message}");
                    closed.Set();
                };
                relay.Open();
                relay.Dispatch();
                Logging.LogInfo(ClassName, "Main", $"Relay open (port {relay.Port})");
                // WaitAny returns the lowest signalled index, so a stop wins over a failure at the
                // same moment. Only index 2, the relay closing, counts as failed; an exception
                // above also leaves failed true.
                failed = WaitHandle.WaitAny(new WaitHandle[] { _stopping, _restart, closed }) == 2;
            }
            catch (Exception ex)
            {
                Logging.LogError("Relay failed: " + ex.Message, ex);
            }
            finally
            {
                try { relay?.Dispose(); }
                catch (Exception ex) { Logging.LogWarn("Relay did not close: " + ex.Message); }
            }
            if (failed)
                _stopping.WaitOne(ClientSettings.Current.DelayBeforeRestaringRelay);
        }
        Logging.LogInfo(ClassName, "Main", "Server stopped");
    }

    /// <summary>Starts a session for the stored user; its token is what the commands and the workers check.</summary>
    private static void SignIn()
    {
        using (var api = new WebApiClient<IUtilsController>())
        {
            _ip = api.Api.GetClientIP();
        }
        // Runs on every pass of the loop, so each reconnect gets a new session token.
        StreamerSettings.Token = new ServerLoginInfo().StartSession(_ip, null);
        Logging.LogInfo(ClassName, "SignIn", $"Signed in as {StreamerSettings.UserName}");
    }

    private static RelayClient CreateRelay()
    {
        switch (StreamerSettings.RelayType)
        {
            case RelayTypes.Tcp:
                return new RelayProcessor(StreamerSettings.UserName, StreamerSettings.Password);
            case RelayTypes.WebSocket:
                return new WebSocketRelayProcessor(false);
            default:
                // Any relay type other than Tcp and WebSocket uses the WebSocket processor with
                // true.
                return new WebSocketRelayProcessor(true);
        }
    }

    /// <summary>The requests other programs leave: a scan request in scanner.db, stop.txt, startupdate.txt, plchanged.txt.</summary>
    private static void CheckSignals()
    {
        // Runs on the timer thread. An exception is logged here, so it does not escape the
        // callback, but the remaining checks of that tick are skipped.
        try
        {
            if (ScanFile.IsExists && !ScanFile.IsRunning)
                Start("libscan", string.Empty);

            string stopFile = Path.Combine(AppContext.BaseDirectory, "stop.txt");
            if (File.Exists(stopFile))
            {
                File.Delete(stopFile);
                Logging.LogInfo(ClassName, "CheckSignals", "Restarting the relay with the new settings");
                _restart.Set();
            }

            string updateFile = Path.Combine(AppContext.BaseDirectory, "startupdate.txt");
            // The file is never deleted, so its write time is remembered instead. The updater
            // starts once per new write of the file, and not while an updater is running.
            if (File.Exists(updateFile) && File.GetLastWriteTimeUtc(updateFile) != _updateRequested && !IsRunning("hdjupdater"))
            {
                _updateRequested = File.GetLastWriteTimeUtc(updateFile);
                Start("hdjupdater", $"{_ip} {File.ReadAllText(updateFile).Trim()}");
            }

            string playlistFile = Path.Combine(AppContext.BaseDirectory, "plchanged.txt");
            // While plimport runs, the file stays in place and is picked up on a later tick.
            if (File.Exists(playlistFile) && !IsRunning("plimport"))
            {
                File.Delete(playlistFile);
                Start("plimport", string.Empty);
            }
        }
        catch (Exception ex)
        {
            Logging.LogError("Failed to check the signal files: " + ex.Message, ex);
        }
    }

    private static bool IsRunning(string name)
    {
        // Only the count is needed, so each Process handle is disposed at once.
        Process[] processes = Process.GetProcessesByName(name);
        foreach (Process process in processes)
            process.Dispose();
        return processes.Length > 0;
    }

    private static void Start(string name, string arguments)
    {
        Logging.LogInfo(ClassName, "Start", $"Starting {name} {arguments}");
        // The handle is disposed right away; the child keeps running and is not waited for.
        using var process = Process.Start(new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, name), arguments)
        {
            WorkingDirectory = AppContext.BaseDirectory,
            UseShellExecute = false,
            CreateNoWindow = true
        });
    }
}
