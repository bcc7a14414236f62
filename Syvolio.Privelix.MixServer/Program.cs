/*
 * Runs a loopback HTTP mix server. `Main` allows one instance per install folder, then tries ports
 * upward from the configured start port until Kestrel binds. It stores the bound port as
 * "ActivePort" and resets it to "0" on exit. Every request must pass a token check before it
 * reaches the status, membership, refresh and mix endpoints, which all read the shared catalog
 * cache. `RefreshCoordinator` rebuilds that cache in the background, and its `Ready` flag holds
 * back mixing until the first refresh succeeds. `ApplicationLogProvider` sends host logging to the
 * application's `Logging` class.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Privelix.AudioAnalysis;
using Privelix.LocalStorage;
using Privelix.FrameworkCompatibility;
using Privelix.Mixing;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using CoreWCF;
using CoreWCF.Channels;
using CoreWCF.Configuration;
using CoreWCF.Description;
using Enterprise.Diagnostics;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;

namespace Syvolio.Privelix.MixServer;

/// <summary>
/// Creates one logger per category and holds no state, so `Dispose` has nothing to release.
/// </summary>
internal sealed class ApplicationLogProvider : ILoggerProvider
{
    public ILogger CreateLogger(string categoryName)
        => new ApplicationLogger(categoryName);

    public void Dispose()
    {
    }

    private sealed class ApplicationLogger : ILogger
    {
        private readonly string category;

        public ApplicationLogger(string category) => this.category = category;

        public IDisposable BeginScope<TState>(TState state)
            => null;

        /// <summary>
        /// Passes Information, Warning, Error and Critical; `None` is excluded by name because it
        /// ranks above Critical. Debug and Trace are dropped.
        /// </summary>
        public bool IsEnabled(LogLevel level)
            => level >= LogLevel.Information && level != LogLevel.None;

        public void Log<TState>(
            LogLevel level,
            EventId eventId,
            TState state,
            Exception exception,
            Func<TState, Exception, string> formatter)
        {
            if (!IsEnabled(level)) return;
            // Prefixes the category, so a message from "Microsoft.Hosting.Lifetime" reads
            // "Microsoft.Hosting.Lifetime: …".
            string message = category + ": " + formatter(state, exception);
            // Error and Critical pass the exception object to `LogError`; Warning and Information
            // instead append the exception's text to the message on a new line.
            if (level >= LogLevel.Error)
            {
                if (exception is null) Logging.LogError(message);
                else Logging.LogError(message, exception);
            }
            else if (level == LogLevel.Warning)
                Logging.LogWarn(exception is null ? message : message + Environment.NewLine + exception);
            else
                Logging.LogInfo(exception is null ? message : message + Environment.NewLine + exception);
        }
    }

}

public static class Program
{
    public static async Task Main(string[] args)
    {
        // Relative paths used afterwards resolve against the application folder rather than the
        // launcher's working directory.
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        LogInit.Init(typeof(Program).Assembly);
        // Local database diagnostics are surfaced as warnings in the same log.
        LocalDatabase.WriteDiagnostic += message => Logging.LogWarn(message);
        AppDomain.CurrentDomain.UnhandledException += (_, eventArgs) =>
        {
            if (eventArgs.ExceptionObject is Exception exception)
                Logging.LogError("MixServer stopped unexpectedly.", exception);
        };
        // The instance identity is the SHA-256 hex of the upper-cased full base path. Copies in
        // different folders get different mutex names, while paths differing only in case share
        // one name.
        string appIdentity = Convert.ToHexString(SHA256.HashData(Encoding.UTF8
            .GetBytes(Path.GetFullPath(AppContext.BaseDirectory).ToUpperInvariant())));
        using Mutex appMutex = new(true, @"Global\Privelix.MixServer." + appIdentity, out bool firstInstance);
        // A second instance in the same folder exits at once; the first keeps the mutex until
        // `Main` returns.
        if (!firstInstance) return;
        MixServiceSettings settings = new();
        settings.Initialize();
        // Clears any port left from an earlier run, so readers see "0" until a bind succeeds.
        settings.Write("ActivePort", "0");
        LibraryStore store = LibraryStore.Current;
        LibraryStatusRepository statistics = new(store);
        MixCatalogCache cache = new(new MixCatalogRepository(store));
        WebApplication app = null;
        // Each attempt builds a fresh app, because the listen port is fixed when the app is built.
        // If the start port 5000 is in use, the next attempt tries 5001, and so on up to 65535.
        for (int port = settings.InitialPort; port <= IPEndPoint.MaxPort; port++)
        {
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder(args);
            builder.WebHost.ConfigureKestrel(options =>
            {
                options.Listen(IPAddress.Loopback, port);
                // Request bodies larger than 64 KiB are rejected.
                options.Limits.MaxRequestBodySize = 65536;
            });
            // Removes the default providers so all host logging goes only through
            // `ApplicationLogProvider`.
            builder.Logging.ClearProviders();
            builder.Logging.AddProvider(new ApplicationLogProvider());
            app = builder.Build();
            app.Logger.LogInformation(
                "MixServer using analysis version {AnalysisVersion}, similarity version {SimilarityVersion}",
                AnalysisFormat.Version,
                SimilarityFormat.Version);
            // The token is read once into a local per attempt, and the middleware compares against
            // this copy.
            string token = settings.AccessToken;
            RefreshCoordinator coordinator = new(cache, settings, app.Logger);
            // A count of 1 lets only one mix computation run at a time; later requests wait
            // asynchronously.
            SemaphoreSlim mixing = new(1, 1);
            app.Use(async (context, next) =>
            {
                // Compares the UTF-8 bytes of the header with the token without stopping at the
                // first differing byte. A missing header becomes an empty string and fails the
                // check.
                if (!CryptographicOperations.FixedTimeEquals(
                    Encoding.UTF8.GetBytes(context.Request.Headers["X-Privelix-Mix-Token"].ToString()),
                    Encoding.UTF8.GetBytes(token)))
                {
                    // Requests that fail the check end here with a 401 and no body, and no
                    // endpoint runs.
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return;
                }
                await next(context);
            });
            // Status combines the stored library analysis readiness for the current format
            // versions with whether the cache has loaded.
            MixServerStatus StatusResponse() => new(
                statistics.Read(AnalysisFormat.Version, SimilarityFormat.Version).Ready,
                 coordinator.Ready);
            app.MapGet("/status", StatusResponse);
            // Normalizes the caller's key with `LibraryKey` before looking it up in the current
            // snapshot.
            app.MapGet("/contains", (string key) =>
                cache.Snapshot.ByKey.ContainsKey(AnalysisFormat.LibraryKey(key)));
            app.MapPost("/refresh", (bool? complete, bool? batch) =>
            {
                // A null flag counts as false. With both flags false nothing is queued, but the
                // current status is still returned.
                coordinator.Request(complete == true, batch == true);
                return Results.Ok(StatusResponse());
            });
            app.MapPost("/mix", async (MixRequest request, HttpContext context) =>
            {
                // Returns 503 until the coordinator has completed its first successful refresh.
                if (!coordinator.Ready) return Results.Problem("Mixer cache is not available yet.", statusCode: StatusCodes.Status503ServiceUnavailable);
                // Requires 1 to 100 seeds and non-null options; otherwise returns 400.
                if (request.Seeds is not { Length: >= 1 and <= 100 } || request.Options is null) return Results.BadRequest();
                // If the client aborts while waiting, this throws before the `try`, so no release
                // occurs for a slot never taken.
                await mixing.WaitAsync(context.RequestAborted);
                try
                {
                    var elapsed = System.Diagnostics.Stopwatch.StartNew();
                    // The snapshot is captured once, so logging and selection use the same catalog
                    // even if a refresh swaps it meanwhile.
                    var snapshot = cache.Snapshot;
                    string mixId = Guid.NewGuid().ToString("N");
                    // The normalized values are only logged. Style is clamped to 20..200 and
                    // scaled to 0..1, so 110 gives (110−20)/180 = 0.500. Variety is clamped to
                    // 0..9 and divided by 9, so 3 gives 0.333.
                    app.Logger.LogInformation(
                        "Mix {MixId} requested: count={Count}, style={Style}, variety={Variety}, matchGenre={MatchGenre}, rejectRecent={RejectRecent}, normalizedStyle={NormalizedStyle:F3}, normalizedVariety={NormalizedVariety:F3}",
                        mixId,
                        request.Options!.Count,
                        request.Options.Style,
                        request.Options.Variety,
                        request.Options.MatchGenre,
                        request.Options.RejectRecent,
                        (Math.Clamp(request.Options.Style, 20, 200) - 20) / 180d,
                        Math.Clamp(request.Options!.Variety, 0, 9) / 9d);
                    // A key found in the snapshot logs its metadata and style details as JSON. A
                    // missing key logs a warning with the raw key JSON-quoted.
                    void LogTrack(string role, int position, string key)
                    {
                        string cacheKey = AnalysisFormat.LibraryKey(key);
                        if (snapshot.ByKey.TryGetValue(cacheKey, out MixTrack track))
                            app.Logger.LogInformation(
                                "Mix {MixId} {Role} {Position}: {Track}",
                                mixId,
                                role,
                                position,
                                System.Text.Json.JsonSerializer.Serialize(new
                                {
                                    track.Title,
                                    track.Artist,
                                    track.Album,
                                    track.Genre,
                                    track.Key,
                                    Vocals = track.Style?.Vocals.Label,
                                    VocalsConfidence = track.Style?.Vocals.Confidence,
                                    LeadInstrument = track.Style?.LeadInstrument.Label,
                                    LeadInstrumentConfidence = track.Style?.LeadInstrument.Confidence,
                                    track.Style?.Progression.Length,
                                    track.Style?.ProgressionConfidence,
                                    track.Style?.AnalyzedSeconds,
                                    track.Style?.SemanticSeconds,
                                    EmbeddingValues = track.Style?.AudioEmbedding.Length,
                                    track.Style?.SemanticConsistency,
                                    track.Style?.Tempo,
                                    track.Style?.BeatConfidence,
                                    track.Style?.DynamicRangeDb
                                }));
                        else
                            app.Logger.LogWarning(
                                "Mix {MixId} {Role} {Position} absent from catalog: {Key}",
                                mixId,
                                role,
                                position,
                                System.Text.Json.JsonSerializer.Serialize(key));
                    }
                    for (int index = 0; index < request.Seeds.Length; index++)
                        LogTrack("seed", index + 1, request.Seeds[index]);
                    // Selection runs on the thread pool. The abort token only stops it from
                    // starting, not once it is running.
                    string[] mix = await Task.Run(
                        () => MixSelection.Select(snapshot, request.Seeds!, request.Options),
                        context.RequestAborted);
                    for (int index = 0; index < mix.Length; index++)
                        LogTrack("result", index + 1, mix[index]);
                    app.Logger.LogInformation(
                        "Created mix {MixId}: {Songs} songs from {Catalog} cached tracks in {Milliseconds} ms",
                        mixId,
                        mix.Length,
                        snapshot.Tracks.Length,
                        elapsed.ElapsedMilliseconds);
                    // The selected track keys are returned as a JSON array.
                    return Results.Ok(mix);
                }
                finally { mixing.Release(); }
            });
            try
            {
                // A port conflict surfaces here as an `IOException`, which the `catch` below
                // filters.
                await app.StartAsync();
                // The actual port is published only after the listener has started.
                settings.Write("ActivePort", port.ToString());
                // The refresh loop starts only once the server is listening and stops when the
                // host begins shutting down.
                Task refreshing = coordinator.Run(app.Lifetime.ApplicationStopping);
                // After shutdown the refresh loop is awaited, so it has finished before the app is
                // disposed.
                try { await app.WaitForShutdownAsync(); }
                finally { await refreshing; }
                break;
            }
            catch (IOException error) when (HasAddressConflict(error))
            {
                // The failed app is discarded and `app` nulled, so running out of ports is
                // detectable after the loop.
                await app.DisposeAsync();
                app = null;
            }
        }
        // Reached with null only when every port up to 65535 failed with an address conflict.
        if (app is null) throw new IOException("No TCP port is available for MixServer.");
        settings.Write("ActivePort", "0");
        await app.DisposeAsync();
    }

    /// <summary>
    /// Walks the `InnerException` chain, so a wrapped socket "address in use" error is still
    /// recognized.
    /// </summary>
    private static bool HasAddressConflict(Exception error)
        => error is SocketException { SocketErrorCode: SocketError.AddressAlreadyInUse }
            || error.InnerException is not null && HasAddressConflict(error.InnerException);
}

/// <summary>
/// Background loop that rebuilds the catalog cache, waits for a request or a timeout, and repeats
/// until stopped.
/// </summary>
public sealed class RefreshCoordinator
{
    /// <summary>
    /// One slot with `DropWrite` means that, while a wake-up is pending, further requests are
    /// discarded rather than queued.
    /// </summary>
    private readonly System.Threading.Channels.Channel<bool> wake = System.Threading.Channels.Channel.CreateBounded<bool>(
        new System.Threading.Channels.BoundedChannelOptions(1)
        {
            FullMode = System.Threading.Channels.BoundedChannelFullMode.DropWrite
        });
    private readonly MixCatalogCache cache;
    private readonly MixServiceSettings settings;
    private readonly ILogger logger;
    /// <summary>
    /// Written by the loop and read by request threads. Once set to true it is never cleared, even
    /// when later refreshes fail.
    /// </summary>
    private volatile bool ready;

    public RefreshCoordinator(MixCatalogCache cache, MixServiceSettings settings, ILogger logger)
    {
        this.cache = cache;
        this.settings = settings;
        this.logger = logger;
    }

    public bool Ready => ready;

    public void Request(bool complete, bool batch = false)
    {
        // Only a complete or batch request queues a wake-up; writes to a full slot are silently
        // dropped.
        if (complete || batch) wake.Writer.TryWrite(true);
    }

    public async Task Run(CancellationToken stop)
    {
        while (!stop.IsCancellationRequested)
        {
            // While a process named "libscan" runs and the scanner store's
            // "metadata_scan_complete" setting is not "1", the loop polls every second without
            // refreshing.
            System.Diagnostics.Process[] writers = System.Diagnostics.Process.GetProcessesByName("libscan");
            bool writerActive;
            try { writerActive = writers.Length > 0; }
            finally { foreach (System.Diagnostics.Process writer in writers) writer.Dispose(); }
            if (writerActive && ScannerStore.Setting("metadata_scan_complete") != "1")
            {
                try { await Task.Delay(1000, stop); }
                catch (OperationCanceledException) when (stop.IsCancellationRequested) { break; }
                continue;
            }

            // Set only after a successful refresh. That selects the configured `RefreshInterval`
            // as the next wait; after a failure the wait is 30 seconds.
            bool retryShortly = false;
            try
            {
                var timer = System.Diagnostics.Stopwatch.StartNew();
                // If the refresh throws, the error is logged, `ready` keeps its previous value,
                // and the loop goes on to wait.
                await Task.Run(cache.Refresh, stop);
                ready = true;
                retryShortly = true;
                logger.LogInformation(
                    "Mixer cache contains {Count} tracks; refresh took {Milliseconds} ms",
                    cache.Snapshot.Tracks.Length,
                    timer.ElapsedMilliseconds);
            }
            catch (OperationCanceledException) when (stop.IsCancellationRequested) { break; }
            catch (Exception error) { logger.LogError(error, "Mixer cache update failed; retaining the active snapshot"); }

            // Any number of signals is one waken reason. Clustered wakeups
            // coalesce into a single refresh.
            try
            {
                // The linked source adds a timeout to the stop token. A timeout is caught by the
                // first filter below and leads straight to another refresh.
                using var linked = CancellationTokenSource.CreateLinkedTokenSource(stop);
                linked.CancelAfter(retryShortly ? settings.RefreshInterval : TimeSpan.FromSeconds(30));
                await wake.Reader.ReadAsync(linked.Token);
                // The two-second pause lets requests arriving just after the wake-up land in the
                // channel before the drain removes them.
                await Task.Delay(TimeSpan.FromSeconds(2), stop);
                while (wake.Reader.TryRead(out _)) { }
            }
            catch (OperationCanceledException) when (!stop.IsCancellationRequested) { }
            catch (OperationCanceledException) { break; }
        }
    }
}
