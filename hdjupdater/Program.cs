/*
 * Replaces an installed program with an update fetched from a remote service, then starts it
 * again. Main takes an address and a version from the command line. GetFile downloads the archive
 * and unpacks it under Data, and running copies of the unpacked programs are killed twice. Each
 * file is then copied over its counterpart in the parent of the Update folder, after any old file
 * is set aside under a _backup_ name. Backups are deleted on success or moved back on failure,
 * after which the trigger file is removed and the service or a fallback process is started. Every
 * step reports through Log, which sends the address and version kept in the static fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using Syvolio.HomeDJ.Client.Shared;
using Syvolio.HomeDJ.Interfaces;
using Syvolio.HomeDJ.Zip.Zip;
using Syvolio.Privelix.RestClients;

namespace updater
{
    class Program
    {
        /// <summary>
        /// Set from the arguments and sent with every log message and with the download request.
        /// </summary>
        static string _ip = null;
        static string _version = null;

        static void Main(string[] args)
        {
            try
            {
                UnityConfig.Register();

                string[] files = null;

                // Anything other than exactly two arguments ends the run silently, before any
                // download or logging.
                if (args.Length != 2)
                    return;

                _ip = args[0];
                _version = args[1];

                
                Log(false, "Update Started");
                
                // Download file
                files = GetFile();

                // kill Service
                Log(false, "About to kill processes...");
                // Each unpacked path is given an .exe ending so that a process name can be taken
                // from it, so an extensionless file "foo" becomes "foo.exe" and the process "foo"
                // is killed.
                var exeDest = files.Select(m => m.EndsWith(".exe", StringComparison.CurrentCultureIgnoreCase) ? m : m + ".exe").ToArray();
                foreach (string exe in exeDest)
                    KillProcess(Path.GetFileNameWithoutExtension(exe));
                KillProcess("Syvolio.HomeDJ.SysTray");

                // The second pass after this ten-second pause catches processes that were still
                // running or had started again during the first pass.
                Thread.Sleep(10000);

                // Rekill
                Log(false, "About to kill processes... Try #2");
                foreach (string exe in exeDest)
                    KillProcess(Path.GetFileNameWithoutExtension(exe));
                KillProcess("Syvolio.HomeDJ.SysTray");

                // Ready to copy/move files.
                string baseFolder = AppDomain.CurrentDomain.BaseDirectory.Replace($"{Path.DirectorySeparatorChar}Update{Path.DirectorySeparatorChar}", $"{Path.DirectorySeparatorChar}");
                try
                {
                    // With BaseDirectory "C:\App\Update\", baseFolder is "C:\App\" and basePath is
                    // "C:\App\Update\Data\Release\", the prefix that is stripped from each
                    // unpacked path.
                    string basePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Release") + Path.DirectorySeparatorChar;

                    // Move Files
                    foreach (var file in files)
                    {
                        // For an unpacked "C:\App\Update\Data\Release\bin\x.dll", dest becomes
                        // "C:\App\bin\x.dll".
                        string dest = AppDomain.CurrentDomain.BaseDirectory.Replace($"{Path.DirectorySeparatorChar}Update{Path.DirectorySeparatorChar}", $"{Path.DirectorySeparatorChar}") + file.Replace(basePath, String.Empty);

                        // Backup it previous is there
                        var backupFile = Path.Combine(Path.GetDirectoryName(dest), "_backup_" + Path.GetFileName(dest));
                        // A stale backup from an earlier run is deleted first, so that the move to
                        // the _backup_ name does not fail on an existing file.
                        if (File.Exists(dest))
                        {
                            KillFile(dest);

                            if (File.Exists(backupFile))
                            {
                                var info = new FileInfo(backupFile);
                                // Clearing the attributes removes read-only, which would otherwise
                                // make Delete throw.
                                info.Attributes = FileAttributes.Normal;
                                Log(false, $"Delete backup file {backupFile}");
                                info.Delete();
                            }

                            if (File.Exists(dest))
                            {
                                Log(false, $"Backup old file {dest}");
                                File.Move(dest, backupFile);
                            }

                        }
                        // This also runs when there was no earlier file, because KillFile looks
                        // processes up by name and not by file.
                        KillFile(dest);

                        Log(false, $"Copy {file} -> {dest}");

                        var destFolder = Path.GetDirectoryName(dest);
                        if (!Directory.Exists(destFolder))
                        {
                            Log(false, $"Create Folder {destFolder}");
                            Directory.CreateDirectory(destFolder);
                        }

                        // The overwrite flag lets the copy succeed even if the destination
                        // reappeared after the backup move.
                        File.Copy(file, dest, true);
                        if (!OperatingSystem.IsWindows() && File.Exists(backupFile))
                            File.SetUnixFileMode(dest, File.GetUnixFileMode(backupFile)); // the unpacked copy has no execute bit: a program keeps its own

                        Log(false, $"Done {file} -> {dest}");
                    }

                    // Delete old files
                    var backupFiles = Directory.GetFiles(baseFolder, "_backup_*.*", SearchOption.AllDirectories);
                    
                    // This point is reached only once every file has been copied, so the backups
                    // are no longer needed. The search covers all subfolders of baseFolder.
                    foreach ( var file in backupFiles)
                        if (File.Exists(file))
                        {
                            Log(false, $"Deleting {file}");
                            if (File.Exists(file))
                            {
                                var info = new FileInfo(file);
                                info.Attributes = FileAttributes.Normal;
                                info.Delete();
                            }
                        }
                    
                }
                catch (Exception exc)
                {
                    // rollback
                    Log(true, $"Failed to copy files. Rolling back. {exc.Message}");
                    // Only files that were backed up can be restored. New files that had no
                    // earlier version stay in place.
                    var backupFiles = Directory.GetFiles(baseFolder, "_backup_*.*", SearchOption.AllDirectories);
                    // restore old files
                    foreach (var file in backupFiles)
                    {
                        // "C:\App\bin\_backup_x.dll" is restored to "C:\App\bin\x.dll".
                        var restoreFile = file.Replace("_backup_", String.Empty);
                        if (File.Exists(file))
                        {
                            if (File.Exists(restoreFile))
                            {
                                var info = new FileInfo(restoreFile);
                                info.Attributes = FileAttributes.Normal;
                                info.Delete();
                            }

                            Log(true, $"Rollback {file} -> {restoreFile}");
                            // A file that fails to restore is logged, and the loop moves on to the
                            // other backups.
                            try
                            {
                                KillFile(restoreFile);
                                File.Move(file, restoreFile);
                            }catch(Exception exc2)
                            {
                                Log(true, $"Failed to rollback file {file}. {exc2.Message}");
                            }
                        }
                    }
                    Log(true, $"Failed to copy files. {exc.Message}");
                }
                finally
                {
                    // This runs after both success and rollback, so the trigger file is removed
                    // and a start is attempted either way.
                    var triggerFile = baseFolder + @"startupdate.txt";

                    try
                    {
                        // Finally, delete the trigger file to prevent infinite update loop.
                        if (File.Exists(triggerFile))
                        {
                            Log(false, $"Deleting update trigger file: '{triggerFile}'");
                            File.Delete(triggerFile);
                            Log(false, $"Update trigger file deleted: '{triggerFile}'");
                        }
                    }
                    catch (Exception exc3)
                    {
                        Log(true, $"Failed to delete trigger file: {triggerFile}. Error: {exc3.Message}");
                    }

                    // Start service
                    try
                    {
                        // Three fallbacks are tried in order: the installed service, then WinSrv
                        // with "run", then the server started directly. Each one is attempted only
                        // if the one before it threw.
                        StartService();
                    } catch(Exception exc)
                    {
                        Log(true, $"Starting service failed: {exc.Message}");
                        // The thirty-second wait comes before the first fallback is launched.
                        Thread.Sleep(30 * 1000);

                        // Start Loader Console
                        try
                        {
                            Process.Start(baseFolder + "Syvolio.HomeDJ.WinSrv", "run");
                        }
                        catch (Exception exc2)
                        {
                            Log(true, $"Starting WinSrv failed: {exc2.Message}");

                            try
                            {
                                Log(true, "Starting server");
                                // The server is started with no shell and no window.
                                var procStartInfo = new ProcessStartInfo
                                {
                                    FileName = baseFolder + "Syvolio.HomeDJ.Server",
                                    CreateNoWindow = true,
                                    UseShellExecute = false,
                                    WindowStyle = ProcessWindowStyle.Hidden
                                };
                                var proc = new Process()
                                {
                                    StartInfo = procStartInfo
                                };
                                proc.Start();
                            }
                            catch (Exception exc3)
                            {
                                Log(true, $"Starting server failed: {exc3.Message}");
                            }
                        }

                    }
                }
                Log(false, "Update finished");

            }
            catch (Exception exc)
            {
                // Failures before the copy stage, such as in GetFile, end up here and skip the
                // restart in the inner finally.
                Log(true, $"Update failed. {exc.Message}");
            }
        }

        /// <summary>
        /// Throws if neither service is installed, or if the service is not Running within the
        /// timeout (ten seconds by default). Main's caller treats either case as a reason to use
        /// the fallbacks.
        /// </summary>
        static void StartService(int timeoutMilliseconds = 10*1000)
        {
            string name = null;

            // When both services are installed, "Privelix Server Loader" is preferred.
            if (ServiceController.GetServices().FirstOrDefault(m => m.ServiceName == "Privelix Server Loader") != null)
                name = "Privelix Server Loader";
            else if (ServiceController.GetServices().FirstOrDefault(m => m.ServiceName == "HomeDJ Service") != null)
                name = "HomeDJ Service";

            // When no service is found, name is null and the log shows empty quotes before the
            // exception is thrown.
            Log(false, $"Starting Service: '{name}'");
            if (name != null)
            {
                var service = new ServiceController(name);
                var timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                service.Start();
                // WaitForStatus throws once the timeout passes without the Running state, rather
                // than returning quietly.
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);
            }
            else
            {
                throw new InvalidOperationException("Unable to find Privelix or HomeDJ services installed.");
            }
        }

        /// <summary>
        /// Writes to the console and sends the message to the remote log with _ip and _version. Any
        /// exception, including one from the remote call, is swallowed so that logging never stops
        /// the update.
        /// </summary>
        private static void Log(bool failed, string message)
        {
            try
            {
                Console.WriteLine(message);
                HomeServerServicesClient.LogUpdateMessage(_ip, _version, failed, message);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Kills every process with the given name. A failure on one process is logged and does not
        /// stop the others.
        /// </summary>
        static void KillProcess(string name)
        {
            try
            {
                var processes = Process.GetProcessesByName(name);
                if (processes != null)
                    foreach (var process in processes)
                    {
                        try
                        {
                            Log(false, $"Killing process: {name}");
                            process.Kill();
                            // A one-second pause follows each kill, so killing n processes takes
                            // at least n seconds.
                            Thread.Sleep(1000);
                        } catch(Exception exc)
                        {
                            Log(true, $"Error killing process 1: {name}. Msg: {exc.Message}");
                        }
                    }
            }
            catch (Exception exc)
            {
                Log(true, $"Error killing process 2: {name}. Msg: {exc.Message}");
            }
        }

        /// <summary>
        /// Kills processes named after the file only when its name ends in .exe, in any case. All
        /// errors are swallowed, so callers go on to the file operations regardless.
        /// </summary>
        static void KillFile(string fileName)
        {
            try
            {
                if (fileName.ToLower().EndsWith(".exe"))
                {
                    var processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(fileName));
                    foreach (var process in processes)
                        process.Kill();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Downloads update.zip into BaseDirectory and unpacks every file entry under Data. It
        /// returns the full unpacked paths in archive order.
        /// </summary>
        static string[] GetFile()
        {
            List<String> files = new List<string>();

            string fileName = AppDomain.CurrentDomain.BaseDirectory + @"update.zip";
            Log(false, $"About to get update {fileName}");

            // The response stream is copied straight into the file, which is fully written and
            // closed before its size is checked.
            using (var authClient = new ServiceClient<IAuthService>("HomeDJ", "AuthService.svc"))
            {
                using (Stream fsOut = File.Create(fileName))
                using (Stream fsIn = authClient.AsInterface.DownloadUpdate(_ip, _version))
                {
                    fsIn.CopyTo(fsOut);
                }
            }

            // Check if downloaded file size is good or too small
            var zipFileInfo = new FileInfo(fileName);
            // A download under 10000 bytes is taken to be a text message giving the reason, not an
            // archive.
            if (zipFileInfo.Length < 10000)
            {
                var failedReason = File.ReadAllText(fileName);

                Log(true, $"Update Failed because: {failedReason}");
                // The process ends here with exit code 1, before any process is killed or any file
                // is replaced.
                Environment.Exit(1);
            }

            // Unpacking
            var zipFile = new Syvolio.HomeDJ.Zip.Zip.ZipFile(fileName);

            foreach (ZipEntry ze in zipFile)
            {
                // Directory entries are skipped. A file entry "Release/bin/x.dll" goes to
                // BaseDirectory + "Data\Release\bin\x.dll", with slashes turned into the platform
                // separator.
                if (ze.IsFile)
                {
                    // Build a filename
                    string thisFile = AppDomain.CurrentDomain.BaseDirectory + "Data" + Path.DirectorySeparatorChar +
                                      ze.Name.Replace('/', Path.DirectorySeparatorChar);

                    // create directory
                    var folder = Path.GetDirectoryName(thisFile);
                    if ((!String.IsNullOrEmpty(folder)) && (!Directory.Exists(folder)))
                    {
                        Directory.CreateDirectory(folder);
                    }
                    files.Add(thisFile);

                    // Copy the data from the stream.
                    using (Stream stFile = File.Create(thisFile))
                    using (Stream stIn = zipFile.GetInputStream(ze))
                    {
                        // The read loop copies in buffer-sized chunks until Read returns 0 at the
                        // end of the entry.
                        byte[] data = new byte[8196];
                        int size = stIn.Read(data, 0, data.Length);
                        while (size > 0)
                        {
                            stFile.Write(data, 0, size);
                            size = stIn.Read(data, 0, data.Length);
                        }
                    }

                    Log(false, $"Unzipping {thisFile}");
                }
            }
            // Main uses these paths to name the processes to kill and the files to copy.
            return files.ToArray();
        }
    }
}
