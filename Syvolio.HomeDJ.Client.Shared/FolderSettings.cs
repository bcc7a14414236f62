using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Syvolio.HomeDJ.Client.Shared
{
    public sealed class LocalSource : System.IDisposable
    {
        [System.ThreadStatic]
        private static LocalSource retained;

        private sealed class Retention : System.IDisposable
        {
            private readonly LocalSource source;
            private readonly LocalSource previous = retained;

            public Retention(string path)
            {
                source = new LocalSource(path);
                retained = source;
            }

            public void Dispose()
            {
                retained = previous;
                source.Dispose();
            }
        }

        public static System.IDisposable Retain(string source) => new Retention(source);

        private readonly string original;
        private readonly bool temporary;

        public string Path { get; private set; }

        public LocalSource(string source)
        {
            original = source;
            if (retained != null && string.Equals(retained.original, source, System.StringComparison.OrdinalIgnoreCase))
            {
                Path = retained.Path;
                return;
            }

            Path = source;
            var credential = Syvolio.HomeDJ.Configuration.StreamerSettings.GetCredential(Enterprise.Utilities.GetUNCShare(source));
            if (credential == null || !source.StartsWith("\\\\"))
                return;

            var folder = System.IO.Path.Combine(System.AppContext.BaseDirectory, "Temp", "SourceRead");
            System.IO.Directory.CreateDirectory(folder);
            Path = System.IO.Path.Combine(folder, System.Guid.NewGuid().ToString("N") + System.IO.Path.GetExtension(source));
            temporary = true;
            try { Enterprise.SourceFile.CopyToLocal(source, Path, credential); }
            catch { Dispose(); throw; }
        }

        public void Dispose()
        {
            if (temporary && System.IO.File.Exists(Path))
                System.IO.File.Delete(Path);
        }
    }

    public static class ShareOutput
    {
        public static void CreateDirectory(string path)
        {
            if (!path.StartsWith(@"\\"))
            {
                Directory.CreateDirectory(path);
                return;
            }

            using (new Enterprise.Impersonator("Remote directory", Syvolio.HomeDJ.Configuration.StreamerSettings.GetCredential(Enterprise.Utilities.GetUNCShare(path)), path))
                Directory.CreateDirectory(path);
        }

        public static System.IO.Stream CreateFile(string path)
        {
            if (!path.StartsWith(@"\\"))
                return new System.IO.FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);

            using (new Enterprise.Impersonator("Remote output handle", Syvolio.HomeDJ.Configuration.StreamerSettings.GetCredential(Enterprise.Utilities.GetUNCShare(path)), path))
                return new System.IO.FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);
        }

        public static void Delete(string path)
        {
            if (!path.StartsWith(@"\\"))
            {
                File.Delete(path);
                return;
            }

            using (new Enterprise.Impersonator("Remote output delete", Syvolio.HomeDJ.Configuration.StreamerSettings.GetCredential(Enterprise.Utilities.GetUNCShare(path)), path))
                File.Delete(path);
        }
    }

    public class FolderSettings
    {
        private static string ClassName = "FolderSettings";
        private static List<System.IO.FileSystemWatcher> _folderMonitors;
        private static global::Privelix.LocalStorage.ConfigurationSettings _settings = Syvolio.HomeDJ.Configuration.StreamerSettings.Settings;
        private static string changeFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "changed.txt");
        private static string plChangeFile = Path.Combine(global::Privelix.LocalStorage.LocalDatabase.InstallationRoot, "plchanged.txt");
        private static System.Threading.Timer _settingsWatcher;
        private static string _lastSettingsStamp;
        private static string _lastFolders = string.Empty;
        private static bool _lastMonitoringState;

        public static event System.EventHandler FoldersChanged;

        private static void OnFolderConfigChanged(string[] folders)
        {
            if (FoldersChanged != null)
                FoldersChanged(folders, System.EventArgs.Empty);
            SetFolderMonitor(folders, false);
        }

        public static void Watch()
        {
            try
            {
                lock (_settings)
                {
                    if (_changeQueueMonitorThread == null)
                    {
                        _changeQueueMonitorThread = new System.Threading.Thread(() => ChangeQueueMonitor()) { IsBackground = true };
                        _changeQueueMonitorThread.Start();
                    }

                    if (_settingsWatcher == null)
                    {
                        _lastMonitoringState = IsFolderMonitoringEnabled;
                        _lastFolders = string.Join("|", Folders);
                        _lastSettingsStamp = _settings.ChangeStamp;
                        _settingsWatcher = new System.Threading.Timer(CheckSettingsChanged, null, 1000, 1000);
                        SetFolderMonitor(Folders, false);
                        StartFolderMonitorTimeoutThread();
                    }
                }
            }
            catch (System.Exception ex)
            {
                Enterprise.Diagnostics.Logging.LogError("Failed to monitor configuration change: " + ex.Message, ex);
            }
        }

        private static void StartFolderMonitorTimeoutThread()
        {
            new System.Threading.Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        System.Threading.Thread.Sleep(new System.TimeSpan(0, 15, 0));
                        if (IsFolderMonitoringEnabled && !ScanFile.IsRunning)
                        {
                            Enterprise.Diagnostics.Logging.LogInfo(ClassName, "StartFolderMonitorTimeoutThread", "Restarting Folder monitor.");
                            SetFolderMonitor(Folders, false);
                        }
                    }
                    catch { }
                }
            }) { IsBackground = true }.Start();
        }

        private static void CheckSettingsChanged(object state)
        {
            try
            {
                lock (_settings)
                {
                    string stamp = _settings.ChangeStamp;
                    if (stamp == _lastSettingsStamp)
                        return;

                    bool monitoringState = IsFolderMonitoringEnabled;
                    string[] folders = Folders;
                    string folderState = string.Join("|", folders);
                    if (folderState != _lastFolders || monitoringState != _lastMonitoringState)
                    {
                        bool removedFolders = _lastFolders.Split('|', System.StringSplitOptions.RemoveEmptyEntries)
                            .Except(folders, System.StringComparer.OrdinalIgnoreCase).Any();
                        _lastFolders = folderState;
                        _lastMonitoringState = monitoringState;
                        OnFolderConfigChanged(folders);
                        if (removedFolders)
                            ScanFile.StartLibraryScan();
                    }
                    _lastSettingsStamp = stamp;
                }
            }
            catch (System.Exception ex)
            {
                Enterprise.Diagnostics.Logging.LogError("Failed to monitor database settings changes.", ex);
            }
        }

        public static bool IsFoldersSet => Folders.Length != 0;
        private static string _playlistFolder = null;
        private static object _monitorLock = new object();
        private static bool _restartingMonitor;
        public static string PlaylistsFolder
        {
            get
            {
                if (string.IsNullOrEmpty(_playlistFolder))
                {
                    _playlistFolder = _settings.ReadValue("media", "playlistslocation");
                    if (string.IsNullOrEmpty(_playlistFolder))
                    {
                        _playlistFolder = Path.Combine(global::Privelix.LocalStorage.LocalDatabase.InstallationRoot, "Playlists");
                    }
                }
				return _playlistFolder;
            }
            set
            {
                _settings.WriteValue("media", "playlistslocation", value);
                _playlistFolder = value;
            }
        }

        public static bool IsFolderMonitoringEnabled
        {
            get
            {
                string mon = _settings.ReadValue("media", "monitor");
                bool result = true;
                if (!System.Boolean.TryParse(mon, out result))
                    result = true;
                return result;
            }
            set
            {
                _settings.WriteValue("media", "monitor", value.ToString());
            }
        }

        public static bool IsPartOfPlaylistFolder(string path)
        {
            if (string.IsNullOrEmpty(path)) return false;
            string m3uroot = PlaylistsFolder + Path.DirectorySeparatorChar + "M3U";
            string wplroot = PlaylistsFolder + Path.DirectorySeparatorChar + "WPL";
            return path.StartsWith(m3uroot, System.StringComparison.CurrentCultureIgnoreCase) || path.StartsWith(wplroot, System.StringComparison.CurrentCultureIgnoreCase);
        }

        public static string[] supportedExtensions = new[] { ".mp3", ".m4a", ".aac", ".ogg", ".wma", ".mpc", ".flac", ".wav", ".wv", ".ape", ".cue", ".dsf" };
        public static string[] Folders
        {
            get
            {
                string foldersJson = _settings.ReadValue("media", "folders");
                if (string.IsNullOrEmpty(foldersJson))
                {
                    return System.Array.Empty<string>();
                }
                var folders = System.Text.Json.JsonSerializer.Deserialize<string[]>(foldersJson)
                    ?? throw new InvalidDataException("The configured folder list must be a JSON array.");
                foreach (string folder in folders)
                {
#if NET
                    if (string.IsNullOrWhiteSpace(folder) || !Path.IsPathFullyQualified(folder))
#else
                    if (string.IsNullOrWhiteSpace(folder) || !Path.IsPathRooted(folder))
#endif
                        throw new InvalidDataException("The configured folder list contains an invalid path. Cleanup is deferred.");
                    string resolved = Enterprise.Utilities.GetUNCPath(folder);
                    if (resolved != folder)
                        throw new System.ArgumentException("Mapped drives must be configured using their network paths: " + resolved);
                }
                return folders;
            }

            set
            {
                string[] oldKeys;
                try { oldKeys = Folders.Select(global::Privelix.LocalStorage.LocalDatabase.SourceKey).ToArray(); }
                catch (System.Exception) { oldKeys = null; }
                var folders = value.Select(f => Enterprise.Utilities.GetUNCPath(f)).ToArray();
#if NET
                if (folders.Any(folder => string.IsNullOrWhiteSpace(folder) || !Path.IsPathFullyQualified(folder)))
#else
                if (folders.Any(folder => string.IsNullOrWhiteSpace(folder) || !Path.IsPathRooted(folder)))
#endif
                    throw new InvalidDataException("The configured folder list contains an invalid path.");
                _settings.WriteValue("media", "folders", System.Text.Json.JsonSerializer.Serialize(folders));
                var configured = folders.Select(global::Privelix.LocalStorage.LocalDatabase.SourceKey).ToHashSet(System.StringComparer.Ordinal);
                if (oldKeys == null || oldKeys.Any(folder => !configured.Contains(folder)))
                    ScanFile.StartLibraryScan();
            }
        }

        private static void SetFolderMonitor(string[] folders, bool stopScan)
        {
            new System.Threading.Thread(() =>
            {
                try
                {
                    lock (_monitorLock)
                    {
                        if (stopScan)
                        {
                            // Stop any running scan first and let it be stopped.
                            while (ScanFile.IsRunning)
                            {
                                ScanFile.StopScan("SetFolderMonitor->isRunning");
                                System.Threading.Thread.Sleep(1000);
                            }
                        }

                        // Close existing monitors.
                        if (_folderMonitors != null)
                        {
                            foreach (FileSystemWatcher fsw in _folderMonitors)
                            {
                                fsw.EnableRaisingEvents = false;
                                fsw.Dispose();
                            }
                            _folderMonitors.Clear();
                            _folderMonitors = null;
                        }

                        // Activate for selected folders only.
                        if (IsFolderMonitoringEnabled)
                        {
                            _folderMonitors = new List<FileSystemWatcher>();
                            foreach (string folder in folders)
                            {
                                Enterprise.Diagnostics.Logging.LogInfo(ClassName, "SetFolderMonitor", "About to setup File watch for: " + folder);
                                string resolvedFolder = Enterprise.Utilities.GetUNCPath(folder);
                                Enterprise.Diagnostics.Logging.LogInfo(ClassName, "SetFolderMonitor", "About to setup File watch for resolved name: " + resolvedFolder);
                            
                                {
                                    Enterprise.Diagnostics.Logging.LogInfo(ClassName, "SetFolderMonitor", string.Format("Folder '{0}' will be monitored for changes.", resolvedFolder));
                                
                                    FileSystemWatcher mon = null;
                                    if (Path.GetExtension(resolvedFolder).ToLower() == ".xml")
                                    {
                                        // iTunes file?
                                        if (Enterprise.SourceFile.Read(resolvedFolder, Syvolio.HomeDJ.Configuration.StreamerSettings.GetCredential(Enterprise.Utilities.GetUNCShare(resolvedFolder)), () => File.Exists(resolvedFolder)))
                                        {
                                            mon = Enterprise.SourceFile.Read(resolvedFolder, Syvolio.HomeDJ.Configuration.StreamerSettings.GetCredential(Enterprise.Utilities.GetUNCShare(resolvedFolder)), () =>
			                                    new FileSystemWatcher(Path.GetDirectoryName(resolvedFolder), Path.GetFileName(resolvedFolder)));
									    
                                            mon.NotifyFilter = NotifyFilters.LastWrite;
                                            mon.InternalBufferSize = 4096;
                                            mon.Changed += new FileSystemEventHandler(iTunesWatcher_Changed);
                                            mon.Error += new ErrorEventHandler(watcher_Error);
                                            mon.Disposed += new System.EventHandler(watcher_Disposed);
                                            Enterprise.SourceFile.Read(resolvedFolder, Syvolio.HomeDJ.Configuration.StreamerSettings.GetCredential(Enterprise.Utilities.GetUNCShare(resolvedFolder)), () =>
                                            { mon.EnableRaisingEvents = true; return true; });
                                            Enterprise.Diagnostics.Logging.LogInfo(ClassName, "SetFolderMonitor", "Watching for iTunes library: " + resolvedFolder);
                                        }
                                        else
                                        {
                                            Enterprise.Diagnostics.Logging.LogError(string.Format("File '{0}' not found to monitor.", resolvedFolder));
                                        }
                                    }
                                    else
                                    if (Enterprise.SourceFile.Read(resolvedFolder, Syvolio.HomeDJ.Configuration.StreamerSettings.GetCredential(Enterprise.Utilities.GetUNCShare(resolvedFolder)), () => Directory.Exists(resolvedFolder)))
                                    {
                                        mon = Enterprise.SourceFile.Read(resolvedFolder, Syvolio.HomeDJ.Configuration.StreamerSettings.GetCredential(Enterprise.Utilities.GetUNCShare(resolvedFolder)), () =>
                                            new FileSystemWatcher(resolvedFolder, "*.*"));
                                    
                                        mon.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.CreationTime;
                                        mon.IncludeSubdirectories = true;
                                        mon.InternalBufferSize = 4096;
                                        mon.Renamed += new RenamedEventHandler(watcher_Changed);
                                        mon.Changed += new FileSystemEventHandler(watcher_Changed);
                                        mon.Created += new FileSystemEventHandler(watcher_Changed);
                                        mon.Deleted += new FileSystemEventHandler(watcher_Changed);
                                        mon.Error += new ErrorEventHandler(watcher_Error);
                                        mon.Disposed += new System.EventHandler(watcher_Disposed);
                                        Enterprise.SourceFile.Read(resolvedFolder, Syvolio.HomeDJ.Configuration.StreamerSettings.GetCredential(Enterprise.Utilities.GetUNCShare(resolvedFolder)), () =>
                                        { mon.EnableRaisingEvents = true; return true; });
                                        Enterprise.Diagnostics.Logging.LogInfo(ClassName, "SetFolderMonitor", "Watching for folder: " + resolvedFolder);
                                    }
                                    else
                                    {
                                        Enterprise.Diagnostics.Logging.LogError(string.Format("Folder '{0}' not found to monitor.", resolvedFolder));
                                    }

                                    if (mon != null)
                                        _folderMonitors.Add(mon);
                                }
                            }
                        }
                    }
                }
                catch (System.Exception mex)
                {
                    _restartingMonitor = false;
                    Enterprise.Diagnostics.Logging.LogWarn("Failed to start folder monitor: " + mex.Message);

                    System.Timers.Timer t = new System.Timers.Timer(60 * 1000);
                    t.AutoReset = false;
                    t.Elapsed += delegate (object timerElapsedSender, System.Timers.ElapsedEventArgs timerElapsedArgs)
                    {
                        if (!_restartingMonitor)
                        {
                            _restartingMonitor = true;
                            SetFolderMonitor(Folders, false);
                        }
                    };
                    t.Start();
                }
                
                return;
            }).Start();
        }

        private static void watcher_Disposed(object sender, System.EventArgs e)
        {
            Enterprise.Diagnostics.Logging.LogWarn("FILE SYSTEM WATCHER DISPOSED");
        }

        private static void watcher_Error(object sender, ErrorEventArgs e)
        {
            Enterprise.Diagnostics.Logging.LogWarn("FILE SYSTEM WATCHER ERROR");

            try
            {
                _restartingMonitor = false;
                System.Exception gex = e.GetException();
                if (gex != null)
                {
                    Enterprise.Diagnostics.Logging.LogError("Folder monitor failed with error: " + gex.Message, gex);
                }
                else
                {
                    Enterprise.Diagnostics.Logging.LogError("Folder monitor failed.");
                }

                try
                {
                    System.Timers.Timer t = new System.Timers.Timer(15 * 60 * 1000);
                    t.AutoReset = false;
                    t.Elapsed += delegate (object timerElapsedSender, System.Timers.ElapsedEventArgs timerElapsedArgs)
                    {
                        if (!_restartingMonitor)
                        {
                            _restartingMonitor = true;
                            SetFolderMonitor(Folders, false);
                        }
                    };
                    t.Start();
                }
                catch { }
            }
            catch
            {
            }
        }

        private static void watcher_Changed(object sender, FileSystemEventArgs e)
        {            
            try
            {
                Enterprise.Diagnostics.Logging.LogInfo(ClassName, "watcher_Changed", "FILE SYSTEM WATCHER DETECTED CHANGE IN: " + e.FullPath + " File: " + e.Name);

                // Write change file to directory (so any process will see it).
                {
                    string changeQueueFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ChangeQueue");
                    if (!Directory.Exists(changeQueueFolder)) Directory.CreateDirectory(changeQueueFolder);                                        
                    File.WriteAllText(Path.Combine(changeQueueFolder, System.Guid.NewGuid().ToString() + "." + e.ChangeType.ToString()), e.FullPath, Encoding.UTF8);
                }

                string ext = Path.GetExtension(e.FullPath).ToLower();
                string[] playlistExtensions = { ".m3u", ".m3u8", ".wpl" };
                var renamed = e as System.IO.RenamedEventArgs;
                bool playlistChange = playlistExtensions.Contains(ext, System.StringComparer.OrdinalIgnoreCase) ||
                    (renamed != null && playlistExtensions.Contains(Path.GetExtension(renamed.OldFullPath), System.StringComparer.OrdinalIgnoreCase));

                if (playlistChange)
                {
                    Enterprise.Diagnostics.Logging.LogInfo(ClassName, "watcher_Changed", "DETECTED PLAYLIST CHANGE: " + e.FullPath);
                    try
                    {
                        foreach (var proc in System.Diagnostics.Process.GetProcessesByName("plimport"))
                        {
                            using (proc)
                                proc.Kill();
                        }
                    }
                    catch { }
                    try
                    {
                        Enterprise.FileUtils.Delete(plChangeFile);
                        File.Create(plChangeFile).Close();
                    }
                    catch { }
                }
                else
                {
                    Enterprise.Diagnostics.Logging.LogInfo(ClassName, "watcher_Changed", e.FullPath + " change ignored.");
                }
            }
            catch (System.Exception ex)
            {
                Enterprise.Diagnostics.Logging.LogWarn("Failed to start folder monitor timer: " + ex.Message);
            }
        }

        private static System.Threading.Thread _changeQueueMonitorThread;
        private static void ChangeQueueMonitor()
        {
            string changeQueueFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ChangeQueue");
            try
            {
                if (!Directory.Exists(changeQueueFolder)) Directory.CreateDirectory(changeQueueFolder);
            }
            catch { }

            while (true)
            {
                try
                {
                    System.Threading.Thread.Sleep(1000 * 15);

                    // Read and monitor file. If we see a change for a folder that is a monitored folder, then start a scan.
                    string[] queuedFiles = Directory.GetFiles(changeQueueFolder);
                    bool startScan = false;

                    foreach(var file in queuedFiles)
                    {
                        string changedPath = File.ReadAllText(file, Encoding.UTF8);
                        string changedExtension = Path.GetExtension(changedPath);

                        // A system watcher event saw a file under a configured folder. trigger a scan.
                        bool isSubFolder = false;
                        foreach (string folder in Folders)
                        {
                            if (changedPath.StartsWith(folder))
                            {
                                Enterprise.Diagnostics.Logging.LogInfo(changedPath + " is Privelix folder. Will start scan.");
                                isSubFolder = true;
                                break;
                            }
                        }
                        if (isSubFolder || supportedExtensions.Contains(changedExtension))
                        {
                            Enterprise.Diagnostics.Logging.LogInfo(ClassName, "watcher_Changed", "FILE SYSTEM WATCHER DETECTED CHANGE IN: " + changedPath);
                            startScan = true;
                            break;
                        }
                    }
                    if (startScan)
                    {
                        try
                        {
                            // Stop any running scan first and let it be stopped.
                            while (ScanFile.IsRunning)
                            {
                                ScanFile.StopScan("Timer 30s");
                                System.Threading.Thread.Sleep(1000);
                            }

                            lock (supportedExtensions)
                            {
                                Enterprise.FileUtils.Delete(changeFile);
                                File.WriteAllText(changeFile, "start scan");
                            }
                        }
                        catch { }
                    }

                    foreach (var file in queuedFiles)
                    {
                        // Remove processed queue file.
                        File.Delete(file);
                    }
                }
                catch (System.Exception ex)
                {
                    Enterprise.Diagnostics.Logging.LogError("ChangeQueueMonitor failed with error: " + ex.Message, ex);
                }
            }
        }

        private static System.Timers.Timer _timer = null;
        private static void iTunesWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            try
            {
                Enterprise.Diagnostics.Logging.LogInfo(ClassName, "iTunesWatcher_Changed", "FILE SYSTEM WATCHER DETECTED CHANGE IN: " + e.FullPath + " File: " + e.Name);

                if (Path.GetExtension(e.FullPath).ToLower() == ".xml")
                {
                    Enterprise.Diagnostics.Logging.LogInfo(ClassName, "iTunesWatcher_Changed", "FILE SYSTEM WATCHER DETECTED CHANGE IN: " + e.FullPath);

                    // Stop old.
                    if (_timer != null)
                    {
                        try { _timer.Enabled = false; }
                        catch { }
                        try { _timer.Stop(); }
                        catch { }
                        try { _timer.Dispose(); }
                        catch { }
                        _timer = null;
                    }

                    _timer = new System.Timers.Timer(30 * 1000);
                    _timer.AutoReset = false;
                    _timer.Elapsed += delegate (object timerElapsedSender, System.Timers.ElapsedEventArgs timerElapsedArgs)
                    {
                        try
                        {
                            // Disable timer
                            ((System.Timers.Timer)timerElapsedSender).Enabled = false;

                            // Stop old scan.
                            while (ScanFile.IsRunning)
                            {
                                ScanFile.StopScan("iTunes Timer 30s");
                                System.Threading.Thread.Sleep(1000);
                            }

                            lock(supportedExtensions)
                            {
                                Enterprise.FileUtils.Delete(changeFile);
                                File.WriteAllText(changeFile, "start iTunes scan");
                            }

                        }
                        catch { }
                        finally
                        {
                            var elapsedTimer = (System.Timers.Timer)timerElapsedSender;
                            try { elapsedTimer.Stop(); }
                            catch { }
                            try { elapsedTimer.Dispose(); }
                            catch { }
                            System.Threading.Interlocked.CompareExchange(ref _timer, null, elapsedTimer);
                        }
                    };
                    _timer.Start();
                }
            }
            catch (System.Exception ex)
            {
                Enterprise.Diagnostics.Logging.LogWarn("Failed to start folder monitor timer: " + ex.Message);
            }
        }
    }
}
