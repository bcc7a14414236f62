/*
 * Exports the local library changes held in the sync outbox to a text file, zips it and uploads it
 * to the server, then marks the batch as delivered. Main takes a per-install mutex, waits while a
 * server batch runs, and picks the upload type from the first argument. It then runs one pass
 * (analysis only) or two passes (a library pass followed by an analysis pass). For each pass,
 * LoadAllTracks fills the shared static snapshot and writes it through WriteSnapshot. Main reads
 * that snapshot's flags and BatchId, zips the export and sends it over WCF or TCP, falling back to
 * the other transport. The finally block deletes the temporary files, resets the sync status to
 * Idle and releases the mutex.
 */
using Enterprise;
using Enterprise.Diagnostics;
using Privelix.FrameworkCompatibility;
using Privelix.LocalStorage;
using System.Diagnostics;
using System.Reflection;
using System.Security.Cryptography;
using Syvolio.HomeDJ.Client.Shared;
using Syvolio.HomeDJ.Client.UnEncrypted;
using Syvolio.HomeDJ.Client.UnEncrypted.Analysis;
using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.HomeDJ.ServiceModel.Scan;
using Syvolio.HomeDJ.Zip;
using Syvolio.Privelix.RestClients;
using HomeDJ = Syvolio.HomeDJ;

namespace Syvolio.HomeDJ.DbSave
{
    class Program
    {
        static object _lock = new object();
        /// <summary>
        /// Shared repository whose Capture calls build the snapshots and whose Delivered calls
        /// acknowledge a batch once its upload has succeeded.
        /// </summary>
        static readonly ISyncOutboxRepository outbox = new SyncOutboxRepository(LibraryStore.Current);
        /// <summary>
        /// Replaced by every LoadAllTracks call; it is null until then, so Main reads it only after
        /// LoadAllTracks returns true.
        /// </summary>
        static SyncSnapshot snapshot = null!;
        /// <summary>
        /// Set by "analysisonly" and "analysisfull"; it limits the pass list to the analysis pass.
        /// </summary>
        static bool analysisOnly;
        /// <summary>
        /// Passed to CaptureAnalysis; only "analysisfull" sets it.
        /// </summary>
        static bool fullAnalysis;
        /// <summary>
        /// Reused by every pass: it is deleted before each compression and again in finally, and
        /// the "u" argument re-sends whatever file is already here.
        /// </summary>
        static string zipFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp", "Sync", "db.zip");
        static void Main(string[] args)
        {
            // The mutex name comes from the first 24 hex characters of a hash of the upper-cased
            // base directory. Launches from the same folder, in any casing, exclude each other,
            // while installs in other folders run independently; the Global prefix extends this
            // across sessions.
            string mutexHash = Convert.ToHexString(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(AppContext.BaseDirectory.ToUpperInvariant())))[..24];
            using var singleInstance = new Mutex(false, $"Global\\PrivelixSync-{mutexHash}");
            bool ownsMutex;
            // WaitOne(0) does not block. AbandonedMutexException means the previous holder exited
            // without releasing, and ownership then passes to this thread.
            try { ownsMutex = singleInstance.WaitOne(0); }
            catch (AbandonedMutexException) { ownsMutex = true; }
            // Returns before the try, so finally never releases a mutex this process does not own.
            if (!ownsMutex) return;

            LogInit.Init(Assembly.GetExecutingAssembly());
            LocalDatabase.WriteDiagnostic += message => Logging.LogWarn(message);
            UnityConfig.Register();
            // Used when no argument is given.
            TcpFileUploadTypes type = TcpFileUploadTypes.Incremental;
            try
            {
                // The zip's folder must exist before ZipFile7Zip.Create, and before "u" reads the
                // file.
                Directory.CreateDirectory(Path.GetDirectoryName(zipFile)!);
                LibscanLogger.LogInfo("Database save started");

                try
                {
                    System.Diagnostics.Process.GetCurrentProcess().PriorityClass = System.Diagnostics.ProcessPriorityClass.Normal;
                }
                catch { }

                try
                {
                    ProxyUtility.Init();
                }
                catch (Exception ex)
                {
                    Logging.LogError("Failed to initialize proxy: " + ex.Message);
                    // Rethrown to the outer catch, which logs it; finally still cleans up.
                    throw;
                }

                // Polls once a minute, before arguments are read, so even "u" waits for the server
                // batch to end.
                while (HSrvClient.IsBatchRunningStrict())
                {
                    Logging.LogInfo("Program", "Main", "Server batch is still running. Wating...");
                    Thread.Sleep(new TimeSpan(0, 1, 0));
                }

                if (args.Length > 0)
                {
                    switch (args[0].ToLower())
                    {
                        // Unlike "full", this skips the change check and always exports.
                        case "forcefull":
                            type = TcpFileUploadTypes.Full;
                            break;
                        case "full":
                            type = TcpFileUploadTypes.Full;
                            if (!LibraryChangeIndicator.Current.IsChanged && !outbox.HasPendingChanges())
                            {
                                LibscanLogger.LogInfo("DbSave did not detect any changes for full update. Existing...");
                                // Returning inside the try still runs finally, which resets the
                                // status to Idle.
                                return;
                            }
                            break;
                        case "analysis":
                            type = TcpFileUploadTypes.AnalysisIncremental;
                            break;
                        case "analysisonly":
                            analysisOnly = true;
                            type = TcpFileUploadTypes.AnalysisIncremental;
                            break;
                        case "analysisfull":
                            analysisOnly = fullAnalysis = true;
                            type = TcpFileUploadTypes.AnalysisIncremental;
                            break;
                        // Uploads the zip left by an earlier run without exporting. type is still
                        // Incremental here, and uploadOnly sends header ID 1. Failures are only
                        // logged.
                        case "u":
                            try
                            {
                                if (FileUploadClient.IsEnabled)
                                    SendZipViaWcf(zipFile, type, true);
                                else
                                    SendZipViaTcp(zipFile, type);
                            }
                            catch (Exception ex)
                            {
                                Logging.LogError(ex.Message, ex);
                            }
                            return;
                        default:
                            // Caught by the outer catch and logged, so nothing is uploaded.
                            throw new ArgumentException(string.Format("Invalid parameter: '{0}'. Excpected: full or analysis", args[0]));
                    }
                }

                // Examples: "full" gives [Full, AnalysisIncremental]; no argument or "analysis"
                // gives [Incremental, AnalysisIncremental]; "analysisonly" gives
                // [AnalysisIncremental].
                foreach (TcpFileUploadTypes requestedType in analysisOnly ?
                    [TcpFileUploadTypes.AnalysisIncremental] :
                    new[] { type == TcpFileUploadTypes.AnalysisIncremental ? TcpFileUploadTypes.Incremental : type, TcpFileUploadTypes.AnalysisIncremental })
                {
                    // A pass with nothing to upload leaves the zip alone and moves on to the next
                    // pass.
                    if (!LoadAllTracks(requestedType))
                        continue;
                    // The type sent to the server follows the captured snapshot's flags rather
                    // than the requested type.
                    type = snapshot.Analysis ? TcpFileUploadTypes.AnalysisIncremental : snapshot.Full ? TcpFileUploadTypes.Full : TcpFileUploadTypes.Incremental;

                    bool zipFileSuccess = true;
                    // Removes the previous pass's archive so this zip holds only the current
                    // export.
                    FileUtils.Delete(zipFile);
                    Console.WriteLine("");
                    LibscanLogger.LogInfo("Compressing database...");
                    try
                    {
                        using (ZipFile7Zip zip = ZipFile7Zip.Create(zipFile))
                        {
                            zip.BeginUpdate();

                            // If the export file is missing, an empty archive is committed.
                            if (File.Exists(ScanTrack.FILE_PATH))
                                zip.Add(ScanTrack.FILE_PATH);

                            zip.CommitUpdate();
                        }
                    }
                    catch (Exception ex)
                    {
                        zipFileSuccess = false;
                        LibscanLogger.Log(ex.Message, ex);
                    }

                    // When compression failed, saved stays false and the code below ends all
                    // passes.
                    bool saved = false;
                    if (zipFileSuccess)
                    {
                        int retry = 0;
                        LibscanLogger.LogInfo("Processing db.zip...");
                        // Allows up to 5 attempts, each trying the preferred transport and then
                        // the other. A failed attempt waits 5 seconds, and only attempts 4 and 5
                        // log the exception.
                        while (!saved && retry < 5)
                        {
                            try
                            {
                                if (FileUploadClient.IsEnabled)
                                {
                                    try
                                    {
                                        LibscanLogger.LogInfo("Save Database via WCF.");
                                        SendZipViaWcf(zipFile, type, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        LibscanLogger.Log("FAILED TO SAVE DATABASE VIA WCF. TRYING TCP. " + ex.Message, ex);
                                        LibscanLogger.LogInfo("Save Database via TCP.");
                                        SendZipViaTcp(zipFile, type);
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        LibscanLogger.LogInfo("Save Database via TCP.");
                                        SendZipViaTcp(zipFile, type);
                                    }
                                    catch (Exception ex)
                                    {
                                        LibscanLogger.Log("FAILED TO SAVE DATABASE VIA TCP. TRYING WCF. " + ex.Message, ex);
                                        LibscanLogger.LogInfo("Save Database via WCF.");
                                        SendZipViaWcf(zipFile, type, false);
                                    }
                                }

                                // Reached only when one transport returned without throwing.
                                saved = true;
                                break;
                            }
                            catch (Exception ex)
                            {
                                Thread.Sleep(5000);

                                retry++;
                                if (retry > 3)
                                    LibscanLogger.Log("FAILED TO SAVE DATABASE. " + ex.Message, ex);
                            }
                        }
                    }

                    if (!saved)
                    {
                        LibscanLogger.LogInfo("FAILED TO SAVE DATABASE.");
                        // Stops the remaining passes as well. The batch is not acknowledged, so it
                        // stays pending in the outbox.
                        break;
                    }
                    // Acknowledges the batch only after a successful upload, passing along whether
                    // it was full.
                    if (snapshot.Analysis)
                        outbox.AnalysisDelivered(snapshot.BatchId, snapshot.Full);
                    else
                        outbox.Delivered(snapshot.BatchId, snapshot.Full);

                    // Starts ReplayGain only when no instance is running and the setting is on.
                    // Start failures are ignored. The else branch logs in both cases, including
                    // when an instance is already running.
                    if (Process.GetProcessesByName("Syvolio.HomeDJ.ReplayGain").Length == 0 && StreamerSettings.EnableReplayGainScan)
                    {
                        using Process process = new Process();
                        try
                        {
                            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                            process.StartInfo.CreateNoWindow = true;
                            process.StartInfo.UseShellExecute = false;
                            process.StartInfo.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Syvolio.HomeDJ.ReplayGain");
                            process.Start();
                        }
                        catch { }
                    }
                    else
                        Logging.LogWarn("ReplayGain process was not started. Is it enabled? " + StreamerSettings.EnableReplayGainScan.ToString());

                    // After each uploaded pass, waits in 30-second steps for the server batch to
                    // finish before the post-scan jobs start.
                    while (HSrvClient.IsBatchRunningStrict())
                    {
                        Logging.LogInfo("Program", "Main", "Server batch is still running. Wating for exit...");
                        Thread.Sleep(30000);
                    }

                    ProcessStarter.StartPostScanJobs();
                }
            }
            catch (Exception ex)
            {
                LibscanLogger.Log(ex.Message, ex);
            }
            finally
            {
                try
                {
                    File.Delete(ScanTrack.FILE_PATH);
                    File.Delete(zipFile);
                }
                catch (IOException ex)
                {
                    Logging.LogError("Unable to remove temporary sync export: " + ex.Message);
                }
                ScannerStore.SetSetting("sync_status", "Idle");
                singleInstance.ReleaseMutex();
                LibscanLogger.LogInfo("Database save ended");
            }
        }

        /// <summary>
        /// Create the upload export from the committed SQLite database and outbox.
        /// </summary>
        /// <returns>True when there is something to upload</returns>
        static bool LoadAllTracks(TcpFileUploadTypes type)
        {
            // These status values record progress in ScannerStore until finally resets them to
            // Idle.
            ScannerStore.SetSetting("sync_status", "Preparing export");
            // Analysis passes capture through CaptureAnalysis with fullAnalysis; other passes
            // capture a full or incremental library batch.
            snapshot = type == TcpFileUploadTypes.AnalysisIncremental
                ? outbox.CaptureAnalysis(fullAnalysis, 1, 5, 192)
                : outbox.Capture(type == TcpFileUploadTypes.Full);
            // The export is written even when there are no rows, in which case it holds only the
            // header line.
            int excludedSongs = WriteSnapshot(snapshot, ScanTrack.FILE_PATH, PathConstants.UPLOAD_LIBRARY_PREFIX);

            ScannerStore.SetSetting("sync_status", "Compressing");
            // The excluded count is recorded only from a full library export.
            if (snapshot.Full && !snapshot.Analysis)
                LocalAnalysis.RecordExcludedSongCount(excludedSongs);
            // Reads as (!Analysis && Full) || Count > 0. A full library export uploads even when
            // empty; any other export needs at least one row.
            return !snapshot.Analysis && snapshot.Full || snapshot.Metadata.Count > 0;
        }

        /// <summary>
        /// Writes a header line ("Analysis", "True" for full, "False" for incremental) and then one
        /// JSON track per line. Returns how many tracks are ineligible by AnalysisDuration or are
        /// audiobooks.
        /// </summary>
        static int WriteSnapshot(SyncSnapshot export, string destination, string libraryPrefix)
        {
            int excludedSongs = 0;
            // Overwrites any earlier export; Encoding.UTF8 writes a byte-order mark first.
            using (var sw = new StreamWriter(destination, false, System.Text.Encoding.UTF8))
            {
                sw.WriteLine(export.Analysis ? "Analysis" : export.Full ? "True" : "False");
                foreach (string metadata in export.Metadata)
                {
                    ScanTrack? track = JsonSerializer.Deserialize<ScanTrack>(metadata);
                    // A row that is null after deserialization aborts the whole export. The
                    // exception reaches Main's outer catch and ends all passes.
                    if (track == null) throw new InvalidDataException("Invalid track metadata in SQLite; export aborted.");
                    PrepareAnalysisFields(track, export.Analysis);
                    // Replaces the local path with the path relative to the library, under the
                    // upload prefix. Empty paths are kept as they are.
                    if (!string.IsNullOrEmpty(track.FilePath))
                        track.FilePath = Path.Combine(libraryPrefix, LocalDatabase.RelativeLibraryPath(track.FilePath));

                    track.Artist = removeQuotes(track.Artist);
                    track.Album = removeQuotes(track.Album);
                    track.Name = removeQuotes(track.Name);
                    track.Genre = removeQuotes(track.Genre);
                    sw.WriteLine(JsonSerializer.Serialize(track));
                    // Excluded tracks are still written; they are only counted.
                    if (!AnalysisDuration.IsEligible(track.Seconds) || track.IsAudioBook) excludedSongs++;
                }
            }
            return excludedSongs;
        }

        static void PrepareAnalysisFields(ScanTrack track, bool analysis)
        {
            // A track without the "mcafp1:" prefix passes through unchanged in a library export
            // but fails an analysis export.
            if (track.HomeDJPrint == null || !track.HomeDJPrint.StartsWith("mcafp1:", StringComparison.Ordinal))
            {
                if (analysis) throw new InvalidDataException("Analysis export is missing its local fingerprint.");
                return;
            }

            string previous = track.HomeDJPrint;
            // The 7-character prefix plus 64 hex characters gives 71 characters, which decode to
            // 32 bytes. Non-hex text makes FromHexString throw, which also aborts the export.
            if (analysis && (previous.Length != 71 || Convert.FromHexString(previous[7..]).Length != 32))
                throw new InvalidDataException("Invalid local fingerprint in analysis export.");
            // An analysis export sends the whole prefixed string, Base64-encoded, in MusicIpPrint;
            // a library export clears it. Both clear HomeDJPrint and Data.
            track.MusicIpPrint = analysis ? Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(previous)) : null;
            track.HomeDJPrint = null;
            track.Data = null;
            if (analysis) track.FilePath = track.FilePath.Replace("_toprocess.mp3", "_final.mp3");
        }

        /// <summary>
        /// Strips at most one quote from each end: "\"Hi\"" becomes Hi, and three quotes become
        /// one. Null or whitespace input is returned unchanged.
        /// </summary>
        static string removeQuotes(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                return str;
            if (str.StartsWith("\""))
                str = str[1..];
            if (str.EndsWith("\""))
                str = str.Remove(str.Length - 1, 1);
            return str;
        }

        /// <summary>
        /// The header carries the type, the user name encrypted with Crypto, and ID 1 for
        /// upload-only or 0 otherwise. The whole header is then encrypted, and the client is
        /// disposed after the upload.
        /// </summary>
        static void SendZipViaWcf(string filePath, TcpFileUploadTypes type, bool uploadOnly)
        {
            using var client = FileUploadClient.GetInstance();
            Console.WriteLine("Upload started: " + filePath);

            var req = new ServiceModel.FileUploadContracts.FileUploadRequestHeader()
            {
                Type = type.Stringitify(),
                Token = new Crypto(Class1.SecStream)
                    .EncryptToBase64(StreamerSettings.UserName),
                ID = uploadOnly ? 1 : 0,
            }.Encrypt();

            client.UploadFile(req, filePath);
        }

        static void SendZipViaTcp(string filePath, TcpFileUploadTypes type)
        {
            using var tcp = new TcpFileUpload(type, filePath);
            // A false result is turned into an exception so Main's fallback and retry loop treat
            // it as a failure.
            bool success = tcp.Send();
            if (!success)
                throw new Exception("Failed to send file via TCP");
        }
    }
}
