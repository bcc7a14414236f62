/*
 * Runs one library scan for the install folder. It walks each configured folder, reads the tags of
 * new or changed files (splitting files described by CUE sheets into one record per track), saves
 * them in batches and queues the written paths as work items. Main runs SourceDiscoveryPipeline
 * once per folder, the pipeline calls back into Consume, and Consume calls Read once per track.
 * Read and Main share the library index, and its Processed flag decides which old entries Main
 * deletes afterwards. A second run from the same folder exits at once, deleting the scan file
 * stops a running scan, and only a complete scan starts DbSave.
 */
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Enterprise;
using Enterprise.Diagnostics;
using Newtonsoft.Json;
using Privelix.LocalStorage;
using Syvolio.HomeDJ.Client.Shared;
using Syvolio.HomeDJ.Client.UnEncrypted;
using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.Extensions.Library;
using Syvolio.HomeDJ.ServiceModel.Scan;
namespace Syvolio.HomeDJ.LibraryScanner;

// libscan: reads the configured folders into media-index.db, then hands the library to DbSave.
internal static class Program
{
    /// <summary>
    /// Cancelled by the one-second timer in Main once the scan file is gone. Read and the
    /// changed-file filter check it, so a cancel takes effect between files.
    /// </summary>
    static readonly CancellationTokenSource stop = new();
    /// <summary>
    /// Library paths written by all Consume batches, read by Main after every folder is done to
    /// queue work items. It and scanned are only changed under a lock on this list.
    /// </summary>
    static readonly List<string> written = new();
    static int scanned;

    static int Main()
    {
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        LogInit.Init(Assembly.GetExecutingAssembly());
        LocalDatabase.WriteDiagnostic += message => Logging.LogWarn(message);
        // The mutex name comes from a hash of the upper-cased base directory. Copies installed in
        // different folders can therefore scan at the same time, while two runs from the same
        // folder, in any letter case, cannot.
        string runKey = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(AppContext.BaseDirectory.ToUpperInvariant())));
        using var mutex = new Mutex(false, $@"Global\PrivelixLibscan-{runKey}");
        bool owned;
        // WaitOne(0) does not wait. An abandoned mutex means the previous holder ended without
        // releasing it, and this process now owns it.
        try { owned = mutex.WaitOne(0); }
        catch (AbandonedMutexException) { owned = true; }
        // Another scan of this install is already running, so this run does nothing and exits with
        // 0.
        if (!owned) return 0;
        // Stays "failed" unless the end of the try block is reached or a cancellation is caught.
        // The value goes to ScannerStore.End and decides the exit code and whether DbSave starts.
        string state = "failed";
        try
        {
            global::Syvolio.Privelix.RestClients.UnityConfig.Register();
            ProxyUtility.Init();
            using var live = LiveWorkerStatus.Start("libscan");
            if (!ScanFile.IsExists) ScanFile.StartLibraryScan();
            // The flag is cleared before any work and set to "1" only after the queue is written,
            // so a failed or cancelled run leaves it at "0".
            ScannerStore.SetSetting(ScannerStore.MetadataScanCompleteSetting, "0");
            ScannerStore.Begin(StreamerSettings.ScanMode.ToString());
            // Deleting the scan file from outside is how a running scan is stopped; this poll
            // notices it within about a second.
            using var watch = new Timer(_ => { if (!ScanFile.IsExists) stop.Cancel(); }, null, 1000, 1000);
            string[] folders = FolderSettings.Folders;
            LibscanLogger.RecordStart(StreamerSettings.Threads);
            LibscanLogger.RecordFolderCount(folders.Length);
            LibraryIndex.LoadIndex();
            new ConfiguredFolderRepository(LibraryStore.Current).RemoveUnconfigured(folders);
            var complete = new List<string>();
            foreach (string root in folders)
            {
                // Set to false by the directory-error callback. A root with any unreadable
                // directory is left out of the deletion pass below.
                bool available = true;
                NetworkCredential credential = StreamerSettings.GetCredential(Utilities.GetUNCShare(root));
                using var observed = new SourceObservationBatch(new ScanIndexRepository(LibraryStore.Current), ScannerStore.RunId);
                // The last callback checks the stop token first, so a cancel also ends discovery.
                // Only the files that SelectChangedFiles returns go on to Consume.
                DiscoveryStatistics statistics = SourceDiscoveryPipeline.Run(root, credential, FolderSettings.supportedExtensions, StreamerSettings.Threads,
                    batches => Consume(batches, credential),
                    (directory, error) => { available = false; ScannerStore.Error(directory, error.Message, "unavailable"); },
                    null,
                    files => { foreach (FileInfo file in files) observed.Add(new SourceObservation(file.FullName, file.Length, file.LastWriteTimeUtc.Ticks)); },
                    files => { stop.Token.ThrowIfCancellationRequested(); return LibraryIndex.SelectChangedFiles(files, out int unchanged); });
                Logging.LogInfo($"Scanned {root}: {statistics}");
                // The key gets exactly one trailing separator so that the prefix test below
                // matches whole folder names. For example, with root C:\Music\ a source in
                // C:\Music2\ does not match.
                if (available) complete.Add(LocalDatabase.SourceKey(root).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
            }
            // An entry is deleted when its index value is still not Processed and its source lies
            // under a fully scanned root. Entries under a root that had a directory error are
            // kept, and so are entries with no index value.
            foreach (string key in LibraryStore.Current.LookupPaths())
            {
                IndexValue value = LibraryIndex.Get(new LibraryFile(key));
                if (value != null && !value.Processed && complete.Any(root => LocalDatabase.SourceKey(value.Source).StartsWith(root, StringComparison.Ordinal)))
                    LibraryStore.Current.Delete(key);
            }
            int tracks = LibraryIndex.SaveIndex(true);
            // All discovery has finished here, so written holds the paths of every batch.
            ScannerStore.Queue(LibraryStore.Current.WorkItems(written));
            ScannerStore.SetSetting(ScannerStore.MetadataScanCompleteSetting, "1");
            state = "complete";
            LibscanLogger.RecordEnd($"{tracks} tracks");
        }
        catch (Exception ex) when (stop.IsCancellationRequested)
        {
            state = "cancelled";
            Logging.LogInfo("Library scan cancelled: " + ex.Message);
            LibscanLogger.RecordEnd("cancelled");
        }
        catch (Exception ex)
        {
            Logging.LogError("Library scan failed.", ex);
            LibscanLogger.RecordFailed(ex);
        }
        finally
        {
            // End is guarded so that a failure there still lets the scan file step, the index
            // close and the mutex release run.
            try { ScannerStore.End(state); } catch (Exception ex) { Logging.LogError(ex.Message, ex); }
            // A cancel only happens after the timer found the scan file missing, so the file is
            // deleted only on the other outcomes.
            if (!stop.IsCancellationRequested) ScanFile.Delete("libscan");
            LibraryIndex.Close();
            mutex.ReleaseMutex();
        }
        // Only a complete scan starts DbSave. A failure to start it is logged, and the run still
        // returns 0.
        if (state != "complete") return 1;
        try { ProcessStarter.StartDbSave("libscan", TcpFileUploadTypes.DbFull, false, false); }
        catch (Exception ex) { Logging.LogError("Unable to start the library upload.", ex); }
        return 0;
    }

    // Reads the tags (and CUE sheets) of a batch of changed files into track records.
    static void Consume(IEnumerable<FileInfo[]> batches, NetworkCredential credential)
    {
        foreach (FileInfo[] batch in batches)
        {
            var writes = new List<TrackWrite>();
            // Source keys of media files covered by a CUE sheet in this batch. The second loop
            // skips them so such a file is not also read as one whole track; only sheets in the
            // same batch exclude a file.
            var cued = new HashSet<string>(StringComparer.Ordinal);
            foreach (FileInfo cue in batch.Where(file => file.Extension.Equals(".cue", StringComparison.OrdinalIgnoreCase)))
            {
                try
                {
                    var sheet = new CueSheet(SourceFile.ReadAllText(cue.FullName, credential), new[] { '\n' });
                    // Tracks are grouped by the data file they name, because one sheet can list
                    // several files.
                    foreach (var group in sheet.Tracks.Where(track => track.DataFile != null).GroupBy(track => track.DataFile.Filename))
                    {
                        var source = new FileInfo(Path.Combine(cue.DirectoryName, group.Key.Replace('\\', Path.DirectorySeparatorChar)));
                        CueTrack[] tracks = group.ToArray();
                        cued.Add(LocalDatabase.SourceKey(source.FullName));
                        // Each track lasts until the next track of the same file starts. Starts of
                        // 0:00, 4:10 and 9:30 give durations of 4:10 and 5:20, and the last track
                        // gets null, which Read turns into the rest of the file.
                        for (int i = 0; i < tracks.Length; i++)
                            Read(writes, source, credential, cue, tracks[i], i + 1 < tracks.Length ? tracks[i + 1].StartTime - tracks[i].StartTime : null, tracks.Length);
                    }
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    ScannerStore.Error(cue.FullName, ex.Message);
                }
            }
            foreach (FileInfo file in batch.Where(file => !file.Extension.Equals(".cue", StringComparison.OrdinalIgnoreCase) && !cued.Contains(LocalDatabase.SourceKey(file.FullName))))
            {
                // A plain file is read as one track with no CUE data.
                try { Read(writes, file, credential, null, null, null, 1); }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    ScannerStore.Error(file.FullName, ex.Message);
                }
            }
            LibraryStore.Current.SaveBatch(writes);
            // The shared list, the counter and the progress write are changed together under one
            // lock on the list.
            lock (written)
            {
                written.AddRange(writes.Select(write => write.Path));
                scanned += writes.Count;
                ScanFile.WriteProgress("Scanning library", -2, scanned);
            }
        }
    }

    /// <summary>
    /// Builds one track record, for a whole file or for one CUE track, and adds it to writes unless
    /// the index's Add returns true.
    /// </summary>
    static void Read(List<TrackWrite> writes, FileInfo source, NetworkCredential credential, FileInfo cue, CueTrack cueTrack, TimeSpan? cueDuration, int sourceTracks)
    {
        stop.Token.ThrowIfCancellationRequested();
        using TagLib.File file = TagLib.File.Create(source.FullName, TagLib.ReadStyle.Average, credential);
        // Tags of other formats are copied into a new ID3v2 tag, so the code below works with one
        // tag type for every file.
        var tag = file.GetTag(TagLib.TagTypes.Id3v2) as TagLib.Id3v2.Tag;
        if (tag == null)
        {
            tag = new TagLib.Id3v2.Tag();
            file.Tag.CopyTo(tag, true);
        }
        string folder = Crypto.GetFolderEncodedName(source.DirectoryName, out long albumHash);
        // A CUE track's name gets its number, which gives each track its own library path; for
        // example, track 3 of album.flac is hashed as "album.flac_3".
        string name = cueTrack == null ? source.Name : source.Name + "_" + cueTrack.TrackNumber;
        string libraryPath = Path.Combine(AppContext.BaseDirectory, "Libraries", folder, Crypto.HashToFileNameCI(name) + "_toprocess.mp3");
        if (cueTrack != null)
        {
            tag.Track = (uint)cueTrack.TrackNumber;
            // The title is cleared so that the file's single title is not put on every CUE track.
            tag.Title = null;
        }
        int totalMs = (int)file.Properties.Duration.TotalMilliseconds;
        ScanTrack track = new ScanTrack().CreateScan(StreamerSettings.UseFolderStructureForTags, tag, libraryPath,
            source.CreationTimeUtc, source.LastWriteTimeUtc, source.FullName, file.Properties.AudioBitrate, totalMs,
            cueTrack?.StartTime.ToString(), cueDuration?.ToString(), albumHash);
        // When the name is only the file name, the track number is appended so the tracks of one
        // file differ: Live.flac track 2 becomes "Live 2".
        if (cueTrack != null && track.Name == Path.GetFileNameWithoutExtension(source.Name))
            track.Name += " " + cueTrack.TrackNumber;
        double start = cueTrack?.StartTime.TotalSeconds ?? 0;
        // Without a CUE duration the track runs to the end of the file. A 600 s file whose last
        // track starts at 540 s gives 60 s, and a plain file gives its whole length.
        double duration = cueDuration?.TotalSeconds ?? file.Properties.Duration.TotalSeconds - start;

        var libraryFile = new LibraryFile(libraryPath);
        IndexValue value = LibraryIndex.Get(libraryFile);
        // A missing or already-Processed entry is replaced by a new one; if Add returns true,
        // nothing is written for this track. An existing unprocessed entry is marked Processed
        // instead, which keeps Main's deletion pass from removing it.
        if (value == null || value.Processed)
        {
            value = new IndexValue { Source = source.FullName };
            if (LibraryIndex.Add(libraryFile, value)) return;
        }
        else value.Processed = true;
        value.Source = source.FullName;
        value.Modified = source.LastWriteTimeUtc.Ticks;
        value.SourceTrackCount = sourceTracks;
        // The CUE track count is passed only for CUE tracks; plain files pass null.
        value.RememberSource(source, cue, cue == null ? null : sourceTracks);
        writes.Add(new TrackWrite(libraryPath, source.FullName, JsonConvert.SerializeObject(track), "{}",
            start, duration, null, LibraryIndex.Serialize(value), new TrackMetadataCollector().Capture(file)));
    }
}
