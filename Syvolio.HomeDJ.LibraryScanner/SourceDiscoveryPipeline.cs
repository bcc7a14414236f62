/*
 * Walks a directory tree breadth-first and feeds the supported media files it finds to
 * caller-supplied consumers in batches, reporting unreadable directories and vanished files
 * through a callback. Run's calling thread is the only coordinator: it hands directory paths to
 * listing workers, takes back their completed listings, queues subdirectories, and pushes file
 * batches to file workers that each pass one shared blocking sequence to consume. Every handoff is
 * a bounded blocking collection, so slow consumers throttle the walk. A fault on any worker
 * cancels a shared token that unwinds the others, and Run returns counts and session timings only
 * after every worker has finished.
 */
using Privelix.FrameworkCompatibility;
using Enterprise;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.Enumeration;
using System.Net;
using System.Runtime.Versioning;
using Syvolio.HomeDJ.Client.Shared.iTunes;
namespace Syvolio.HomeDJ.LibraryScanner;
internal static class SourceDiscoveryPipeline
{
    /// <summary>
    /// Extensions must carry their leading dot, because matching compares against
    /// FileInfo.Extension or Path.GetExtension, which include it; the set ignores case. selectFiles
    /// runs after the existence check, so the returned file count still includes files it drops.
    /// </summary>
    public static DiscoveryStatistics Run(string root, NetworkCredential credential, string[] extensions, int workerCount, Action<IEnumerable<FileInfo[]>> consume, Action<string, Exception> unavailable, SourceReadSession configuredSession = null, Action<FileInfo[]> observeFiles = null, Func<FileInfo[], FileInfo[]> selectFiles = null)
    {
        // Directories without a cue sheet are split into batches of this size, so 450 files go out
        // as 200, 200 and 50.
        const int batchSize = 200;
        var stopwatch = Stopwatch.StartNew(); // Start before login and Bind complete measured discovery.
        using var ownedSession = configuredSession is null ? new SourceReadSession(root, credential) : null; // Bind source root plus account scope before control.
        var session = configuredSession ?? ownedSession; // Concrete caller owns login counters and session lifetime.
        using var readSession = session.Bind(); // Destruction releases credentials and accounting.
        var supported = new HashSet<string>(extensions, StringComparer.OrdinalIgnoreCase); // Media matching does not perform metadata I/O.
        // With two batches per worker queued, the coordinator blocks on Add once consumers fall
        // behind, which pauses listing too.
        var work = new BlockingCollection<FileInfo[]>(workerCount * 2); // Blocking bounds file batches.
        try
        {
            var directoryWork = new BlockingCollection<string>(workerCount); // Bounds path handoff.
            try
            {
                // Capacity matches the cap on inFlight below, so listing workers can always
                // publish every result without waiting for the coordinator, which is the only
                // taker.
                var listings = new BlockingCollection<DirectoryListing>(workerCount); // Readers publish completed directory buffers.
                try
                {
                    // Cancelled by whichever worker or the coordinator fails first; every blocking
                    // Add, Take and consuming enumeration observes it.
                    using var stopped = new CancellationTokenSource();
                    var fileReaders = Enumerable.Range(0, workerCount).Select(_ => Task.Factory.StartNew(() =>
                    { // One account scope per reader.
                        try
                        {
                            using var boundReader = session.Bind(); // Account identity only; enumeration start remains at a file request.
                            // All readers enumerate the same collection, so each batch is taken by
                            // exactly one reader; the call returns once work is completed and
                            // drained.
                            consume(work.GetConsumingEnumerable(stopped.Token));
                        }
                        catch
                        {
                            stopped.Cancel(); // A private counting or validation fault aborts discovery.
                            throw;
                        }
                    }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default)).ToArray();
                    var listingReaders = Enumerable.Range(0, workerCount).Select(_ => Task.Factory.StartNew(() =>
                    { // Listing workers emit immutable filesystem reads.
                        try
                        {
                            using var boundReader = session.Bind();
                            foreach (var directory in directoryWork.GetConsumingEnumerable(stopped.Token))
                            {
                                DirectoryListing listing;
                                try
                                {
                                    var entries = SourceFile.Read(directory, credential, () =>
                                    {
                                        if (File.Exists(directory)) // an iTunes library file: the files its tracks name
                                            return iTunesLibraryReader.Locations(directory).Select(path => new FileInfo(path.Replace('\\', Path.DirectorySeparatorChar))).Where(file => supported.Contains(file.Extension)).ToArray<FileSystemInfo>();
                                        // IgnoreInaccessible false makes an access error throw, so
                                        // the directory is reported unavailable rather than partly
                                        // listed; AttributesToSkip None keeps hidden and system
                                        // entries that the default options skip.
                                        var enumerator = new FileSystemEnumerable<FileSystemInfo>(directory, static (ref entry) => entry.ToFileSystemInfo(), new EnumerationOptions { IgnoreInaccessible = false, AttributesToSkip = FileAttributes.None, BufferSize = 16 * 1024 })
                                        {
                                            // Every subdirectory is kept for recursion, while
                                            // files need a supported extension and must not start
                                            // with ._; for song.MP3 the extension .MP3 matches a
                                            // lowercase entry because the set ignores case.
                                            ShouldIncludePredicate = (ref entry) => entry.IsDirectory || (!entry.FileName.StartsWith("._", StringComparison.Ordinal) && supported.Contains(Path.GetExtension(entry.FileName).ToString()))
                                        };
                                        return enumerator.ToArray();
                                    }); // Complete before publication.
                                    listing = new DirectoryListing(directory, entries, null);
                                }
                                catch (Exception error) when (error is IOException or UnauthorizedAccessException)
                                {
                                    // Only I/O and access errors become per-directory results; any
                                    // other exception escapes, cancels the token and fails the
                                    // run.
                                    listing = new DirectoryListing(directory, null, error);
                                }
                                listings.Add(listing, stopped.Token);
                            }
                        }
                        catch
                        {
                            stopped.Cancel();
                            throw;
                        }
                    }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default)).ToArray();
                    // submitted counts directories listed without error, and files counts existing
                    // matched files before selectFiles filters them.
                    var submitted = 0;
                    var files = 0;
                    var done = false;
                    try
                    {
                        var pending = new Queue<string>();
                        pending.Enqueue(root);
                        var inFlight = 0;
                        // The walk ends when nothing is queued or being listed; an errored listing
                        // still decrements inFlight, so failures cannot stall it.
                        while (pending.Count > 0 || inFlight > 0)
                        {
                            stopped.Token.ThrowIfCancellationRequested();
                            // Keeping at most workerCount directories out means neither
                            // directoryWork nor listings can fill, so this Add and the workers'
                            // Add never wait on each other.
                            while (pending.Count > 0 && inFlight < workerCount)
                            {
                                directoryWork.Add(pending.Dequeue(), stopped.Token);
                                inFlight++;
                            }
                            var listing = listings.Take(stopped.Token);
                            inFlight--;
                            if (listing.Error is not null)
                            {
                                unavailable(listing.Directory, listing.Error);
                                continue;
                            }
                            var entries = listing.Entries;
                            submitted++;
                            // A reparse point is skipped when its resolved final target is an
                            // ancestor of the link, for example /music/loop pointing at /music,
                            // which would otherwise be walked forever; ordinary directories and
                            // links with no resolved target are queued.
                            foreach (var subdirectory in entries.OfType<DirectoryInfo>().Where(entry => (entry.Attributes & FileAttributes.ReparsePoint) == 0 || entry.ResolveLinkTarget(true) is not { } target || !entry.FullName.StartsWith(target.FullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal)))
                            {
                                pending.Enqueue(subdirectory.FullName);
                            }
                            var matched = entries.OfType<FileInfo>().ToArray();
                            // Entries can disappear between listing and this check, and
                            // library-file entries may name files not on disk; both are reported
                            // with FileNotFoundException and left out.
                            foreach (var missing in matched.Where(file => !file.Exists)) unavailable(missing.FullName, new FileNotFoundException("File not found.", missing.FullName));
                            matched = matched.Where(file => file.Exists).ToArray();
                            files += matched.Length;
                            if (selectFiles is not null) matched = selectFiles(matched);
                            if (matched.Length is 0) continue;
                            observeFiles?.Invoke(matched);
                            // A directory containing a .cue file is sent as one batch of any size,
                            // keeping the cue sheet together with the other files of that
                            // directory.
                            IEnumerable<FileInfo[]> batches = matched.Any(file => file.Extension.Equals(".cue", StringComparison.OrdinalIgnoreCase)) ? [matched] : matched.Chunk(batchSize);
                            foreach (var batch in batches)
                            {
                                if (batch.Length is 0) continue;
                                work.Add(batch, stopped.Token);
                            }
                        }
                        done = true;
                    }
                    finally
                    {
                        // Cancelling after an unfinished loop releases workers blocked on the
                        // collections; completing both producers lets healthy workers drain and
                        // exit either way.
                        if (!done) stopped.Cancel();
                        directoryWork.CompleteAdding();
                        work.CompleteAdding();
                        // Waiting here means a successful Run returns only after consumers have
                        // taken every batch. The filter swallows only pure cancellation after an
                        // aborted loop, so the coordinator's own exception still propagates, while
                        // a worker fault surfaces as an AggregateException.
                        try { Task.WaitAll([.. listingReaders, .. fileReaders]); }
                        catch (AggregateException error) when (!done && error.InnerExceptions.All(inner => inner is OperationCanceledException)) { }
                    }
                    // Every worker has been joined by now, so none is still running when the
                    // session counters are read.
                    return new DiscoveryStatistics(submitted, files, stopwatch.Elapsed, session.LogonCount, session.OpenCount, session.OpenSeconds, session.MetadataReads, session.MetadataSeconds); // Caller receives structured accounting with no raw endpoint data.
                }
                finally { listings.Dispose(); }
            }
            finally { directoryWork.Dispose(); }
        }
        finally { work.Dispose(); }
    }
    // Completed buffers cross thread boundaries; readers never enumerate a consumed handle.
    private sealed record DirectoryListing(string Directory, FileSystemInfo[] Entries, Exception Error);
}
