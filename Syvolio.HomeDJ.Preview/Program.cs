/*
 * Runs a background worker that generates track previews one lease at a time. Main prepares the
 * working directory and logging, exits early while a library scan runs, lowers process priority
 * and hands control to the worker. The worker holds a machine-wide mutex per install folder,
 * reconciles missing files, then loops: it claims a lease, renews it every minute while Process
 * reuses or builds the preview, and finishes it as ready, pending or failed. Access to the source
 * file and its root folder is kept between leases and dropped by ReleaseSource when idle, deferred
 * or stopping. State and progress strings are written to scanner settings only when they change.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Enterprise.Diagnostics;
using Privelix.LocalStorage;
using Newtonsoft.Json;
using Syvolio.HomeDJ.Client.Shared;
using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.HomeDJ.ServiceModel.Scan;
using Syvolio.Privelix.ServiceLib;

namespace Syvolio.HomeDJ.Preview;

internal static class Program
{
    private static int Main()
    {
        // Relative paths used later resolve against the install folder rather than the folder the
        // process was launched from.
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        LogInit.Init(Assembly.GetExecutingAssembly());
        // Subscribed before the try block so database diagnostics are logged for the whole run.
        LocalDatabase.WriteDiagnostic += message => Logging.LogWarn(message);
        try
        {
            // Returns success without work while a library scan runs; the worker checks this again
            // at each step.
            if (ScanFile.IsRunning)
                return 0;
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.BelowNormal;
            Syvolio.Privelix.RestClients.UnityConfig.Register();
            ProxyUtility.Init();
            PreviewGenerationWorker.RunWorker();
            return 0;
        }
        catch (Exception exception)
        {
            // Any exception escaping the worker ends the process with exit code 1.
            Logging.LogError("Preview worker stopped.", exception);
            return 1;
        }
    }
}

internal sealed class PreviewGenerationWorker
{
    /// <summary>
    /// Serializes the compare-and-write of lastProgress; lastState and lastProgress hold the last
    /// written values so unchanged values are not written again.
    /// </summary>
    private static readonly object progressGate = new();
    private static string lastState;
    private static string lastProgress;
    private readonly IPreviewWorkRepository repository;
    /// <summary>
    /// The copy is tied to activeSource (one file), while the binding and session are tied to
    /// activeRoot (one library folder), so consecutive tracks from the same file or folder reuse
    /// them.
    /// </summary>
    private IDisposable sourceCopy, sourceBinding;
    private Enterprise.SourceReadSession sourceSession;
    private string activeSource, activeRoot;

    internal static void UpdateProgress()
    {
        var counts = new PreviewRepository(null).Progress();
        // For 120 tracks with 45 ready the setting becomes "120 45"; it is empty when previews are
        // off or nothing is queued.
        var progress = StreamerSettings.GeneratePreviews && counts.Total > 0
            ? Math.Min(int.MaxValue, counts.Total) + " " + Math.Min(int.MaxValue, counts.Ready) : "";
        lock (progressGate)
        {
            if (progress == lastProgress)
                return;
            ScannerStore.SetSetting("preview_progress", progress);
            lastProgress = progress;
        }
    }

    private PreviewGenerationWorker(IPreviewWorkRepository repository)
    {
        this.repository = repository;
    }

    public static void RunWorker() => new PreviewGenerationWorker(new PreviewRepository(null)).Run();

    private static void State(string state)
    {
        // lastState is updated only after a successful write, so a failed write is retried on the
        // next call; failures are logged rather than thrown.
        if (state == lastState)
            return;
        try
        {
            ScannerStore.SetSetting("preview_worker_state", state);
            lastState = state;
        }
        catch (Exception exception)
        {
            Logging.LogError("Unable to record preview worker state.", exception);
        }
    }

    private void Run()
    {
        // Hashing the upper-cased install path gives each install folder its own mutex name
        // regardless of path case; a zero timeout means a second instance returns at once instead
        // of waiting.
        var scope = Convert.ToHexString(SHA256.HashData(
            Encoding.UTF8.GetBytes(AppContext.BaseDirectory.ToUpperInvariant())));
        using var mutex = new Mutex(false, "Global\\PrivelixPreviewWorker-" + scope);
        bool owned;
        try { owned = mutex.WaitOne(0); }
        catch (AbandonedMutexException) { owned = true; }
        if (!owned)
            return;
        using var status = LiveWorkerStatus.Start("preview", null);
        try
        {
            if (ScanFile.IsRunning)
                return;
            // Both reconcile passes receive a callback that reports a running scan, and a false
            // result ends the run.
            repository.Recover();
            State("Checking local previews");
            if (!PreviewCatalog.Current.ReconcileMissingFiles(() => ScanFile.IsRunning)) return;
            if (!repository.ReconcileMissing(() => ScanFile.IsRunning)) return;
            // Measured from the first empty claim in this run: while work is pending but
            // unclaimable, the loop polls every second for two minutes, then leaves the work for a
            // later run.
            DateTime? nextRetry = null;
            while (true)
            {
                try
                {
                    if (ScanFile.IsRunning)
                        return;
                    if (!StreamerSettings.GeneratePreviews)
                    {
                        State("Paused");
                        return;
                    }
                    UpdateProgress();
                    if (StreamerSettings.Token == Guid.Empty
                        || string.IsNullOrWhiteSpace(StreamerSettings.UserName))
                    {
                        State("Waiting for HomeServer login");
                        return;
                    }
                    if (ScanFile.IsRunning)
                        return;
                    var lease = repository.Claim();
                    if (lease is null)
                    {
                        // Nothing is being processed, so cached source access is dropped before
                        // waiting or stopping.
                        ReleaseSource();
                        if (repository.Status().Pending > 0)
                        {
                            nextRetry ??= DateTime.UtcNow.AddMinutes(2);
                            if (DateTime.UtcNow < nextRetry)
                            {
                                State("Waiting to retry");
                                Thread.Sleep(1000);
                                continue;
                            }
                            State("Pending work retained for the next run");
                        }
                        else
                        {
                            State("Idle");
                        }
                        return;
                    }
                    // The first renewal fires one minute in and repeats each minute until the
                    // timer is disposed at the end of this iteration; renewal errors are only
                    // logged.
                    using var renew = new Timer(_ =>
                    {
                        try { repository.Renew(lease); }
                        catch (Exception exception) { Logging.LogError("Preview lease renewal failed.", exception); }
                    }, null, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));
                    // A failing track is marked failed with the exception message and the loop
                    // moves on; errors from Claim, Status or Finish reach the outer catch and end
                    // the run.
                    try { Process(lease); }
                    catch (Exception exception)
                    {
                        repository.Finish(lease, "failed", exception.Message, 0);
                        Logging.LogError("Preview generation failed for local track " + lease.TrackId, exception);
                    }
                }
                catch (Exception exception)
                {
                    Logging.LogError("Preview queue is temporarily unavailable.", exception);
                    State("Waiting to retry");
                    return;
                }
            }
        }
        finally
        {
            // Runs on every exit path, so source handles are disposed and the mutex released
            // before it is disposed.
            ReleaseSource();
            mutex.ReleaseMutex();
        }
    }

    private void Process(PreviewLease lease)
    {
        if (DeferForScan(lease))
            return;
        var row = repository.WorkTrack(lease.TrackId);
        // A missing work row leaves nothing to generate, so the lease is closed as ready.
        if (row is null)
        {
            repository.Finish(lease, "ready", null, 0);
            return;
        }
        Track track = JsonConvert.DeserializeObject<ScanTrack>(row.Metadata);
        // Tracks without a server ID are put back as pending with 60, compared with 10 for scan
        // deferral.
        if (row.ServerId is null)
        {
            State("Waiting for track IDs");
            repository.Finish(lease, "pending", null, 60);
            return;
        }
        var item = new TrackInMemDbItem
        {
            TrackId = row.ServerId.Value,
            SourceFilePath = track.SourceFilePath,
            StartTime = track.StartTime,
            Duration = track.Duration,
            Seconds = track.Seconds,
            Bitrate = track.Bitrate,
            Name = track.Name,
            ArtistName = track.Artist,
            AlbumName = track.Album,
            AlbumHash = track.AlbumID
        };
        PreviewCatalog.Current.Observe(new[] { item }, null);
        // Case-insensitive, so the same path in different case keeps the retained copy.
        if (!string.Equals(activeSource, item.SourceFilePath, StringComparison.OrdinalIgnoreCase))
        {
            sourceCopy?.Dispose();
            sourceCopy = null;
            activeSource = item.SourceFilePath;
        }
        // For track 42 this checks Previews\42.preview, then Previews\42.preview.mp3 if the first
        // is absent or empty; a non-empty file is registered without converting.
        var existing = Path.Combine(AppContext.BaseDirectory, "Previews",
            item.TrackId + ".preview");
        if (!File.Exists(existing) || new FileInfo(existing).Length == 0)
            existing += ".mp3";
        if (File.Exists(existing) && new FileInfo(existing).Length > 0)
        {
            PreviewCatalog.Current.Ready(item.TrackId, existing);
            repository.Finish(lease, "ready", null, 0);
            return;
        }

        if (sourceCopy is null)
        {
            // Picks the longest configured folder containing the file: with D:\Music and
            // D:\Music\Live, D:\Music\Live\a.flac gets D:\Music\Live. The appended separator keeps
            // D:\Music from matching D:\Music2; with no match the file's own folder is used.
            var root = FolderSettings.Folders
                .Where(f => activeSource.StartsWith(f.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(f => f.Length).FirstOrDefault()
                ?? Path.GetDirectoryName(activeSource);
            // The session and binding are rebuilt only when the root changes, disposing the old
            // binding before its session.
            if (!string.Equals(activeRoot, root, StringComparison.OrdinalIgnoreCase))
            {
                sourceBinding?.Dispose();
                sourceSession?.Dispose();
                activeRoot = root;
                sourceSession = new Enterprise.SourceReadSession(
                    root, StreamerSettings.GetCredential(Enterprise.Utilities.GetUNCShare(activeSource)));
                sourceBinding = sourceSession.Bind();
            }
            sourceCopy = LocalSource.Retain(activeSource);
        }
        // Checked again after source setup so a scan started meanwhile still defers the track
        // before conversion.
        if (DeferForScan(lease))
            return;
        State("Generating previews");
        Converter.GetPreview(item.TrackId, item, out var path);
        // Throwing here lets Run mark the lease failed instead of ready.
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
            throw new IOException("Preview was not created for: " + item.SourceFilePath);
        repository.Finish(lease, "ready", null, 0);
    }

    private bool DeferForScan(PreviewLease lease)
    {
        // Returns false at once when no scan runs; otherwise source access is released and the
        // track requeued as pending.
        if (!ScanFile.IsRunning)
            return false;
        ReleaseSource();
        State("Paused while library scan is running");
        repository.Finish(lease, "pending", null, 10);
        return true;
    }

    private void ReleaseSource()
    {
        // Clearing activeSource and activeRoot as well forces the next Process call to rebuild the
        // copy, session and binding.
        sourceCopy?.Dispose();
        sourceCopy = null;
        activeSource = null;
        sourceBinding?.Dispose();
        sourceBinding = null;
        sourceSession?.Dispose();
        sourceSession = null;
        activeRoot = null;
    }
}
