/*
 * Scans the configured folders in parallel for playlist files, loads each one once into a shared
 * list, and writes the item directories outside those folders to plfiles.txt. It then serializes
 * the list to JSON and uploads it in chunks, then publishes. The upload is skipped when the JSON
 * matches the last published copy and that copy is under 24 hours old. Logging must be set up
 * before any scanning, because error logs are also forwarded to the server.
 */
using Enterprise;
using Enterprise.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Compression;
using System.Text.Json;
using System.Threading;
using System.IO;
using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.Client.Shared;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.Privelix.RestClients;
using System.Threading.Tasks;

namespace Syvolio.HomeDJ.PlaylistImport
{
    class Program
    {
        private static string ClassName = "Program";
        /// <summary>
        /// Shared by the parallel folder scans; writers lock on the list itself in
        /// ImportFolderPlaylists.
        /// </summary>
        private static List<M3U> _m3uList = new List<M3U>();
        static void Main(string[] args)
        {
            SetupLog4Net();

            UnityConfig.Register();

            Logging.LogInfo(ClassName, "Main", "Playlist scan started");
            try
            {
                // StreamerSettings.Threads caps how many folders are scanned at the same time.
                ParallelOptions po = new ParallelOptions() { MaxDegreeOfParallelism = StreamerSettings.Threads };
                Parallel.ForEach(FolderSettings.Folders, po, folder =>
                {
                    if (!string.IsNullOrEmpty(folder.Trim()))
                    {
                        // Folder entries ending in .xml are skipped rather than scanned.
                        if (Path.GetExtension(folder).ToLower() != ".xml") // ignore playlist files - local Jukebox hopefully
                        {
                            string resolvedFolder = Utilities.GetUNCPath(folder);
                            // Failures with i from 0 to 60 wait one second and retry. A failure at
                            // i = 61 is logged and rethrown, so there are at most 62 attempts and
                            // the loop never reaches 65.
                            for (int i=0; i<65; i++)
                            {
                                try
                                {
                                    Enterprise.Diagnostics.Logging.LogInfo(ClassName, "Main", String.Format("Scanning folder: {0}", resolvedFolder));

                                    // The existence check runs through SourceFile.Read with the
                                    // credential for the folder's UNC share, so it uses the same
                                    // access as the later file enumeration.
                                    if (SourceFile.Read<bool>(resolvedFolder, StreamerSettings.GetCredential(Utilities.GetUNCShare(resolvedFolder)), () => { return Directory.Exists(resolvedFolder); }))
                                    {
                                        ImportFolderPlaylists(resolvedFolder);
                                    }
                                    else
                                    {
                                        LibscanLogger.LogInfo(String.Format("plimport: Folder {0} not found.", folder));
                                    }
                                    // A successful check ends the retry loop whether or not the
                                    // folder was found.
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    if (i > 60)
                                    {
                                        Logging.LogError(ex.Message, ex);
                                        // A rethrow inside Parallel.ForEach surfaces from ForEach
                                        // and reaches the outer catch, which ends the process.
                                        throw;
                                    }
                                    Thread.Sleep(1000);
                                }
                            }
                        }
                    }
                });

                Logging.LogInfo(String.Format("Found {0} playlists", _m3uList.Count));

                // Playlists with a null FullPath sort first and the rest sort by FullPath, so the
                // serialized JSON has a stable order for the equality check against published.pl.
                _m3uList.Sort(new Comparison<M3U>((x, y) =>
                {
                    if ((x.FullPath == null) && (y.FullPath == null))
                    {
                        return 0;
                    }
                    else if (x.FullPath == null)
                    {
                        return -1;
                    }
                    else if (y.FullPath == null)
                    {
                        return 1;
                    }
                    else
                    { return x.FullPath.CompareTo(y.FullPath); }
                }));

                if (_m3uList.Count > 0)
                {
                    List<string> playlistFiles = new List<string>();
                    foreach (M3U item in _m3uList.ToArray())
                    {
                        playlistFiles.AddRange(item.ItemPaths);
                    }
                    // Collects the distinct parent directories of all playlist items and converts
                    // each to its UNC form.
                    List<string> distinctPaths = playlistFiles.Select(s => Path.GetDirectoryName(s)).Distinct().Select(o => Utilities.GetUNCPath(o)).ToList();
                    playlistFiles.Clear();
                    // Removes every directory that starts with a configured folder
                    // (case-insensitive), so plfiles.txt lists only item locations outside the
                    // scanned folders.
                    foreach (string folder in FolderSettings.Folders)
                    {
                        foreach (string item in distinctPaths.Where(w => w.StartsWith(folder, StringComparison.CurrentCultureIgnoreCase)).ToArray())
                        {
                            distinctPaths.Remove(item);
                        }
                    }

                    string outFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plfiles.txt");
                    Enterprise.FileUtils.Delete(outFile);
                    File.WriteAllLines(outFile, distinctPaths.ToArray(), Encoding.UTF8);

                    string username = StreamerSettings.UserName;

                    Logging.LogInfo(ClassName, "Main", String.Format("Total unique playlists found: {0}", _m3uList.Count));
                    string json = System.Text.Json.JsonSerializer.Serialize(_m3uList.ToArray());

                    string publishFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "published.pl");
                    string tempFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "to_publish.pl");

                    File.WriteAllText(tempFile, json);

                    bool filesAreEqual = false;
                    // tempFile was just written, so the comparison happens only when an earlier
                    // publish left published.pl.
                    if (File.Exists(publishFile) && File.Exists(tempFile))
                    {
                        filesAreEqual = FileUtils.FilesAreEqual(publishFile, tempFile);

                        if (DateTime.Now.Subtract(File.GetLastWriteTime(publishFile)).TotalHours > 24)
                        {
                            // re-publish anyway
                            filesAreEqual = false;
                        }
                    }

                    if (!filesAreEqual)
                    {
                        // Uploads the JSON in pieces of at most 65000 characters, each sent with
                        // its starting offset. For example, 150000 characters go as offsets 0,
                        // 65000 and 130000 with lengths 65000, 65000 and 20000.
                        for (int inx = 0; inx < json.Length; inx += 65000)
                        {
                            int left = json.Length - inx;
                            string chunk = new string(json.Skip(inx).Take(left < 65000 ? left : 65000).ToArray());
                            string res = HSrvClient.uploadPlaylists(username, false, chunk, inx);
                            // Any non-empty reply from the upload is treated as an error message
                            // and stops the publish.
                            if (!string.IsNullOrEmpty(res))
                            {
                                throw new Exception(res);
                            }
                        }

                        // After the chunks are uploaded, the publish call sends a single
                        // placeholder entry instead of the full list.
                        M3U[] output = new M3U[] { new M3U() { FullPath = "use uploaded" } };
                        HSrvClient.publishPlaylists(StreamerSettings.UserName, output);

                        // published.pl is written only after a successful upload and publish. Its
                        // write time drives the 24-hour re-publish check.
                        File.WriteAllText(publishFile, json);
                        FileUtils.Delete(tempFile);
                    }
                    else
                    {
                        Logging.LogWarn("Playlists already published.");
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message, ex);
                // Any failure ends the process with exit code 1 after it is logged.
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Called concurrently from the parallel scan; enumeration runs outside the lock and only
        /// the list update is serialized.
        /// </summary>
        private static void ImportFolderPlaylists(string folder)
        {
            Logging.LogInfo("Lokkking for playlists in folder: " + folder);
            string[] playListFiles = SourceFile.Read<string[]>(folder, StreamerSettings.GetCredential(Utilities.GetUNCShare(folder)), () =>
            {
                // Recursively lists every file under the folder using the share's credential. The
                // extension filter then keeps names whose extension starts with .m3u (so .m3u8 as
                // well) or is exactly .wpl.
                return Directory.GetFiles(folder, "*", SearchOption.AllDirectories);
            }).Where(path =>
            Path.GetExtension(path).StartsWith(".m3u", StringComparison.OrdinalIgnoreCase) || string.Equals(Path.GetExtension(path), ".wpl", StringComparison.OrdinalIgnoreCase)).ToArray();

            LibscanLogger.LogInfo(String.Format("Found {0} playlists in '{1}'", playListFiles.Length, folder));
            lock (_m3uList)
            {
                foreach (string m3uPath in playListFiles)
                {
                    // Playlists inside the configured playlist folder are skipped.
                    if (!FolderSettings.IsPartOfPlaylistFolder(m3uPath)) // jukebox shouldn't care about this directory
                    {
                        // Paths are compared in lower case, so the same playlist found through two
                        // folder entries is added only once.
                        if (_m3uList.Where(m => m.FullPath.ToLower().Equals(m3uPath.ToLower())).FirstOrDefault() == null)
                        {
                            try
                            {
                                // Each playlist is loaded with the credential for its own UNC
                                // share. A load failure is logged as a warning and skips only that
                                // file.
                                _m3uList.Add(new M3U(m3uPath, StreamerSettings.GetCredential(Utilities.GetUNCShare(m3uPath))));
                            }
                            catch (Exception ex)
                            {
                                Logging.LogWarn(String.Format("Failed to add '{0}' playlist. Error: {1}", m3uPath, ex.Message));
                            }
                        }
                    }
                }
            }
        }

        private static void SetupLog4Net()
        {
            // Sets up the log4net environment
            LogInit.Init(System.Reflection.Assembly.GetExecutingAssembly());
            // Every logged error is also forwarded to the error-reporting service through this
            // handler.
            Logging.OnLogError += Logging_OnLogError;
        }

        private static void Logging_OnLogError(object sender, LogErrorCallEventArgs e)
        {
            ErrorReporterServiceClient.LogErrorToServer(e.Message, e.Exception);
        }
    }
}
