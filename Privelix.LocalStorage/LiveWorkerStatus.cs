namespace Privelix.LocalStorage;

using System.Diagnostics;
using System.IO.Pipes;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

// One snapshot, complete from the first byte (the reader refuses a torn reply). New fields are nullable so an older
// snapshot still parses.
public sealed record LiveWorkerSnapshot(
    string Instance,
    long Revision,
    bool Running,
    LiveProgress? Progress,
    LiveCounters? Library,
    LiveCounters? Analyzer);

// The worker side: publish your own state, and LocalDatabase commits refresh the library counts for free. This is
// the whole instrumentation — callers emit what they know (Updated/Total) and never think about marks, throttling,
// the library, or the analyzer again. Singleton per process, like DatabaseConfiguration.
public sealed class LiveWorkerStatus : IDisposable
{
    // Keyed by the installation root, not Program Files: the read client (PrivelixUI) receives its location from the
    // profile engine's argv, and a hand-built profile without the env item must still compute the same name.
    internal static string PipeName(string channel)
    {
        var root = Path.GetFullPath(LocalDatabase.InstallationRoot)
            .TrimEnd(Path.DirectorySeparatorChar).ToUpperInvariant();
        var digest = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(root))).Substring(0, 24);
        return "Privelix.Status." + digest + "." + channel;
    }

    private static LiveWorkerStatus? current;

    private readonly object gate = new();
    private readonly string channel;
    private readonly Func<LiveCounters>? readLibrary;
    private readonly CancellationTokenSource stopped = new();
    private int libraryDirty = 1;
    private bool disposed;

    private LiveWorkerSnapshot snapshot = new(Guid.NewGuid().ToString("N"), 0, true, null, null, null);

    private LiveWorkerStatus(string channel, Func<LiveCounters>? readLibrary)
    {
        this.channel = channel;
        this.readLibrary = readLibrary;
        LocalDatabase.WriteCommitted += OnCommit;
        _ = Task.Run(Accept);
        if (readLibrary is not null) _ = Task.Run(RefreshLibrary);
    }

    public static LiveWorkerStatus Start(string channel, Func<LiveCounters>? readLibrary = null)
    {
        var status = new LiveWorkerStatus(channel, readLibrary);
        Interlocked.Exchange(ref current, status)?.Dispose();
        return status;
    }

    // Instance-routed: the phase's own channel wins over a stage's shared parent.
    public static void Progress(LiveProgress? progress, string? channel = null)
    {
        var status = Volatile.Read(ref current);
        if (status is not null && (channel is null || status.channel == channel))
            status.Update(s => s with { Progress = progress });
    }
    public static void Analyzer(LiveCounters counters) => Volatile.Read(ref current)?.Update(s => s with { Analyzer = counters });
    public static void Finished() => Volatile.Read(ref current)?.Update(s => s with { Running = false });

    private void Update(Func<LiveWorkerSnapshot, LiveWorkerSnapshot> update)
    {
        lock (gate) snapshot = update(snapshot) with { Revision = snapshot.Revision + 1 };
    }

    private async Task RefreshLibrary()
    {
        using var timer = new PeriodicTimer(TimeSpan.FromMilliseconds(150));
        try
        {
            while (await timer.WaitForNextTickAsync(stopped.Token))
            {
                if (Interlocked.Exchange(ref libraryDirty, 0) == 0) continue;
                try
                {
                    var counts = readLibrary!();
                    Update(s => s with { Library = counts });
                }
                catch (Exception error)
                {
                    Trace.TraceWarning("Live library status: " + error.Message);
                    Interlocked.Exchange(ref libraryDirty, 1);
                }
            }
        }
        catch (OperationCanceledException) { }
    }

    private void OnCommit(string path)
    {
        if (string.Equals(path, Path.GetFullPath(LocalDatabase.LibraryPath), StringComparison.OrdinalIgnoreCase))
            Interlocked.Exchange(ref libraryDirty, 1);
    }

    private async Task Accept()
    {
        var token = stopped.Token;
        while (!token.IsCancellationRequested)
        {
            NamedPipeServerStream? pipe = null;
            try
            {
                // Protected boundary: a worker/broker runs under one specific profile, so the pipe grants
                // that profile only — exactly where it ran as local-account-plus-LocalSystem before. Unix keeps
                // the plain constructor: the mode applies at creation, so no window exists there.
                pipe = OperatingSystem.IsWindows()
#if NET
                    ? NamedPipeServerStreamAcl.Create(PipeName(channel), PipeDirection.Out, -1,
#else
                    ? new NamedPipeServerStream(PipeName(channel), PipeDirection.Out, -1,
#endif
                        PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 0, 4096,
                        ConfigurationAccess.StatusPipeSecurity())
                    : new NamedPipeServerStream(PipeName(channel), PipeDirection.Out, -1,
                        PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                await pipe.WaitForConnectionAsync(token);
                // Fire and forget per client: a viewer that stops reading blocks for as long as it stops reading,
                // and that must not stall the acceptor or any other viewer.
                _ = Send(pipe, token);
                pipe = null;
            }
            catch (Exception error) when (error is IOException or UnauthorizedAccessException or OperationCanceledException)
            {
                if (token.IsCancellationRequested) return;
                try { await Task.Delay(1000, token); }
                catch (OperationCanceledException) { return; }
            }
            finally { pipe?.Dispose(); }
        }
    }

    // Every distinct snapshot (a client connecting late must see a finished snapshot), then a heartbeat so the reader
    // can tell a worker that crashed from one that has nothing to say. Heartbeat instead of a separate flag:
    // the existing Running field stays the truth and a reader learns of silence in finite time.
    private async Task Send(NamedPipeServerStream pipe, CancellationToken token)
    {
        using var _ = pipe;
        var writer = new StreamWriter(pipe, new UTF8Encoding(false)) { AutoFlush = true };
        long lastRevision = -1, lastSent = 0;
        using var heartbeat = new PeriodicTimer(TimeSpan.FromMilliseconds(150));
        try
        {
            while (await heartbeat.WaitForNextTickAsync(token))
            {
                LiveWorkerSnapshot current;
                lock (gate) current = snapshot;
                bool terminal = !current.Running;
                if (current.Revision == lastRevision && (token.IsCancellationRequested || Stopwatch.GetElapsedTime(lastSent).TotalMilliseconds < 500))
                    continue;
                using (var deadline = CancellationTokenSource.CreateLinkedTokenSource(token))
                {
                    deadline.CancelAfter(TimeSpan.FromSeconds(5));
                    await writer.WriteLineAsync(JsonSerializer.Serialize(current)).WaitAsync(deadline.Token);
                    await writer.FlushAsync().WaitAsync(deadline.Token);
                }
                lastRevision = current.Revision;
                lastSent = Stopwatch.GetTimestamp();
                if (terminal) break;
            }
        }
        catch (Exception error) when (error is IOException or TimeoutException or OperationCanceledException) { }
    }

    public void Dispose()
    {
        lock (gate)
        {
            if (disposed) return;
            disposed = true;
        }
        LocalDatabase.WriteCommitted -= OnCommit;
        Interlocked.CompareExchange(ref current, null, this);
        stopped.Cancel();
    }
}

// The GUI side. Drives the transition benchmarks so they measure the product rather than a copy of it.
public sealed class LiveWorkerSubscription : IDisposable
{
    private readonly CancellationTokenSource stopped = new();
    private LiveWorkerSnapshot? latest;
    private int connected;

    public bool IsConnected => Volatile.Read(ref connected) != 0;
    public LiveWorkerSnapshot? Latest => Volatile.Read(ref latest);

    public LiveWorkerSubscription(string channel)
    {
        _ = Task.Run(() => Read(channel));
    }

    private async Task Read(string channel)
    {
        var token = stopped.Token;
        while (!token.IsCancellationRequested)
        {
            try
            {
                using var pipe = new NamedPipeClientStream(".", LiveWorkerStatus.PipeName(channel),
                    PipeDirection.In, PipeOptions.Asynchronous);
                await pipe.ConnectAsync(1000, token);
                using var reader = new StreamReader(pipe, Encoding.UTF8);
                while (!token.IsCancellationRequested)
                {
                    // Liveness by heartbeat: the publisher writes at least every 500 ms for as long as it
                    // runs, so silence for several intervals means the publisher is dead, not merely quiet — the CLI
                    // stage publisher dies with its process and must not strand a GUI that last saw Running.
                    using var deadline = CancellationTokenSource.CreateLinkedTokenSource(token);
                    deadline.CancelAfter(TimeSpan.FromSeconds(5));
                    var line = await reader.ReadLineAsync(deadline.Token);
                    if (line is null) break;
                    var parsed = JsonSerializer.Deserialize<LiveWorkerSnapshot>(line);
                    if (parsed is null) continue;
                    Volatile.Write(ref latest, parsed);
                    Volatile.Write(ref connected, 1);
                }
            }
            catch (Exception error) when (error is IOException or TimeoutException
                or UnauthorizedAccessException or OperationCanceledException or System.Text.Json.JsonException) { }
            finally { Volatile.Write(ref connected, 0); }
            try { await Task.Delay(500, token); }
            catch (OperationCanceledException) { break; }
        }
    }

    public void Dispose() => stopped.Cancel();
}
