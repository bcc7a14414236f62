/*
 * Hosts the configurator's main form. It builds a resizable layout with a navigation rail around
 * the tab pages created in InitializeComponent, loads and stores settings through the page
 * checkboxes, and manages the administrator login and the remote user list. Timers poll the state
 * of the library scan, the database and the preview and ReplayGain workers. BackgroundWorkers do
 * the network and process work off the UI thread and return either a value or an Exception in
 * e.Result, which the matching completion handler turns into control updates. Shared fields such
 * as _wait, dbState, scanIsActive and _checkScanStopWorkerStartCheck carry state from a click
 * handler to its worker and then to the completion handler.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.ServiceModel;
using System.Text.Json;
using System.Drawing;
using Enterprise.Diagnostics;
using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.Client.Shared;
using Syvolio.HomeDJ.Configurator.Controls;
using Syvolio.HomeDJ.Configurator.Wizard;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.HomeDJ.ServiceModel.Exceptions;
using Syvolio.HomeDJ.Firewall;
using Syvolio.HomeDJ.Model.Security;
using Syvolio.HomeDJ.Extensions.Security;
using Privelix.LocalStorage;
using System.Diagnostics;
using JsonSerializer = Syvolio.HomeDJ.ServiceModel.JsonSerializer;

namespace Syvolio.HomeDJ.Configurator
{
    public class MainWindow : Form
    {
        /// <summary>
        /// Copied from the login control by StartUserCheck before _checkUserWorker starts, so
        /// DoWork never reads the control from the worker thread.
        /// </summary>
        string _user;
        /// <summary>
        /// Holds the output of StreamerSettings.EncPassword, not the text typed into the control.
        /// </summary>
        string _pwd;
        /// <summary>
        /// The modal wait form in use. Each operation replaces it with a new one before starting
        /// its worker, and the matching completion handler closes it.
        /// </summary>
        PleaseWaitForm _wait;
        /// <summary>
        /// Set by _checkUserWorker_Complete when validation returns a message, and read by
        /// StartUserCheck after its modal dialog returns.
        /// </summary>
        bool _failed;
        /// <summary>
        /// True only while MainWindow_Load copies stored settings into the checkboxes.
        /// CheckedChanged handlers that test it skip writing those values back.
        /// </summary>
        bool _initializing = false;
        /// <summary>
        /// Cached on the first database status pass and reused after that. Together with
        /// _userNameCfg, it is filled lazily and only once it is non-empty.
        /// </summary>
        string _encUser;
        string _userNameCfg;
        /// <summary>
        /// Song count last returned by the server. It is refreshed at most once every 60 seconds
        /// and shown by _dbStatusWorker_Completed.
        /// </summary>
        int _serverTotalSongs;
        /// <summary>
        /// Result of the last server batch query. Passes inside the same minute read the previous
        /// answer.
        /// </summary>
        bool _batchIsRunning = false;
        /// <summary>
        /// Live status subscriptions for the preview and ReplayGain workers, created when the form
        /// is first shown. They stay null until then.
        /// </summary>
        LiveWorkerSubscription? livePreview;
        LiveWorkerSubscription? liveReplayGain;
        /// <summary>
        /// A 100 ms UI timer that copies the latest live snapshots into the progress rows.
        /// </summary>
        System.Windows.Forms.Timer? liveWorkersTimer;
        /// <summary>
        /// The previous connection state of each subscription. It lets the timer hide a row once
        /// when its feed drops, which leaves that row to the 10-second fallback poll.
        /// </summary>
        bool previewWasConnected;
        bool replayGainWasConnected;
        /// <summary>
        /// Stops RefreshWorkerFallback from starting a second query while one is still waiting on
        /// the thread pool.
        /// </summary>
        bool workerStatusQueryRunning;
        /// <summary>
        /// Scan state used by SetWorkerProgress and ApplyWorkerStatus. While it is true, both
        /// worker progress rows stay hidden.
        /// </summary>
        bool scanIsActive;
        static string ClassName = "MainWindow";

        /// <summary>
        /// The order of these steps matters: the extra tabs must exist before
        /// ConfigureResizableLayout, because that method builds one navigation item per tab page
        /// present at that moment.
        /// </summary>
        public MainWindow()
        {
            // Creates the controls with their fixed pixel layout. ConfigureResizableLayout later
            // moves most of them into tables.
            InitializeComponent();

            // The Maintenance and Database pages are added after the designer pages, so they
            // appear last in the navigation list, with Maintenance before Database.
            TabPage databaseTab = new TabPage("Database");
            databaseTab.Controls.Add(new DatabaseTableViewer());
            TabPage maintenanceTab = new TabPage("Maintenance");
            maintenanceTab.Controls.Add(new DatabaseMaintenancePanel());
            _tabs.TabPages.Add(maintenanceTab);
            _tabs.TabPages.Add(databaseTab);
            ConfigureResizableLayout();
            // Only registers Shown and Disposed handlers. The subscriptions themselves are created
            // once the window appears.
            ConfigureLiveWorkers();
        }

        /// <summary>
        /// Starts at DateTime.MinValue so the first database status pass queries the server at once
        /// instead of waiting 60 seconds.
        /// </summary>
        DateTime _lastTrackCountTime = DateTime.MinValue;

        /// <summary>
        /// The JSON shape stored under configurator/windowplacement. X and Y are offsets from the
        /// working area of the named screen, and Dpi is the scale at save time, which lets OnLoad
        /// rescale the size on a different monitor.
        /// </summary>
        class WindowPlacement
        {
            public string? Screen { get; set; }
            public int X { get; set; }
            public int Y { get; set; }
            public int Width { get; set; }
            public int Height { get; set; }
            public int Dpi { get; set; }
            public bool Maximized { get; set; }
        }

        /// <summary>
        /// A snapshot handed between the UI thread and _dbStatusWorker. The worker changes only
        /// these properties, and _dbStatusWorker_Completed copies them onto the controls on the UI
        /// thread.
        /// </summary>
        class DbState
        {
            public bool IsDbImageVisible { get; set; }
            public bool UseFoldersForTagsEnabled { get; set; }
            public string? StatusText { get; set; }
            public Bitmap? Image { get; set; }
        }

        /// <summary>
        /// Stays null until the first _dbSaveTimerCheck tick, which seeds it from the current
        /// control state.
        /// </summary>
        DbState dbState = null;

        /// <summary>
        /// Sets the direction of _checkScanStopWorker: true waits for a scan to start, false waits
        /// for it to stop. The timeout message also uses it to choose "Start" or "Stop".
        /// </summary>
        bool _checkScanStopWorkerStartCheck = false;
        /// <summary>
        /// The last user list received. Each grid row also keeps its own FriendModel in Tag for
        /// editing.
        /// </summary>
        FriendModel[] _users;

        /// <summary>
        /// The port is saved only when its value is positive, and the login only when both the user
        /// name and the password are non-empty. A scan starts whenever any of the three sections
        /// reports a change, even if nothing was actually saved.
        /// </summary>
        private void SaveChangesAndClose(object sender, EventArgs e)
        {
            if (_folders.IsChanged || _port.IsChanged || _loginTab.IsChanged)
            {
                if (_port.IsChanged && _port.Value > 0)
                {
                    _port.Save();
                }
                if (_loginTab.IsChanged && !string.IsNullOrEmpty(_loginTab.UserName) && !string.IsNullOrEmpty(_loginTab.Password))
                {
                    _loginTab.Save();
                }
                AddRemoveFoldersControl.StartScan(this);
            }
            Close();
        }



        /// <summary>
        /// Raised by the folders control. It keeps exactly one of Start and Stop enabled, to match
        /// the current scan state.
        /// </summary>
        void _folders_ScanCheckTick(object sender, EventArgs e)
        {
            _scanStart.Enabled = !_folders.IsScanning;
            _scanStop.Enabled = _folders.IsScanning;
        }

        /// <summary>
        /// Nothing happens unless the folder list saves. The polling worker is started in "start"
        /// mode before the scan request, so it is already watching when the scan begins.
        /// </summary>
        void _scanStart_Click(object sender, EventArgs e)
        {
            if (_folders.Save())
            {
                _wait = new PleaseWaitForm();
                _checkScanStopWorkerStartCheck = true;
                _checkScanStopWorker.RunWorkerAsync();
                AddRemoveFoldersControl.StartScan(this);
                _scanStart.Enabled = false;
                // The wait dialog appears only if the scan has not started yet.
                // _checkScanStopWorker_Complete closes it once the scan is confirmed running or 60
                // seconds pass.
                if (!ScanFile.IsRunning)
                {
                    _wait.ShowAsDialog("Starting Folder Scan.");
                }
            }
        }

        /// <summary>
        /// Built in ConfigureResizableLayout, which runs in the constructor, so it already exists
        /// when MainWindow_Load calls ShowAvailableUpdate.
        /// </summary>
        TableLayoutPanel _updateCard;

        void _serviceStatusCheck_Tick(object sender, EventArgs e)
        {
           
        }

        /// <summary>
        /// Shows a fixed guidance text about elevated rights, with the exception message used as
        /// the dialog caption.
        /// </summary>
        public static void ShowServiceStartError(IWin32Window window, Exception ex)
        {
            MessageBox.Show(window, "\r\nYou have limited rights to start, stop, install, and uninstall Privelix Server Loader.\r\nYou would have to start Privelix Configurator as 'Run as adminstrator'.\r\nTo start Privelix Configurator in this mode, right mouse click on Privelix icon and from popup menu select: 'Run as adminstrator'.\r\nNow you will be able to Start/Stop/Install/Uninstall Privelix Server Loader\r\n", ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Subscribed only while the security page is selected. Any edit in the login control
        /// enables both Save and Cancel.
        /// </summary>
        void _loginTab_Changed(object sender, EventArgs e)
        {
            _saveUser.Enabled = true;
            _cancelUser.Enabled = true;
        }

        /// <summary>
        /// StartUserCheck blocks until validation finishes. On success the server is stopped
        /// through PortControl.StopServer before the new credentials are saved; on failure the
        /// edits are discarded. Either way both buttons are disabled again.
        /// </summary>
        void _saveUser_Click(object sender, EventArgs e)
        {
            if (StartUserCheck())
            {
                PortControl.StopServer(this);
                _loginTab.Save();
            }
            else
            {
                _loginTab.Discard();
            }
            _saveUser.Enabled = false;
            _cancelUser.Enabled = false;
        }

        void _cancelUser_Click(object sender, EventArgs e)
        {
            _loginTab.Discard();
            _saveUser.Enabled = false;
            _cancelUser.Enabled = false;
        }

        /// <summary>
        /// Leaving the page throws away unsaved edits and unsubscribes, so changes made elsewhere
        /// cannot enable the buttons. ConfigureResizableLayout calls this only on a real change of
        /// page.
        /// </summary>
        void _login_Leave(object sender, EventArgs e)
        {
            _loginTab.Discard();
            _saveUser.Enabled = false;
            _cancelUser.Enabled = false;
            _loginTab.Changed -= new EventHandler(_loginTab_Changed);
        }

        /// <summary>
        /// Paired with _login_Leave, so at most one Changed subscription exists at a time. The
        /// IsBusy check prevents a second RunWorkerAsync call, which a busy BackgroundWorker
        /// rejects.
        /// </summary>
        void _login_Enter(object sender, EventArgs e)
        {
            _saveUser.Enabled = false;
            _cancelUser.Enabled = false;
            _loginTab.Changed += new EventHandler(_loginTab_Changed);
            _usersList.Visible = false;
            _loadingMsg.Visible = true;
            if (!_loadUsersWorker.IsBusy)
                _loadUsersWorker.RunWorkerAsync();
        }


        /// <summary>
        /// The worker is started from the wait form's Shown event, so the modal dialog is already
        /// up before validation runs. ShowAsDialog then blocks here until _checkUserWorker_Complete
        /// closes the form, after which _failed holds the outcome.
        /// </summary>
        bool StartUserCheck()
        {
            _failed = false;
            _user = _loginTab.UserName;
            _pwd = StreamerSettings.EncPassword(_loginTab.Password);
            _wait = new PleaseWaitForm();
            _wait.Shown +=new EventHandler(wait_Shown);
            _wait.Canceled += new EventHandler(_wait_Canceled);
            _wait.ShowAsDialog("Validating Username and Password.");
            return !_failed;
        }

        /// <summary>
        /// Raised when the wait form is cancelled. It only asks the worker to stop, and the
        /// completion handler still runs.
        /// </summary>
        void _wait_Canceled(object sender, EventArgs e)
        {
            _checkUserWorker.CancelAsync();
        }

        void wait_Shown(object sender, EventArgs e)
        {
            _checkUserWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Success is indicated by leaving e.Result null. Any exception is turned into a message
        /// string, which the completion handler shows as the failure reason.
        /// </summary>
        void _checkUserWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                string CheckUserResult = string.Empty;
                Syvolio.HomeDJ.Model.Security.ServerLoginInfo login = new ServerLoginInfo();
                login.init();
                login.UserName = _user;
                login.UserPassword = _pwd;
                login.IpAddress = "";
                login.TcpPort = 0;
                // The MACs list carries a single entry, the stored server ID.
                login.MACs = new string[] { StreamerSettings.ServerID };
                login.SoftVersion = Class1.Version;
                string json = JsonSerializer.Serialize(login);
                string encryptedResult = new Crypto(Class1.Sec1).EncryptToBase64(json);
                // The credential check itself is CheckLogin, called with the same user name,
                // encoded password and version that were set on the object above.
                login.CheckLogin(_user, _pwd, Class1.Version);
            }
            catch (System.ServiceModel.EndpointNotFoundException)
            {
                // A missing endpoint is reported as a connectivity problem rather than as bad
                // credentials.
                e.Result = "Unable to access Privelix authentication server. Please check your Internet connection and Internet proxy settings.";
            }
            catch (Syvolio.HomeDJ.ServiceModel.Exceptions.AuthenticationFailedException ex)
            {
                e.Result = ex.Message;
            }
            catch (Exception ex)
            {
                e.Result = ex.Message;
            }
        }

        /// <summary>
        /// Closing the wait form is what ends the modal wait in StartUserCheck. Any non-null result
        /// marks the attempt as failed and is shown to the user.
        /// </summary>
        void _checkUserWorker_Complete(object sender, RunWorkerCompletedEventArgs e)
        {
            _wait.Close();
            if (e.Result != null)
            {
                _failed = true;
                MessageBox.Show(this, (string)e.Result, "Authentication Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Runs with _initializing set, so the checkbox handlers that test it do not store the
        /// values being loaded here.
        /// </summary>
        void MainWindow_Load(object sender, EventArgs e)
        {
            _initializing = true;
            // The auto-close interval becomes one hour: TimeSpan(1,0,0) is 3,600,000 ms, which
            // replaces the designer value of 600,000.
            _autoCloseTimer.Interval = (int)(new TimeSpan(1, 0, 0)).TotalMilliseconds;
            _autoCloseTimer.Enabled = true;
            Text = Text + " (" + Syvolio.HomeDJ.Configuration.Class1.Version + ")";
            // Hides the update card until backgroundWorker2 reports a newer version.
            ShowAvailableUpdate(null);
            backgroundWorker2.RunWorkerAsync();
            _useFoldersForTags.Checked = StreamerSettings.UseFolderStructureForTags;
            // _isGenPreview and _enableReplayGainScan handlers check only DesignMode. When the
            // stored value differs from the designer default, these two assignments raise
            // CheckedChanged and write the value just read back to StreamerSettings.
            _isGenPreview.Checked = StreamerSettings.GeneratePreviews;
            _artUseWeb.Checked = StreamerSettings.ArtworkWebLookup;
            _enableReplayGainScan.Checked = StreamerSettings.EnableReplayGainScan;
            _monitor.Checked = FolderSettings.IsFolderMonitoringEnabled;
            _initializing = false;
        }

        void _checkConnection_Click(object sender, EventArgs e)
        {
            new CheckConnectionForm().ShowDialog();
        }

        void _connectionCheckControl_Fix(object sender, EventArgs e)
        {
           
        }


        /// <summary>
        /// After the base class raises FormClosed, Environment.Exit ends the whole process,
        /// including any BackgroundWorker or timer still active.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            Environment.Exit(0);
        }

        /// <summary>
        /// The placement is stored only when no FormClosing handler cancelled the close.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (!e.Cancel)
            {
                SaveWindowPlacement();
            }
        }

        /// <summary>
        /// Restores the saved size and position, scaled by the ratio of the current DPI to the
        /// saved DPI. For example, 1000×700 saved at 96 DPI becomes 1500×1050 at 144 DPI, then
        /// clamped to the working area. Missing, unparseable or non-positive data leaves the
        /// default layout in place, and exceptions are only logged.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            try
            {
                string? text = new ConfigurationSettings().ReadValue("configurator", "windowplacement");
                if (string.IsNullOrEmpty(text))
                {
                    return;
                }
                WindowPlacement? saved = System.Text.Json.JsonSerializer.Deserialize<WindowPlacement>(text);
                if (saved is null || saved.Width <= 0 || saved.Height <= 0 || saved.Dpi <= 0)
                {
                    return;
                }

                // Falls back to the screen that currently holds the form when the saved device
                // name no longer matches any screen.
                Rectangle work = (Screen.AllScreens.FirstOrDefault(item => item.DeviceName == saved.Screen)
                                  ?? Screen.FromControl(this)).WorkingArea;
                StartPosition = FormStartPosition.Manual;
                // The form is moved onto the target working area before its DPI is read below.
                Location = work.Location;

                double scale = ConfiguratorTheme.DeviceDpi(this) / (double)saved.Dpi;
                Size windowChrome = Size - ClientSize;
                // The minimum size here is capped at the full working area. Because of this, the
                // width and height clamps below always have min ≤ max.
                MinimumSize = new Size(Math.Min(LayoutUnits(670) + windowChrome.Width, work.Width),
                                       Math.Min(LayoutUnits(430) + windowChrome.Height, work.Height));
                int width = (int)Math.Clamp(saved.Width * scale, MinimumSize.Width, work.Width);
                int height = (int)Math.Clamp(saved.Height * scale, MinimumSize.Height, work.Height);
                // Since width ≤ work.Width, work.Right - width is never below work.Left, so this
                // clamp keeps the whole window inside the working area.
                int left = (int)Math.Clamp(work.Left + saved.X * scale, work.Left, work.Right - width);
                int top = (int)Math.Clamp(work.Top + saved.Y * scale, work.Top, work.Bottom - height);
                Bounds = new Rectangle(left, top, width, height);
                // Maximized is applied after Bounds, so restoring from maximized returns to the
                // saved normal size.
                if (saved.Maximized)
                {
                    WindowState = FormWindowState.Maximized;
                }
            }
            catch (Exception ex)
            {
                Logging.LogWarn("Unable to restore Configurator window size: " + ex.Message);
            }
        }

        /// <summary>
        /// Stores the normal (restored) rectangle even when the window is maximized or minimized,
        /// as an offset from the working area of the screen holding it, together with the DPI used
        /// to rescale it later.
        /// </summary>
        void SaveWindowPlacement()
        {
            try
            {
                // RestoreBounds gives the normal-state rectangle when the window is not in the
                // Normal state, so a maximized window does not store its maximized size.
                Rectangle normal = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
                if (normal.Width <= 0 || normal.Height <= 0)
                {
                    return;
                }
                Screen screen = Screen.FromRectangle(normal);
                WindowPlacement placement = new()
                {
                    Screen = screen.DeviceName,
                    X = normal.X - screen.WorkingArea.X,
                    Y = normal.Y - screen.WorkingArea.Y,
                    Width = normal.Width,
                    Height = normal.Height,
                    Dpi = ConfiguratorTheme.DeviceDpi(this),
                    Maximized = WindowState == FormWindowState.Maximized
                };
                new ConfigurationSettings().WriteValue("configurator", "windowplacement",
                    System.Text.Json.JsonSerializer.Serialize(placement));
            }
            catch (Exception ex)
            {
                Logging.LogWarn("Unable to save Configurator window size: " + ex.Message);
            }
        }


        /// <summary>
        /// Saves the folders first and stops if that fails. It then saves the port and login under
        /// the same rules as the close handlers, reopens the firewall port when the port changed,
        /// and finally starts a scan when folders changed and at least one is configured.
        /// </summary>
        void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            if (_folders.IsChanged || _port.IsChanged || _loginTab.IsChanged)
            {
                if (!_folders.Save())
                {
                    return;
                }
                var ruleId = string.Empty;
                if (_port.IsChanged && _port.Value > 0)
                {
                    _port.Save();
                }
                if (_loginTab.IsChanged && !string.IsNullOrEmpty(_loginTab.UserName) && !string.IsNullOrEmpty(_loginTab.Password))
                {
                    _loginTab.Save();
                }
                if (_port.IsChanged && _port.Value > 0)
                {
                    // The port is closed before being reopened. OpenWinFirewallPort fills ruleId,
                    // and the router call then receives that id.
                    FirewallUtils.ClosePort(_port.Value);
                    try
                    {
                        FirewallUtils.OpenWinFirewallPort(_port.Value, ref ruleId, "Closing Config");
                        FirewallUtils.OpenRouterFirewallPort(_port.Value, ruleId, "Closing Config");
                    }
                    catch (Exception ex)
                    {
                        Logging.LogError(ex.Message, ex);
                    }
                }
                if (_folders.IsChanged && _folders.Count > 0)
                {
                    AddRemoveFoldersControl.StartScan(this);
                }
            }
        }

        /// <summary>
        /// Closing here leads to OnFormClosed, which exits the process.
        /// </summary>
        void backgroundWorker1_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Exits the application when the interval set in MainWindow_Load elapses, unless in the
        /// designer.
        /// </summary>
        void _autoCloseTimer_Tick(object? sender, EventArgs e)
        {
            if (DesignMode)
            {
                return;
            }
            Application.Exit();
        }

        /// <summary>
        /// Same save rules as SaveChangesAndClose, but no scan is started.
        /// </summary>
        void _close_Click(object sender, EventArgs e)
        {
            if (_folders.IsChanged || _port.IsChanged || _loginTab.IsChanged)
            {
                if (_port.IsChanged && _port.Value > 0)
                {
                    _port.Save();
                }
                if (_loginTab.IsChanged && !string.IsNullOrEmpty(_loginTab.UserName) && !string.IsNullOrEmpty(_loginTab.Password))
                {
                    _loginTab.Save();
                }
            }
            Close();
        }

        /// <summary>
        /// The result is either the published version string or the Exception. The completion
        /// handler tells them apart by type.
        /// </summary>
        void backgroundWorker2_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {

                _connectionCheckControl.CheckConnection();

                var version = HSrvClient.getLatestVersion();
                Logging.LogInfo(ClassName, "backgroundWorker2_DoWork", $"Published version: {version}. Current Version: {Class1.Version}");
                e.Result = version;
            }
            catch (Exception ex)
            {
                e.Result = ex;
            }
        }

        /// <summary>
        /// The card is hidden first and shown again only for a non-blank version different from the
        /// current one. For example, published "5.2" with current "5.1" shows the card and the
        /// one-time notice. The comparison uses the untrimmed text, while the display and the
        /// notice use the trimmed text.
        /// </summary>
        void backgroundWorker2_Complete(object sender, RunWorkerCompletedEventArgs e)
        {
            ShowAvailableUpdate(null);

            if (e.Result is not Exception)
            {
                var version = e.Result as string;
                if (!string.IsNullOrWhiteSpace(version) && version != Syvolio.HomeDJ.Configuration.Class1.Version)
                {
                    ShowAvailableUpdate(version);
                    NotifyAvailableUpdate(version.Trim());
                }
            }
            else
            {
                Exception ex = e.Result as Exception;
                Logging.LogError(ex.Message, ex);
            }
        }

        /// <summary>
        /// Shows the notice only once per version. The last notified version is compared ordinally
        /// and recorded only after the dialog is dismissed, so a failure before that point lets the
        /// notice appear again next time.
        /// </summary>
        private void NotifyAvailableUpdate(string version)
        {
            try
            {
                ConfigurationSettings settings = new ConfigurationSettings();
                if (string.Equals(settings.ReadValue("configurator", "lastnotifiedversion"), version, StringComparison.Ordinal))
                {
                    return;
                }

                MessageBox.Show(this, "Privelix HomeServer version " + version + " is available.\r\n\r\nUse the update panel below Database to download it.",
                    "Privelix update available", MessageBoxButtons.OK, MessageBoxIcon.Information);
                settings.WriteValue("configurator", "lastnotifiedversion", version);
            }
            catch (Exception ex)
            {
                Logging.LogWarn("Unable to record or display the HomeServer update notice: " + ex.Message);
            }
        }

        /// <summary>
        /// True when at least one process with that name exists. Every Process object returned is
        /// disposed in the finally block, including when the array is read successfully.
        /// </summary>
        private static bool IsWorkerProcessRunning(string processName)
        {
            Process[] processes = Process.GetProcessesByName(processName);
            try
            {
                return processes.Length > 0;
            }
            finally
            {
                foreach (Process process in processes)
                {
                    process.Dispose();
                }
            }
        }

        private static bool IsPreviewProcessRunning()
        {
            return IsWorkerProcessRunning("Syvolio.HomeDJ.Preview");
        }

        private static bool IsReplayGainProcessRunning()
        {
            return IsWorkerProcessRunning("Syvolio.HomeDJ.ReplayGain");
        }

        /// <summary>
        /// Returns 100 whenever previews are not being generated, or when no progress value is
        /// stored. The progress text holds "total current" separated by a space, so "200 50" gives
        /// 50*100/200 = 25. Multiplying in long keeps large counts from overflowing.
        /// </summary>
        private int GetPreviewProgressPct()
        {
            // Up to ten attempts 500 ms apart (about five seconds) when reading or parsing throws.
            // If every attempt fails, it returns 100.
            for (int attempt = 0; attempt < 10; attempt++)
            {
                try
                {
                    string state = ScannerStore.Setting("preview_worker_state") ?? "";
                    if (state != "Generating previews")
                    {
                        return 100;
                    }

                    string progress = ScannerStore.Setting("preview_progress") ?? "";
                    if (!string.IsNullOrEmpty(progress))
                    {
                        string[] parts = progress.Split(' ');
                        int total = int.Parse(parts[0]);
                        int current = int.Parse(parts[1]);
                        return total > 0 ? Math.Clamp((int)(current * 100L / total), 0, 100) : 0;
                    }

                    return 100;
                }
                catch
                {
                    Thread.Sleep(500);
                }
            }

            return 100;
        }

        /// <summary>
        /// Sets the interval back to 10 seconds on every tick. The actual work happens in
        /// RefreshWorkerFallback, which returns at once while both live feeds are connected.
        /// </summary>
        private async void _previewCheck_Tick(object sender, EventArgs e)
        {
            if (DesignMode) return;

            _previewCheck.Interval = 10000;
            await RefreshWorkerFallback();
        }

        /// <summary>
        /// Runs every 2 seconds (designer interval). The first tick captures the current control
        /// state into dbState on the UI thread; after that the worker is started only when idle, so
        /// passes never overlap on dbState.
        /// </summary>
        private void _dbSaveTimerCheck_Tick(object sender, EventArgs e)
        {
            if (DesignMode) return;

            try
            {
                if (dbState == null)
                {
                    dbState = new DbState();
                    dbState.IsDbImageVisible = _dbImage.Visible;
                    dbState.StatusText = _dbStatus.Text;
                    dbState.UseFoldersForTagsEnabled = _useFoldersForTags.Enabled;
                }
                if (!_dbStatusWorker.IsBusy)
                    _dbStatusWorker.RunWorkerAsync();
            }
            catch (Exception ex)
            {

                Logging.LogError(ex.Message, ex);
            }
        }

        /// <summary>
        /// The checkbox is disabled right after a change. The next _dbStatusWorker_Completed sets
        /// it back from the database-save process check.
        /// </summary>
        private void _useFoldersForTags_CheckedChanged(object sender, EventArgs e)
        {
            if (_initializing)
                return;

            _useFoldersForTags.Enabled = false;
            StreamerSettings.UseFolderStructureForTags = _useFoldersForTags.Checked;
            MessageBox.Show("Start a library scan to apply this change.");
        }

        /// <summary>
        /// Prefers the live scan status from syncStatusControl1 and uses ScanFile.IsRunning
        /// otherwise. While a scan runs, both worker progress rows are hidden by passing -1.
        /// </summary>
        private void _libscanTimerCheck_Tick(object sender, EventArgs e)
        {
            if (DesignMode) return;
            scanIsActive = syncStatusControl1.HasLiveStatus ? syncStatusControl1.IsLiveScanRunning : ScanFile.IsRunning;
            _scanMessage.Visible = scanIsActive;
            progressBar1.Visible = _scanMessage.Visible;
            _stopScan.Visible = _scanMessage.Visible;
            if (scanIsActive)
            {
                SetWorkerProgress(true, -1);
                SetWorkerProgress(false, -1);
            }
        }

        /// <summary>
        /// Wired to both the footer Stop button and the folders page Stop Scan button. The polling
        /// worker starts in "stop" mode before the stop request, and the wait dialog appears only
        /// if the scan is still running.
        /// </summary>
        private void _stopScan_Click(object sender, EventArgs e)
        {
            _wait = new PleaseWaitForm();
            LibscanLogger.LogInfo($"Stopping libscan by stop scan button 2");
            _checkScanStopWorkerStartCheck = false;
            _checkScanStopWorker.RunWorkerAsync();
            ScanFile.StopScan(nameof(_stopScan_Click));
            if (ScanFile.IsRunning)
            {
                _wait.ShowAsDialog("Stopping Folder Scan.");
            }
        }

        private void _isGenPreview_CheckedChanged(object sender, EventArgs e)
        {
            if (DesignMode) return;
            StreamerSettings.GeneratePreviews = _isGenPreview.Checked;
        }

        private void _artUseWeb_CheckedChanged(object sender, EventArgs e)
        {
            if (_initializing)
            {
                return;
            }

            StreamerSettings.ArtworkWebLookup = _artUseWeb.Checked;
        }

        /// <summary>
        /// Polls once per second for up to 60 seconds, checking first after a one-second sleep. In
        /// start mode it asks for a library scan again each second until one is running; in stop
        /// mode it asks for a stop again each second until none is running. It returns true on
        /// success and false on timeout.
        /// </summary>
        private void _checkScanStopWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            for (int x = 0; x < 60; x++)
            {
                Thread.Sleep(1000);
                if (_checkScanStopWorkerStartCheck)
                {
                    if (ScanFile.IsRunning)
                    {
                        e.Result = true;
                        return;
                    }
                    ScanFile.StartLibraryScan();
                }
                else
                {
                    if (!ScanFile.IsRunning)
                    {
                        e.Result = true;
                        return;
                    }
                    ScanFile.StopScan(nameof(_checkScanStopWorker_DoWork));
                }
            }
            e.Result = false;
        }

        /// <summary>
        /// The footer is set from the actual scan state rather than from the request. A timeout
        /// shows a message whose verb follows _checkScanStopWorkerStartCheck.
        /// </summary>
        private void _checkScanStopWorker_Complete(object sender, RunWorkerCompletedEventArgs e)
        {
            if (_wait != null)
            {
                _wait.Close();
                _wait = null;
            }
            _scanMessage.Visible = ScanFile.IsRunning;
            progressBar1.Visible = _scanMessage.Visible;
            _stopScan.Visible = _scanMessage.Visible;
            if (!((bool)e.Result))
            {
                MessageBox.Show(this, "Timed out while trying to " + (_checkScanStopWorkerStartCheck ? "Start" : "Stop") + " Folder Scan.\r\nPlease try this operation again.", "Timeout", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void _enableReplayGainScan_CheckedChanged(object sender, EventArgs e)
        {
            if (DesignMode) return;
            StreamerSettings.EnableReplayGainScan = _enableReplayGainScan.Checked;
        }
        /// <summary>
        /// Produces either the decoded FriendModel array or an Exception. An empty token, or a
        /// blank or "ERROR" reply (trimmed, any case), raises a specific exception type that passes
        /// through unchanged; anything else is wrapped with a "Failed to retrieve user list"
        /// prefix.
        /// </summary>
        private void _loadUsersWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                Guid userToken = StreamerSettings.Token;
                if (userToken == Guid.Empty)
                {
                    throw new InvalidTokenException();
                }

                string encryptedResult = HSrvClient.getUsers(userToken);

                if (string.IsNullOrWhiteSpace(encryptedResult) ||
                    string.Equals(encryptedResult.Trim(), "ERROR", StringComparison.OrdinalIgnoreCase))
                {
                    throw new ServiceReturnedErrorException("The server could not retrieve the user list.");
                }

                // The reply is Base64 text decrypted with Class1.Sec1, and the resulting JSON is
                // deserialized into the array.
                string json = new Crypto(Class1.Sec1).DecryptFromBase64(encryptedResult);
                e.Result = JsonSerializer.Deserialize<FriendModel[]>(json);
            }
            catch (InvalidTokenException ex)
            {
                Logging.LogError(ex.Message, ex);
                e.Result = ex;
            }
            catch (ServiceReturnedErrorException ex)
            {
                Logging.LogError(ex.Message, ex);
                e.Result = ex;
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message, ex);
                e.Result = new Exception("Failed to retrieve user list: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Restores the grid's visibility in both outcomes. On error the previous rows stay and a
        /// message is shown; otherwise the grid is rebuilt, sorted by user name and left with no
        /// selection.
        /// </summary>
        private void _loadUsersWorker_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            _usersList.Visible = true;
            _loadingMsg.Visible = false;
            var err = e.Result as Exception;
            if (err != null)
            {
                MessageBox.Show(err.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                _usersList.Rows.Clear();

                _users = e.Result as FriendModel[];
                if (_users != null)
                {
                    foreach (FriendModel user in _users)
                    {
                        // The values are added in the same order as the columns created in
                        // ConfigureSecurityPage, with the dates converted to local time. Tag keeps
                        // the model so a double-click can get it back.
                        int row = _usersList.Rows.Add(user.UserName, user.Created.ToLocalTime(), user.IsFullDownload, user.LastSignIn.ToLocalTime(), user.IsOnline);
                        _usersList.Rows[row].Tag = user;
                    }
                }

                _usersList.Sort(_usersList.Columns[0], System.ComponentModel.ListSortDirection.Ascending);
                _usersList.ClearSelection();
            }
        }

        /// <summary>
        /// Ignores double-clicks on the header row (RowIndex -1). In the edit dialog, OK means
        /// update and Abort means delete, and any other result does nothing.
        /// </summary>
        private void _usersList_DoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0)
            {
                FriendModel user = _usersList.Rows[e.RowIndex].Tag as FriendModel;
                if (user != null)
                {
                    EditUserForm f = new EditUserForm();
                    f.SetUser(user);
                    var ret = f.ShowDialog(this);
                    if (ret == System.Windows.Forms.DialogResult.OK)
                    {
                        updateUser(user);
                    }
                    else if (ret == DialogResult.Abort)
                    {
                        deleteUser(user);
                    }
                }
            }
        }

        /// <summary>
        /// The wait form is assigned before the worker starts, so the completion handler closes
        /// this form. ShowAsDialog then blocks until it does.
        /// </summary>
        private void deleteUser(FriendModel user)
        {
            _wait = new PleaseWaitForm();
            _deleteUserWorker.RunWorkerAsync(user);
            _wait.ShowAsDialog("Deleting user.");
        }

        private void updateUser(FriendModel user)
        {
            _wait = new PleaseWaitForm();
            _updateUserWorker.RunWorkerAsync(user);
            _wait.ShowAsDialog("Updating user permissions.");
        }

        /// <summary>
        /// Sends the whole edited model as JSON encrypted with Class1.Sec2, together with the
        /// stored token. Only a null reply or exactly "ERROR" counts as failure here, with no
        /// trimming or case folding. A missing argument returns with a null result, which the
        /// completion handler treats as success.
        /// </summary>
        private void _updateUserWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                FriendModel user = e.Argument as FriendModel;
                if (user == null)
                {
                    return;
                }

                string json = JsonSerializer.Serialize(user);
                string encryptedResult = new Crypto(Class1.Sec2).EncryptToBase64(json);
                string result = HSrvClient.updateUser(StreamerSettings.Token, encryptedResult);
                if (result == null || result == "ERROR")
                {
                    throw new ServiceReturnedErrorException("Failed to update user.");
                }
            }
            catch (InvalidTokenException ex)
            {
                Logging.LogError(ex.Message, ex);
                e.Result = ex;
            }
            catch (ServiceReturnedErrorException ex)
            {
                Logging.LogError(ex.Message, ex);
                e.Result = ex;
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message, ex);
                e.Result = new Exception("Failed to update user.", ex);
            }
        }

        /// <summary>
        /// On success, reloads the user list and calls PortControl.StopServer.
        /// </summary>
        private void _updateUserWorker_Complete(object sender, RunWorkerCompletedEventArgs e)
        {
            _wait.Close();
            var err = e.Result as Exception;
            if (err != null)
            {
                MessageBox.Show(err.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                _usersList.Visible = false;
                _loadingMsg.Visible = true;
                _loadUsersWorker.RunWorkerAsync();
                PortControl.StopServer(this);
            }
        }

        /// <summary>
        /// Mirrors _updateUserWorker_DoWork, but calls deleteUser with the encrypted model.
        /// </summary>
        private void _deleteUserWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                FriendModel user = e.Argument as FriendModel;
                if (user == null)
                {
                    return;
                }

                string json = JsonSerializer.Serialize(user);
                string encryptedResult = new Crypto(Class1.Sec2).EncryptToBase64(json);
                string result = HSrvClient.deleteUser(StreamerSettings.Token, encryptedResult);
                if (result == null || result == "ERROR")
                {
                    throw new ServiceReturnedErrorException("Failed to delete user.");
                }
            }
            catch (InvalidTokenException ex)
            {
                Logging.LogError(ex.Message, ex);
                e.Result = ex;
            }
            catch (ServiceReturnedErrorException ex)
            {
                Logging.LogError(ex.Message, ex);
                e.Result = ex;
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message, ex);
                e.Result = new Exception("Failed to delete user.", ex);
            }
        }

        /// <summary>
        /// Same completion steps as an update: show the error, or reload the list and call
        /// PortControl.StopServer.
        /// </summary>
        private void _deleteUserWorker_Complete(object sender, RunWorkerCompletedEventArgs e)
        {
            _wait.Close();
            var err = e.Result as Exception;
            if (err != null)
            {
                MessageBox.Show(err.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                _usersList.Visible = false;
                _loadingMsg.Visible = true;
                _loadUsersWorker.RunWorkerAsync();
                PortControl.StopServer(this);
            }
        }

        /// <summary>
        /// Reruns the scan-timer logic first, so the footer visibility follows the new status. A
        /// total of 0 switches to a marquee bar. Otherwise the value is clamped, so 450 done out of
        /// 400 displays as 400.
        /// </summary>
        private void syncStatusControl1_StatusChanged(object sender, EventArgs e)
        {
            _libscanTimerCheck_Tick(sender, e);
            int total = syncStatusControl1._total;
            if (total == 0)
            {
                progressBar1.Style = ProgressBarStyle.Marquee;
                return;
            }

            progressBar1.Style = ProgressBarStyle.Continuous;
            progressBar1.Maximum = total;
            progressBar1.Value = Math.Clamp(syncStatusControl1._current, 0, total);
        }

        /// <summary>
        /// Runs off the UI thread and works only on dbState and the server fields. While the
        /// database-save process runs, the tags checkbox is disabled and the status image is shown.
        /// When that process is not running, the image is hidden unless a server batch is active.
        /// Every 60 seconds it also refreshes the batch flag and the song count.
        /// </summary>
        private void _dbStatusWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // A running DbSave process disables the tags checkbox for this pass.
                bool dbSaveIsRunning = IsWorkerProcessRunning("Syvolio.HomeDJ.DbSave");
                dbState.UseFoldersForTagsEnabled = !dbSaveIsRunning;
                if (dbState.UseFoldersForTagsEnabled)
                {
                    if (dbState.IsDbImageVisible)
                    {
                        if (!_batchIsRunning)
                        {
                            dbState.IsDbImageVisible = false;
                        }
                    }
                }
                else
                {
                    if (!dbState.IsDbImageVisible)
                    {
                        dbState.IsDbImageVisible = true;
                    }

                    if (!_batchIsRunning)
                    {
                        // Starts with "Compressing" when no status text is held yet.
                        if (string.IsNullOrEmpty(dbState.StatusText))
                        {
                            dbState.StatusText = "Compressing";
                            dbState.Image = Syvolio.HomeDJ.Configurator.Properties.Resources.box_download;
                        }
                        if (!string.IsNullOrEmpty(dbState.StatusText))
                        {
                            if (_serverTotalSongs > 0)
                            {
                                try
                                {
                                    // A numeric sync_status shows "Compressing" once the server
                                    // count has reached that number. Non-numeric text is shown
                                    // as-is with the commit image. Errors reading the setting
                                    // leave the status unchanged.
                                    var progress = ScannerStore.Setting("sync_status");
                                    var numTotal = 0;
                                    if (int.TryParse(progress, out numTotal))
                                    {
                                        if (_serverTotalSongs >= numTotal)
                                        {
                                            dbState.StatusText = "Compressing";
                                        }

                                    }
                                    else
                                    {
                                        dbState.StatusText = progress;
                                        dbState.Image = Syvolio.HomeDJ.Configurator.Properties.Resources.db_comit;
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
                // The timestamp is updated even when the queries throw, so a failing server is
                // retried once a minute rather than on every 2-second tick.
                if ((DateTime.Now - _lastTrackCountTime).TotalSeconds > 60)
                {
                    try
                    {
                        if (string.IsNullOrEmpty(_userNameCfg))
                        {
                            _userNameCfg = Syvolio.HomeDJ.Configuration.StreamerSettings.UserName;
                        }
                        if (string.IsNullOrEmpty(_encUser))
                        {
                            _encUser = new Crypto(Syvolio.HomeDJ.Configuration.Class1.Sec2).EncryptToBase64(_userNameCfg);
                        }

                        _batchIsRunning = HSrvClient.isBatchRunning(null);
                        if (_batchIsRunning)
                        {
                            if (!dbState.IsDbImageVisible)
                            {
                                dbState.IsDbImageVisible = true;
                            }

                            // The image is assigned again only when the status is not already
                            // "Updating".
                            if (string.IsNullOrEmpty(dbState.StatusText) || dbState.StatusText != "Updating")
                            {
                                dbState.StatusText = "Updating";
                                dbState.Image = Syvolio.HomeDJ.Configurator.Properties.Resources.db_update;
                            }
                        }

                        this._serverTotalSongs = HSrvClient.getSongCount(this._encUser);

                    }
                    catch (Exception ex2)
                    {
                        Logging.LogError(ex2.Message, ex2);
                    }
                    this._lastTrackCountTime = DateTime.Now;
                }

            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message, ex);
            }

        }

        /// <summary>
        /// Applies the snapshot on the UI thread. The status label follows the image's visibility,
        /// and a null image keeps the one already displayed.
        /// </summary>
        private void _dbStatusWorker_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            _useFoldersForTags.Enabled = dbState.UseFoldersForTagsEnabled;
            _dbImage.Visible = dbState.IsDbImageVisible;
            _dbStatus.Visible = dbState.IsDbImageVisible;
            if (dbState.IsDbImageVisible)
            {
                if (dbState.Image != null)
                {
                    _dbImage.Image = dbState.Image;
                }
                _dbStatus.Text = dbState.StatusText;
            }
            _totalSongs.Text = this._serverTotalSongs.ToString();
        }

        /// <summary>
        /// Outside initialization, stores the monitoring choice and calls PortControl.StopServer.
        /// </summary>
        private void _monitor_CheckedChanged(object sender, EventArgs e)
        {
            if (!_initializing)
            {
                FolderSettings.IsFolderMonitoringEnabled = _monitor.Checked;
                PortControl.StopServer(this);
            }
        }

        /// <summary>
        /// Builds the download page address from a host constant and opens it with shell execute,
        /// which hands it to the default browser.
        /// </summary>
        private void _newVersionDownloadLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start(new ProcessStartInfo("http://" + Client.UnEncrypted.RequestUrls.WWW_HOST + "/Download.aspx")
            {
                UseShellExecute = true
            });
        }

        /// <summary>
        /// A null or blank version hides both the card and the link. Otherwise the link shows the
        /// trimmed version on its first line.
        /// </summary>
        private void ShowAvailableUpdate(string? version)
        {
            bool available = !string.IsNullOrWhiteSpace(version);
            _newVersionDownloadLink.Text = available ? "Version " + version!.Trim() + "\r\nDownload ↗" : string.Empty;
            _newVersionDownloadLink.Visible = available;
            _updateCard.Visible = available;
        }

        /// <summary>
        /// Converts 96-DPI design units into device pixels. At 144 DPI, 670 becomes 1005.
        /// Math.Round rounds halves to even, so 3 at 120 DPI gives 3.75 → 4 and 6 gives 7.5 → 8.
        /// </summary>
        int LayoutUnits(int value)
        {
            return (int)Math.Round(value * ConfiguratorTheme.DeviceDpi(this) / 96.0);
        }

        /// <summary>
        /// Creates a single-column, fill-docked table with one row per given style, adds it to the
        /// page and brings it to the front of the page's z-order.
        /// </summary>
        TableLayoutPanel PageLayout(TabPage page, params RowStyle[] rows)
        {
            TableLayoutPanel layout = new()
            {
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = rows.Length,
                Padding = new Padding(LayoutUnits(6)),
                AutoScroll = true,
                Margin = Padding.Empty
            };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            foreach (RowStyle row in rows)
            {
                layout.RowStyles.Add(row);
            }
            page.Controls.Add(layout);
            layout.BringToFront();
            return layout;
        }

        /// <summary>
        /// Adding the control to the table moves it out of its designer parent, since a control has
        /// only one parent.
        /// </summary>
        void FillCell(TableLayoutPanel layout, Control control, int row, int column = 0)
        {
            control.Dock = DockStyle.Fill;
            control.Margin = new Padding(LayoutUnits(3));
            layout.Controls.Add(control, column, row);
        }

        RowStyle FixedRow(int height)
        {
            return new RowStyle(SizeType.Absolute, LayoutUnits(height));
        }

        /// <summary>
        /// Replaces the fixed designer layout with a two-column shell: a navigation rail and the
        /// page deck on top, and a footer spanning both columns below. The tab headers are hidden
        /// and the selection is driven from the rail. At the end, each page is laid out, and a
        /// minimum and initial size fitted to the current screen are set.
        /// </summary>
        void ConfigureResizableLayout()
        {
            // The working area is read once here to cap the minimum and initial sizes.
            Rectangle work = Screen.FromControl(this).WorkingArea;
            SuspendLayout();
            Padding = new Padding(LayoutUnits(8));
            FormBorderStyle = FormBorderStyle.Sizable;
            MaximizeBox = true;
            SizeGripStyle = SizeGripStyle.Show;
            DoubleBuffered = true;

            TableLayoutPanel shell = new()
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 2,
                Margin = Padding.Empty
            };
            // The rail column is fixed at 144 units, and the page deck takes the remaining width.
            // The footer row height is set later by FitFooter.
            shell.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, LayoutUnits(144)));
            shell.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            shell.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            shell.RowStyles.Add(FixedRow(52));

            ListBox navigation = new()
            {
                Name = "PageNavigation",
                Dock = DockStyle.Fill,
                BorderStyle = BorderStyle.None,
                BackColor = SystemColors.Window,
                ForeColor = Color.FromArgb(0, 70, 140),
                DrawMode = DrawMode.OwnerDrawFixed,
                ItemHeight = LayoutUnits(30),
                IntegralHeight = false,
                Margin = new Padding(0, 0, LayoutUnits(8), 0),
                AccessibleName = "Configuration pages"
            };
            // Skips index -1, which occurs for an empty list. In high-contrast mode the system
            // colors from the event are used instead of the theme colors.
            navigation.DrawItem += (object sender, DrawItemEventArgs args) =>
            {
                if (args.Index < 0)
                {
                    return;
                }
                bool selected = (args.State & DrawItemState.Selected) != 0;
                Color background = SystemInformation.HighContrast ? args.BackColor
                    : selected ? ConfiguratorTheme.Elevated : ConfiguratorTheme.Background;
                Color foreground = SystemInformation.HighContrast ? args.ForeColor
                    : selected ? ConfiguratorTheme.Accent : ConfiguratorTheme.Muted;
                using (SolidBrush fill = new(background))
                {
                    args.Graphics.FillRectangle(fill, args.Bounds);
                }
                TextRenderer.DrawText(args.Graphics, navigation.Items[args.Index].ToString(),
                    navigation.Font, Rectangle.Inflate(args.Bounds, -LayoutUnits(8), 0), foreground,
                    TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                args.DrawFocusRectangle();
            };
            // Items are taken from the tab page texts present now, so the navigation index equals
            // the tab index.
            foreach (TabPage page in _tabs.TabPages)
            {
                navigation.Items.Add(page.Text);
            }
            // Selecting a rail item selects the same tab, and tab changes made elsewhere move the
            // rail selection back.
            navigation.SelectedIndexChanged += (object sender, EventArgs e) =>
            {
                if (navigation.SelectedIndex >= 0)
                {
                    _tabs.SelectedIndex = navigation.SelectedIndex;
                }
            };
            _tabs.SelectedIndexChanged += (object sender, EventArgs e) => navigation.SelectedIndex = _tabs.SelectedIndex;
            // The designer's Enter and Leave wiring is replaced by the selection handler below.
            // securitySelected remembers the last state, so _login_Enter and _login_Leave run only
            // when the security page actually gains or loses selection.
            _securityTab.Enter -= _login_Enter;
            _securityTab.Leave -= _login_Leave;
            bool securitySelected = false;
            _tabs.SelectedIndexChanged += (object sender, EventArgs e) =>
            {
                bool selected = _tabs.SelectedTab == _securityTab;
                if (selected == securitySelected)
                {
                    return;
                }
                securitySelected = selected;
                if (selected)
                {
                    _login_Enter(_securityTab, EventArgs.Empty);
                }
                else
                {
                    _login_Leave(_securityTab, EventArgs.Empty);
                }
            };
            _tabs.Margin = Padding.Empty;

            // Stays null until the Shown handler accepts a link, so the opener below does nothing
            // until then.
            string? webUrl = null;
            LinkLabel web = new LinkLabel
            {
                Name = "MyPrivelixLink",
                Text = string.Empty,
                AutoSize = true,
                Dock = DockStyle.Fill,
                Margin = Padding.Empty,
                LinkBehavior = LinkBehavior.HoverUnderline,
                UseMnemonic = false,
                Font = new Font(Font, FontStyle.Bold),
                AccessibleName = "Access your music from MyPrivelix on the web"
            };
            MyPrivelixDeckIcon deck = new()
            {
                Size = new Size(LayoutUnits(80), LayoutUnits(42)),
                Margin = new Padding(0, 0, 0, LayoutUnits(6)),
                Cursor = Cursors.Hand,
                TabStop = false
            };
            // Remains hidden unless the client settings supply both a title and a usable address.
            TableLayoutPanel webCard = new TableLayoutPanel
            {
                Name = "MyPrivelixCard",
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 2,
                Visible = false,
                Margin = new Padding(LayoutUnits(8)),
                Padding = new Padding(LayoutUnits(8))
            };
            webCard.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            webCard.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            webCard.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            webCard.Controls.Add(deck, 0, 0);
            webCard.Controls.Add(web, 0, 1);
            // Client settings are read on the thread pool. After the await, the code continues on
            // the UI thread and returns if the form is already going away. Only absolute http or
            // https addresses with a non-blank title make the card visible, and failures are only
            // logged.
            Shown += async (object sender, EventArgs e) =>
            {
                try
                {
                    (string title, string url) settings = await Task.Run(() =>
                    {
                        ClientSettings current = ClientSettings.Current;
                        return (current.MyPrivelixUrlTitle, current.MyPrivelixUrl);
                    });
                    if (IsDisposed || Disposing)
                    {
                        return;
                    }
                    if (!string.IsNullOrWhiteSpace(settings.title)
                        && Uri.TryCreate(settings.url?.Trim(), UriKind.Absolute, out Uri target)
                        && (target.Scheme == Uri.UriSchemeHttps || target.Scheme == Uri.UriSchemeHttp))
                    {
                        webUrl = target.AbsoluteUri;
                        web.Text = settings.title.Trim() + " ↗";
                        web.AccessibleName = settings.title.Trim();
                        web.AccessibleDescription = webUrl;
                        webCard.Visible = true;
                    }
                }
                catch (Exception ex)
                {
                    Logging.LogWarn("Unable to load MyPrivelix link settings: " + ex.Message);
                }
            };
            // Opens the accepted address with the shell. If that fails, the address is shown in a
            // message so the user can visit it manually.
            void OpenMyPrivelix()
            {
                if (string.IsNullOrEmpty(webUrl))
                {
                    return;
                }
                try
                {
                    Process.Start(new ProcessStartInfo(webUrl) { UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, "Unable to open your web browser. Visit " + webUrl + "\r\n\r\n" + ex.Message,
                        "MyPrivelix", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            web.LinkClicked += (object sender, LinkLabelLinkClickedEventArgs e) => OpenMyPrivelix();
            deck.Click += (object sender, EventArgs e) => OpenMyPrivelix();

            // Stays hidden until ShowAvailableUpdate receives a version.
            _updateCard = new TableLayoutPanel
            {
                Name = "UpdateAvailableCard",
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 2,
                Visible = false,
                Margin = new Padding(LayoutUnits(8)),
                Padding = new Padding(LayoutUnits(8)),
                AccessibleName = "HomeServer update available"
            };
            _updateCard.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            _updateCard.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            _updateCard.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            Label updateTitle = new()
            {
                Text = "Update available",
                AutoSize = true,
                Dock = DockStyle.Fill,
                Font = new Font(Font, FontStyle.Bold),
                Margin = new Padding(0, 0, 0, LayoutUnits(6))
            };
            // The designer's download link is moved into the card's second row.
            _newVersionDownloadLink.Dock = DockStyle.Fill;
            _newVersionDownloadLink.Margin = Padding.Empty;
            _newVersionDownloadLink.LinkBehavior = LinkBehavior.HoverUnderline;
            _newVersionDownloadLink.UseMnemonic = false;
            _updateCard.Controls.Add(updateTitle, 0, 0);
            _updateCard.Controls.Add(_newVersionDownloadLink, 0, 1);
            // Keeps both labels wrapping inside the card. The wrap width is the client width minus
            // the horizontal padding, at least 1: 200 px with 8 px padding on each side gives 184.
            // MaximumSize is reassigned only when the width changes, which avoids extra layout
            // passes.
            _updateCard.SizeChanged += (object sender, EventArgs e) =>
            {
                int wrapWidth = Math.Max(1, _updateCard.ClientSize.Width - _updateCard.Padding.Horizontal);
                if (updateTitle.MaximumSize.Width != wrapWidth)
                {
                    updateTitle.MaximumSize = new Size(wrapWidth, 0);
                    _newVersionDownloadLink.MaximumSize = new Size(wrapWidth, 0);
                }
            };

            TableLayoutPanel rail = new()
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                ColumnCount = 1,
                RowCount = 2,
                Margin = Padding.Empty
            };
            rail.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            // Fixed to the full list height, so the list never scrolls by itself. At 96 DPI, 8
            // pages × 30 px = 240 px.
            rail.RowStyles.Add(new RowStyle(SizeType.Absolute, navigation.Items.Count * navigation.ItemHeight));
            rail.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            rail.Controls.Add(navigation, 0, 0);
            rail.Controls.Add(_updateCard, 0, 1);
            // Scrolls the list and the update card together when the window is short, while the
            // web card stays pinned in the bottom row of railColumn.
            Panel railScroller = new()
            {
                Dock = DockStyle.Fill,
                AutoScroll = true,
                Margin = Padding.Empty
            };
            railScroller.Controls.Add(rail);

            TableLayoutPanel railColumn = new()
            {
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 2,
                Margin = Padding.Empty
            };
            railColumn.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            railColumn.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            railColumn.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            railColumn.Controls.Add(railScroller, 0, 0);
            railColumn.Controls.Add(webCard, 0, 1);
            shell.Controls.Add(railColumn, 0, 0);
            shell.Controls.Add(_tabs, 1, 0);

            // The scan message and progress bar share column 0, one per row. Stop and Close each
            // span both rows in fixed 82-unit columns. Row heights start at zero and are set by
            // FitFooter.
            TableLayoutPanel footer = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 3,
                RowCount = 2,
                Margin = Padding.Empty
            };
            footer.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            footer.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, LayoutUnits(82)));
            footer.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, LayoutUnits(82)));
            footer.RowStyles.Add(new RowStyle(SizeType.Absolute));
            footer.RowStyles.Add(new RowStyle(SizeType.Absolute));
            _scanMessage.AutoSize = false;
            FillCell(footer, _scanMessage, 0, 0);
            FillCell(footer, progressBar1, 1, 0);
            FillCell(footer, _stopScan, 0, 1);
            footer.SetRowSpan(_stopScan, 2);
            FillCell(footer, _close, 0, 2);
            footer.SetRowSpan(_close, 2);
            shell.Controls.Add(footer, 0, 1);
            shell.SetColumnSpan(footer, 2);
            // Row 0 is max(28 units, single-line text height + label margins + 4 units), and row 1
            // is 26 units. At 96 DPI, with 20 px text and 3 px margins: max(28, 20+6+4) = 30, so
            // the shell footer row becomes 56.
            void FitFooter()
            {
                int messageHeight = TextRenderer.MeasureText(_scanMessage.Text, _scanMessage.Font, Size.Empty,
                    TextFormatFlags.SingleLine).Height;
                int rowHeight = Math.Max(LayoutUnits(28), messageHeight + _scanMessage.Margin.Vertical + LayoutUnits(4));
                int progressHeight = LayoutUnits(26);
                footer.RowStyles[0].Height = rowHeight;
                footer.RowStyles[1].Height = progressHeight;
                shell.RowStyles[1].Height = rowHeight + progressHeight;
            }
            // Recalculated when the message font or the DPI changes, so the footer grows with the
            // text.
            _scanMessage.FontChanged += (object sender, EventArgs e) => FitFooter();
            ConfiguratorTheme.DpiChangedAfterParent(_scanMessage, (object sender, EventArgs e) => FitFooter());
            FitFooter();
            Controls.Add(shell);

            // Hide the original TabControl headers but keep its native tab focus and events.
            _tabs.Padding = Point.Empty;
            _tabs.ItemSize = new Size(1, 1);
            _tabs.SizeMode = TabSizeMode.Fixed;

            // These methods move designer controls into their new tables, so they must run after
            // _tabs has been moved into the shell.
            ConfigureLibraryPage();
            ConfigureFoldersPage();
            ConfigureSecurityPage();
            ConfigureGeneralPage();

            // The Network page has a header row and the port control filling the rest, and that
            // control scrolls by itself.
            TableLayoutPanel networkLayout = PageLayout(_portTab, new RowStyle(SizeType.AutoSize),
                new RowStyle(SizeType.Percent, 100));
            FillCell(networkLayout, header3, 0);
            FillCell(networkLayout, _port, 1);
            _port.AutoScroll = true;
            about1.Dock = DockStyle.Fill;
            // Every page scrolls when its content is taller than the deck.
            foreach (TabPage tabPage in _tabs.TabPages)
            {
                tabPage.AutoScroll = true;
            }

            // The minimum size is 670×430 units plus window chrome, and the initial client size is
            // 1085×689 units. Both are limited to the working area less 16 units, so the window
            // fits on small screens.
            Size windowChrome = Size - ClientSize;
            MinimumSize = new Size(Math.Min(LayoutUnits(670) + windowChrome.Width, work.Width - LayoutUnits(16)),
                                   Math.Min(LayoutUnits(430) + windowChrome.Height, work.Height - LayoutUnits(16)));
            ClientSize = new Size(Math.Min(LayoutUnits(1085), work.Width - windowChrome.Width - LayoutUnits(16)),
                                  Math.Min(LayoutUnits(689), work.Height - windowChrome.Height - LayoutUnits(16)));
            // Selecting the first item also selects the first tab through the rail handler.
            navigation.SelectedIndex = 0;
            ConfiguratorTheme.Apply(this);
            ResumeLayout();
        }

        /// <summary>
        /// Stacks the header, sync status, a summary row and a fixed worker row in a top-docked,
        /// auto-sized table, so the tab page itself provides any scrolling. linkLabel1 and the
        /// warning icon are hidden.
        /// </summary>
        void ConfigureLibraryPage()
        {
            linkLabel1.Visible = false;
            TableLayoutPanel layout = PageLayout(_libraryStatusTab, new RowStyle(SizeType.AutoSize),
                new RowStyle(SizeType.AutoSize), new RowStyle(SizeType.AutoSize), FixedRow(46));
            layout.Dock = DockStyle.Top;
            layout.AutoSize = true;
            layout.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            layout.AutoScroll = false;
            FillCell(layout, header1, 0);
            FillCell(layout, syncStatusControl1, 1);
            _newVersionWarningIcon.Visible = false;

            TableLayoutPanel summary = new()
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                ColumnCount = 2,
                RowCount = 1,
                Margin = syncStatusControl1.Margin,
                MinimumSize = new Size(0, LayoutUnits(146))
            };
            // The summary splits 64/36 between the connection check and the database status group.
            summary.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 64));
            summary.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 36));
            FillCell(summary, _connectionCheckControl, 0);
            FillCell(summary, groupBox5, 0, 1);
            _connectionCheckControl.Margin = new Padding(4);
            groupBox5.Margin = new Padding(4);
            _connectionCheckControl.AutoSize = true;
            _connectionCheckControl.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            layout.Controls.Add(summary, 0, 2);

            // The database group is rebuilt as one centered column: caption, count, image (not
            // stretched) and status text.
            TableLayoutPanel dbDetails = LayoutGrid.Create(new ColumnStyle(SizeType.Percent, 100));
            LayoutGrid.Put(dbDetails, label24, 0, 0);
            LayoutGrid.Put(dbDetails, _totalSongs, 1, 0);
            LayoutGrid.Put(dbDetails, _dbImage, 2, 0, 1, false);
            _dbImage.Anchor = AnchorStyles.Top;
            LayoutGrid.Put(dbDetails, _dbStatus, 3, 0);
            foreach (Label label in new[] { label24, _totalSongs, _dbStatus })
            {
                label.TextAlign = ContentAlignment.MiddleCenter;
            }
            LayoutGrid.Group(groupBox5, dbDetails);

            // The preview and ReplayGain progress blocks share the 46-unit row in equal halves.
            TableLayoutPanel workers = new()
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 1,
                Margin = Padding.Empty
            };
            workers.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            workers.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            workers.Controls.Add(WorkerProgress(_previewLabel, _previewPct, _previewProgress), 0, 0);
            workers.Controls.Add(WorkerProgress(_aReplayGainLabel, _aReplayGainPct, _aReplayGainProgress), 1, 0);
            layout.Controls.Add(workers, 0, 3);
        }

        /// <summary>
        /// Uses manual placement rather than docking. FitProgress puts the percent label at the
        /// right, at least wide enough for "100%", gives the caption the rest minus a 6-unit gap,
        /// and places the bar on the line below. For a 222 px panel at 96 DPI, the percent label
        /// starts at 168 and the caption is 162 px wide.
        /// </summary>
        Panel WorkerProgress(Label label, Label percent, ProgressBar progress)
        {
            Panel panel = new()
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(LayoutUnits(4)),
                Size = new Size(LayoutUnits(222), LayoutUnits(36))
            };
            percent.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            progress.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            void FitProgress()
            {
                int percentWidth = Math.Max(LayoutUnits(54),
                    TextRenderer.MeasureText("100%", percent.Font).Width + LayoutUnits(4));
                percent.SetBounds(Math.Max(0, panel.ClientSize.Width - percentWidth), 0, percentWidth, LayoutUnits(18));
                label.SetBounds(0, 0, Math.Max(0, percent.Left - LayoutUnits(6)), LayoutUnits(18));
                progress.SetBounds(0, LayoutUnits(21), panel.ClientSize.Width, LayoutUnits(14));
            }
            // Layout is redone whenever the panel width or the percent font changes.
            panel.ClientSizeChanged += (object sender, EventArgs e) => FitProgress();
            percent.FontChanged += (object sender, EventArgs e) => FitProgress();
            panel.Controls.AddRange(new Control[] { label, percent, progress });
            FitProgress();
            return panel;
        }

        /// <summary>
        /// Stacks the header, the folder list (at least 210 units high) and the command buttons in
        /// a top-docked table whose height is computed by FitLayout.
        /// </summary>
        void ConfigureFoldersPage()
        {
            TableLayoutPanel layout = PageLayout(_foldersTab, new RowStyle(SizeType.AutoSize),
                new RowStyle(SizeType.Percent, 100), new RowStyle(SizeType.AutoSize));
            FillCell(layout, header2, 0);
            FillCell(layout, _folders, 1);
            _folders.MinimumSize = new Size(0, Math.Max(_folders.MinimumSize.Height, LayoutUnits(210)));

            FlowLayoutPanel commands = LayoutGrid.Commands(_scanStart, _scanStop, _monitor);
            foreach (Control command in commands.Controls)
            {
                command.Margin = new Padding(LayoutUnits(4));
            }
            layout.Controls.Add(commands, 0, 2);
            layout.AutoScroll = false;
            layout.Dock = DockStyle.Top;

            // The preferred height is the sum of the header, the folder list's minimum and the
            // command row, each with its margins, plus the table padding. The table takes the
            // larger of that and the tab's client height, so it fills the page when there is room.
            void FitLayout()
            {
                int width = Math.Max(1, layout.ClientSize.Width - layout.Padding.Horizontal);
                int preferred = header2.GetPreferredSize(new Size(width, 0)).Height + header2.Margin.Vertical
                    + _folders.MinimumSize.Height + _folders.Margin.Vertical
                    + commands.GetPreferredSize(new Size(width, 0)).Height + commands.Margin.Vertical
                    + layout.Padding.Vertical;
                if (layout.MinimumSize.Height != preferred)
                {
                    layout.MinimumSize = new Size(0, preferred);
                }

                // Never create cell scrolling. The parent viewport scrolls the
                // page when the deliberately roomy folder list needs the space.
                int height = Math.Max(preferred, _foldersTab.ClientSize.Height);
                if (layout.Height != height)
                {
                    layout.Height = height;
                }
            }
            // Recomputed whenever the table, the buttons, the folder list or the page changes
            // size, because any of them changes the total.
            layout.SizeChanged += (object sender, EventArgs e) => FitLayout();
            commands.SizeChanged += (object sender, EventArgs e) => FitLayout();
            _folders.SizeChanged += (object sender, EventArgs e) => FitLayout();
            _foldersTab.SizeChanged += (object sender, EventArgs e) => FitLayout();
            FitLayout();
        }

        void ConfigureSecurityPage()
        {
            // Scales a width designed for a 13 px font to the grid's actual font height, rounding
            // up: with a 16 px font, 90 becomes ceil(110.77) = 111.
            int UserColumnWidth(int width)
            {
                return (int)Math.Ceiling(width * _usersList.Font.Height / 13.0);
            }

            TableLayoutPanel layout = PageLayout(_securityTab, new RowStyle(SizeType.AutoSize),
                new RowStyle(SizeType.AutoSize), new RowStyle(SizeType.Percent, 100));
            FillCell(layout, header4, 0);
            FillCell(layout, groupBox3, 1);
            FillCell(layout, groupBox4, 2);
            groupBox4.MinimumSize = new Size(0, LayoutUnits(110));
            groupBox4.Padding = new Padding(LayoutUnits(8), LayoutUnits(12), LayoutUnits(8), LayoutUnits(8));
            _usersList.Dock = DockStyle.Fill;
            // Column order must match the value order in _loadUsersWorker_Completed: name, joined,
            // download, last sign-in, online. The fill weights add up to 100.
            _usersList.Columns.Add(new DataGridViewTextBoxColumn
            {
                Name = "UserName",
                HeaderText = "Username",
                ValueType = typeof(string),
                MinimumWidth = UserColumnWidth(90),
                FillWeight = 26,
                SortMode = DataGridViewColumnSortMode.Automatic
            });
            _usersList.Columns.Add(new DataGridViewTextBoxColumn
            {
                Name = "Created",
                HeaderText = "Joined On",
                ValueType = typeof(DateTime),
                MinimumWidth = UserColumnWidth(120),
                FillWeight = 26,
                SortMode = DataGridViewColumnSortMode.Automatic,
                DefaultCellStyle = new DataGridViewCellStyle { Format = "g" }
            });
            _usersList.Columns.Add(new DataGridViewCheckBoxColumn
            {
                Name = "Download",
                HeaderText = "Download",
                ValueType = typeof(bool),
                MinimumWidth = UserColumnWidth(70),
                FillWeight = 12,
                SortMode = DataGridViewColumnSortMode.Automatic
            });
            _usersList.Columns.Add(new DataGridViewTextBoxColumn
            {
                Name = "LastSignIn",
                HeaderText = "Last Sign-in",
                ValueType = typeof(DateTime),
                MinimumWidth = UserColumnWidth(120),
                FillWeight = 26,
                SortMode = DataGridViewColumnSortMode.Automatic,
                DefaultCellStyle = new DataGridViewCellStyle { Format = "g" }
            });
            _usersList.Columns.Add(new DataGridViewCheckBoxColumn
            {
                Name = "Online",
                HeaderText = "Online",
                ValueType = typeof(bool),
                MinimumWidth = UserColumnWidth(60),
                FillWeight = 10,
                SortMode = DataGridViewColumnSortMode.Automatic
            });
            _loadingMsg.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            // The login control sits in the stretching column, with Save and Cancel stacked
            // vertically in an auto-sized column to its right.
            TableLayoutPanel account = LayoutGrid.Create(new ColumnStyle(SizeType.Percent, 100),
                new ColumnStyle(SizeType.AutoSize));
            LayoutGrid.Put(account, _loginTab, 0, 0);
            FlowLayoutPanel commands = LayoutGrid.Commands(_saveUser, _cancelUser);
            commands.FlowDirection = FlowDirection.TopDown;
            LayoutGrid.Put(account, commands, 0, 1);
            LayoutGrid.Group(groupBox3, account);
        }

        /// <summary>
        /// Removes and disposes the CUE playlist panel, then rebuilds the General page as an
        /// analysis strength block followed by the four remaining option panels, all inside a
        /// scrolling panel under the header.
        /// </summary>
        void ConfigureGeneralPage()
        {
            TableLayoutPanel layout = PageLayout(_generalTab, new RowStyle(SizeType.AutoSize),
                new RowStyle(SizeType.Percent, 100));
            FillCell(layout, header5, 0);

            _generalTab.Controls.Remove(_panelCueSupportForPL);
            _panelCueSupportForPL.Dispose();

            // Five rows in total: the AutoSize row added next for the analysis block, plus one
            // added in the loop for each of the four option panels.
            TableLayoutPanel options = new()
            {
                Dock = DockStyle.Top,
                ColumnCount = 1,
                RowCount = 5,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink
            };
            options.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            options.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            Label analysisTitle = new()
            {
                Text = "Analysis strength",
                AutoSize = true,
                Font = new Font(Font, FontStyle.Bold)
            };
            ComboBox analysisChoice = new()
            {
                Name = "AnalysisStrength",
                DropDownStyle = ComboBoxStyle.DropDownList,
                Width = LayoutUnits(180),
                AccessibleName = "Analysis strength"
            };
            analysisChoice.Items.AddRange(new object[] { "No Analysis", "Normal", "Strong" });
            AnalysisStrength savedStrength = StreamerSettings.AnalysisLevel;
            // The list index and the enum are cast both ways, so the item order must match the
            // numeric values of AnalysisStrength.
            analysisChoice.SelectedIndex = (int)savedStrength;
            // restoringStrength suppresses the handler while a failed save reverts the selection.
            // savedStrength always holds the last value that was stored successfully.
            bool restoringStrength = false;
            analysisChoice.SelectedIndexChanged += (_, _) =>
            {
                if (restoringStrength || analysisChoice.SelectedIndex < 0)
                {
                    return;
                }
                try
                {
                    AnalysisStrength selected = (AnalysisStrength)analysisChoice.SelectedIndex;
                    StreamerSettings.AnalysisLevel = selected;
                    savedStrength = selected;
                }
                catch (Exception ex)
                {
                    restoringStrength = true;
                    try
                    {
                        analysisChoice.SelectedIndex = (int)savedStrength;
                    }
                    finally
                    {
                        restoringStrength = false;
                    }
                    MessageBox.Show(this, "Unable to save analysis strength.\r\n\r\n" + ex.Message,
                        "Analysis strength", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            };
            Label analysisDescription = new()
            {
                AutoSize = true,
                Font = label4.Font,
                Text = "Normal is the default. Saved automatically. Changing strength interrupts unfinished analysis and continues with the new choice; No Analysis stops it. Normal to Strong may reanalyze all eligible songs except those already analyzed with Strong; start a library scan to upgrade earlier results. Strong to Normal reuses completed results. Only tracks from 30 seconds through 45 minutes are analyzed."
            };
            TableLayoutPanel modeDescriptions = LayoutGrid.Create(new ColumnStyle(SizeType.AutoSize),
                new ColumnStyle(SizeType.Percent, 100));
            (string Name, string Text)[] modes =
            {
                ("No Analysis:", "Skips audio analysis. No new songs will become mixable. Songs already analyzed remain available for mixes and are not cleared."),
                ("Normal:", "Uses the earlier, faster analysis of selected song sections to compare sound, rhythm and harmony. Does not collect the additional Strong characteristics."),
                ("Strong:", "Gives the mixer more musical detail to help find songs with similar vocals, leading instruments, chord progressions, rhythm and energy. Analyzes the full song, including changes across it, for closer style matching, especially at higher Style settings. Takes longer to analyze and uses more storage.")
            };
            // modeCaptionWidth ends up as the widest bold caption including its margins. The
            // explanation labels wrap to the remaining width.
            Label[] modeLabels = new Label[modes.Length];
            int modeCaptionWidth = 0;
            for (int index = 0; index < modes.Length; index++)
            {
                Label caption = new()
                {
                    Text = modes[index].Name,
                    AutoSize = true,
                    Font = new Font(label4.Font, FontStyle.Bold)
                };
                modeLabels[index] = new Label
                {
                    Text = modes[index].Text,
                    AutoSize = true,
                    Font = label4.Font
                };
                LayoutGrid.Put(modeDescriptions, caption, index, 0, 1, false);
                LayoutGrid.Put(modeDescriptions, modeLabels[index], index, 1);
                modeCaptionWidth = Math.Max(modeCaptionWidth, caption.GetPreferredSize(Size.Empty).Width + caption.Margin.Horizontal);
            }
            LayoutGrid.Put(modeDescriptions, analysisDescription, modes.Length, 0, 2);
            TableLayoutPanel analysisContent = LayoutGrid.Create(new ColumnStyle(SizeType.Percent, 100));
            LayoutGrid.Put(analysisContent, analysisTitle, 0, 0);
            LayoutGrid.Put(analysisContent, analysisChoice, 1, 0, 1, false);
            LayoutGrid.Put(analysisContent, modeDescriptions, 2, 0);
            // The general description spans both columns and wraps to the full width, while each
            // explanation wraps to that width minus the caption column: a 500 px wrap with an 80
            // px caption leaves 420 px.
            analysisContent.SizeChanged += (_, _) =>
            {
                int wrapWidth = Math.Max(1, analysisContent.ClientSize.Width
                    - modeDescriptions.Margin.Horizontal - analysisDescription.Margin.Horizontal);
                if (analysisDescription.MaximumSize.Width != wrapWidth)
                {
                    analysisDescription.MaximumSize = new Size(wrapWidth, 0);
                }
                foreach (Label modeLabel in modeLabels)
                {
                    int explanationWidth = Math.Max(1, wrapWidth - modeCaptionWidth);
                    if (modeLabel.MaximumSize.Width != explanationWidth)
                    {
                        modeLabel.MaximumSize = new Size(explanationWidth, 0);
                    }
                }
            };
            Panel analysisPanel = new()
            {
                Name = "AnalysisStrengthPanel",
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Padding = new Padding(LayoutUnits(4))
            };
            analysisPanel.Controls.Add(analysisContent);
            FillCell(options, analysisPanel, 0);
            // The four arrays are aligned by index: panel, title, description and checkbox for the
            // same option.
            Panel[] panels = { panel3, this.panel5, _panelReplayGain, _panelArtworkSearch };
            Label[] titles = { label2, label7, label23, label8 };
            Label[] descriptions = { label4, label6, label22, label3 };
            CheckBox[] checks = {
                _useFoldersForTags, _isGenPreview, _enableReplayGainScan, _artUseWeb
            };
            for (int index = 0; index < panels.Length; index++)
            {
                options.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                TableLayoutPanel text = LayoutGrid.Create(new ColumnStyle(SizeType.Percent, 100));
                titles[index].Font = new Font(titles[index].Font, FontStyle.Bold);
                LayoutGrid.Put(text, titles[index], 0, 0);
                LayoutGrid.Put(text, descriptions[index], 1, 0);
                // Copied into loop locals so each SizeChanged handler wraps the labels of its own
                // panel.
                Label title = titles[index], description = descriptions[index];
                text.SizeChanged += (_, _) =>
                {
                    int wrapWidth = Math.Max(1, text.ClientSize.Width - description.Margin.Horizontal);
                    if (description.MaximumSize.Width != wrapWidth)
                    {
                        title.MaximumSize = new Size(wrapWidth, 0);
                        description.MaximumSize = new Size(wrapWidth, 0);
                    }
                };

                TableLayoutPanel content = LayoutGrid.Create(new ColumnStyle(SizeType.Percent, 100),
                    new ColumnStyle(SizeType.AutoSize));
                LayoutGrid.Put(content, text, 0, 0);
                LayoutGrid.Put(content, checks[index], 0, 1, 1, false);
                // The designer contents are cleared, and the panel then holds a two-column grid:
                // wrapping text on the left and the checkbox on the right.
                panels[index].Controls.Clear();
                panels[index].MinimumSize = Size.Empty;
                panels[index].AutoSize = true;
                panels[index].AutoSizeMode = AutoSizeMode.GrowAndShrink;
                panels[index].Padding = new Padding(LayoutUnits(4));
                panels[index].Controls.Add(content);
                FillCell(options, panels[index], index + 1);
            }

            // Places the options table in the page's stretching row and lets it scroll there.
            Panel scroller = new()
            {
                Dock = DockStyle.Fill,
                AutoScroll = true,
                Margin = Padding.Empty
            };
            scroller.Controls.Add(options);
            layout.Controls.Add(scroller, 0, 1);
        }

        /// <summary>
        /// The subscriptions and the 100 ms timer start on Shown. When a feed stops, its row is
        /// hidden once (tracked by the WasConnected flags) so fallback polling can take over.
        /// Disposed releases all three, and the null checks cover a form that was never shown.
        /// </summary>
        void ConfigureLiveWorkers()
        {
            Shown += (_, _) =>
            {
                livePreview = new LiveWorkerSubscription("preview");
                liveReplayGain = new LiveWorkerSubscription("replaygain");
                liveWorkersTimer = new System.Windows.Forms.Timer { Interval = 100 };
                liveWorkersTimer.Tick += (_, _) =>
                {
                    if (livePreview.IsConnected)
                    {
                        ApplyWorkerStatus(true, livePreview.Latest);
                    }
                    else if (previewWasConnected)
                    {
                        SetWorkerProgress(true, -1);
                    }
                    if (liveReplayGain.IsConnected)
                    {
                        ApplyWorkerStatus(false, liveReplayGain.Latest);
                    }
                    else if (replayGainWasConnected)
                    {
                        SetWorkerProgress(false, -1);
                    }
                    previewWasConnected = livePreview.IsConnected;
                    replayGainWasConnected = liveReplayGain.IsConnected;
                };
                liveWorkersTimer.Start();
            };
            Disposed += (_, _) =>
            {
                liveWorkersTimer?.Dispose();
                livePreview?.Dispose();
                liveReplayGain?.Dispose();
            };
        }

        /// <summary>
        /// Shows counts only when the option is enabled, no scan is active, the worker reports it
        /// is running with an active phase, and for ReplayGain the phase is "ReplayGain", with a
        /// total above 0. Otherwise a percent is shown while current &lt; total, capped at 99: 30
        /// of 120 gives 25. Anything else passes -1 and hides the row.
        /// </summary>
        void ApplyWorkerStatus(bool preview, LiveWorkerSnapshot? snapshot)
        {
            LiveProgress? progress = snapshot?.Progress;
            bool configured = preview ? _isGenPreview.Checked : _enableReplayGainScan.Checked;

            if (configured && !scanIsActive && snapshot?.Running == true && progress?.Active == true
                && (preview || progress.Phase == "ReplayGain"))
            {
                if (progress.Total > 0)
                {
                    SetCountedWorkerProgress(preview, progress.Total, progress.Current);
                    return;
                }
            }
            int percent = configured && !scanIsActive && snapshot?.Running == true
                               && progress?.Active == true && progress.Total > 0
                               && progress.Current < progress.Total
                ? (int)Math.Clamp(progress.Current * 100L / progress.Total, 0, 99)
                : -1;
            SetWorkerProgress(preview, percent);
        }

        void SetReplayGainProgress(int total, int ready)
        {
            SetCountedWorkerProgress(false, total, ready);
        }

        /// <summary>
        /// A total of 0 or less hides the row. ready is clamped to 0..total, so 1,000 of 1,250
        /// gives 80%, and the caption shows the counts with the current culture's grouping. At 100%
        /// the row is hidden, although the caption text is still updated.
        /// </summary>
        void SetCountedWorkerProgress(bool preview, int total, int ready)
        {
            if (total <= 0)
            {
                SetWorkerProgress(preview, -1);
                return;
            }
            ready = Math.Clamp(ready, 0, total);
            int percent = (int)(ready * 100L / total);
            SetWorkerProgress(preview, percent);
            Label label = preview ? _previewLabel : _aReplayGainLabel;
            label.Text = $"{(preview ? "Previews" : "RG")}: {ready:N0} / {total:N0}";
        }

        /// <summary>
        /// The row is visible only for 0 ≤ percent &lt; 100 while no scan is active, so -1 and 100
        /// both hide it. The bar and the percent text are updated only while visible.
        /// </summary>
        void SetWorkerProgress(bool preview, int percent)
        {
            ProgressBar progress = preview ? _previewProgress : _aReplayGainProgress;
            Label label = preview ? _previewLabel : _aReplayGainLabel;
            Label value = preview ? _previewPct : _aReplayGainPct;
            bool active = percent >= 0 && percent < 100 && !scanIsActive;
            label.Visible = value.Visible = progress.Visible = active;
            if (active)
            {
                progress.Maximum = 100;
                progress.Value = Math.Clamp(percent, 0, 100);
                value.Text = percent.ToString() + "%";
            }
        }

        /// <summary>
        /// The 10-second fallback for any worker without a live feed. Settings and the process list
        /// are read on the thread pool, then applied on the UI thread. Exceptions are ignored, and
        /// the finally block clears the busy flag so the next tick can run.
        /// </summary>
        async Task RefreshWorkerFallback()
        {
            if (workerStatusQueryRunning || IsDisposed)
            {
                return;
            }

            bool previewNeedsRead = livePreview?.IsConnected != true;
            bool replayGainNeedsRead = liveReplayGain?.IsConnected != true;
            if (!previewNeedsRead && !replayGainNeedsRead)
            {
                return;
            }

            workerStatusQueryRunning = true;
            try
            {
                var fallback = await Task.Run(() =>
                {
                    bool activeScan = ScanFile.IsRunning;
                    int previewTotal = 0;
                    int previewReady = 0;
                    int replayGainPct = -1;
                    int replayGainTotal = 0;
                    int replayGainReady = 0;

                    if (!activeScan && previewNeedsRead
                        && StreamerSettings.GeneratePreviews && IsPreviewProcessRunning())
                    {
                        PreviewCounts counts = new PreviewRepository(null).Progress();
                        // The repository counts are capped at int.MaxValue before narrowing.
                        previewTotal = (int)Math.Min(int.MaxValue, counts.Total);
                        previewReady = (int)Math.Min(int.MaxValue, counts.Ready);
                    }
                    // The stored ReplayGain percent is used only when it parses and lies in 0..99.
                    if (!activeScan && replayGainNeedsRead
                        && StreamerSettings.EnableReplayGainScan && IsReplayGainProcessRunning()
                        && int.TryParse(ScannerStore.Setting("replaygain_progress"), out int progressPercent)
                        && progressPercent >= 0 && progressPercent < 100)
                    {
                        replayGainPct = progressPercent;
                    }
                    if (!activeScan && replayGainNeedsRead)
                    {
                        // replaygain_counts is read as "total ready", with a total above 0 and a
                        // non-negative ready value. Any other shape leaves both counts at 0.
                        string[] counts = (ScannerStore.Setting("replaygain_counts") ?? "")
                            .Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        if (counts.Length == 2 && int.TryParse(counts[0], out int total)
                            && total > 0 && int.TryParse(counts[1], out int ready) && ready >= 0)
                        {
                            replayGainTotal = total;
                            replayGainReady = ready;
                        }
                    }

                    return (activeScan, previewTotal, previewReady, replayGainPct, replayGainTotal, replayGainReady);
                });
                if (IsDisposed || Disposing)
                {
                    return;
                }
                // Scan state again prefers the live control and uses the fallback reading
                // otherwise.
                scanIsActive = syncStatusControl1.HasLiveStatus ? syncStatusControl1.IsLiveScanRunning : fallback.activeScan;
                if (livePreview?.IsConnected != true)
                {
                    // The checkbox and the process are checked again on the UI thread, so a worker
                    // that exited during the read hides its row.
                    if (_isGenPreview.Checked && IsPreviewProcessRunning() && fallback.previewTotal > 0)
                    {
                        SetCountedWorkerProgress(true, fallback.previewTotal, fallback.previewReady);
                    }
                    else
                    {
                        SetWorkerProgress(true, -1);
                    }
                }
                if (liveReplayGain?.IsConnected != true)
                {
                    if (_enableReplayGainScan.Checked && IsReplayGainProcessRunning()
                        && fallback.replayGainTotal > 0)
                    {
                        SetReplayGainProgress(fallback.replayGainTotal, fallback.replayGainReady);
                    }
                    else
                    {
                        SetWorkerProgress(false, _enableReplayGainScan.Checked
                            && IsReplayGainProcessRunning() ? fallback.replayGainPct : -1);
                    }
                }
            }
            catch
            {
            }
            finally
            {
                workerStatusQueryRunning = false;
            }
        }

        /// <summary>
        /// Timers and the tooltip were created with the components container, so they are released
        /// here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Declared as TabControl but created in InitializeComponent as a ConfiguratorPageDeck.
        /// </summary>
        private TabControl _tabs;
        private TabPage _libraryStatusTab;
        private TabPage _foldersTab;
        private SyncStatusControl syncStatusControl1;
        private Header header2;
        private AddRemoveFoldersControl _folders;
        private TabPage _portTab;
        private Header header3;
        private PortControl _port;
        private TabPage _securityTab;
        private Header header4;
        private LoginInfoControl _loginTab;
        private Button _scanStop;
        private Button _scanStart;
        private System.Windows.Forms.Timer _serviceStatusCheck;
        private Button _cancelUser;
        private Button _saveUser;
        private BackgroundWorker _checkUserWorker;
        private ConnectionCheckControl _connectionCheckControl;
        private Header header1;
        private BackgroundWorker backgroundWorker1;
        /// <summary>
        /// The designer interval of 600,000 ms is replaced with one hour in MainWindow_Load.
        /// </summary>
        private System.Windows.Forms.Timer _autoCloseTimer;
        private Button _close;
        private BackgroundWorker backgroundWorker2;
        private TabPage _about;
        private About about1;
        private Label _previewPct;
        private Label _previewLabel;
        private ProgressBar _previewProgress;
        /// <summary>
        /// Fires every 10 seconds and drives RefreshWorkerFallback.
        /// </summary>
        private System.Windows.Forms.Timer _previewCheck;
        private TabPage _generalTab;
        private Header header5;
        private Panel panel3;
        private Label label4;
        private Label label2;
        private Panel panel4;
        private CheckBox _useFoldersForTags;
        /// <summary>
        /// Fires every 2 seconds and starts _dbStatusWorker when it is idle.
        /// </summary>
        private System.Windows.Forms.Timer _dbSaveTimerCheck;
        private Label _scanMessage;
        /// <summary>
        /// Fires every 10 seconds to refresh the scan footer.
        /// </summary>
        private System.Windows.Forms.Timer _libscanTimerCheck;
        private ProgressBar progressBar1;
        private Button _stopScan;
        private Panel panel5;
        private Label label6;
        private Panel panel6;
        private CheckBox _isGenPreview;
        private Label label7;
        private BackgroundWorker _startupChangeWorker;
        private Panel _panelCueSupportForPL;
        private Label label20;
        private Panel panel16;
        private CheckBox _supportPlaylistCue;
        private Label label21;
        private BackgroundWorker _checkScanStopWorker;
        private Panel _panelReplayGain;
        private Label label22;
        private Panel panel18;
        private CheckBox _enableReplayGainScan;
        private Label label23;
        private GroupBox groupBox4;
        private DataGridView _usersList;
        private GroupBox groupBox3;
        private BackgroundWorker _loadUsersWorker;
        private BackgroundWorker _deleteUserWorker;
        private BackgroundWorker _updateUserWorker;
        private Label _loadingMsg;
        private GroupBox groupBox5;
        private PictureBox _dbImage;
        private Label _dbStatus;
        private Label _totalSongs;
        private Label label24;
        private Label _aReplayGainPct;
        private Label _aReplayGainLabel;
        private ProgressBar _aReplayGainProgress;
        private BackgroundWorker _dbStatusWorker;
        private CheckBox _monitor;
        private ToolTip toolTip1;
        private Panel _panelArtworkSearch;
        private Label label3;
        private Panel panel20;
        private CheckBox _artUseWeb;
        private Label label8;
        private LinkLabel linkLabel1;
        private LinkLabel _newVersionDownloadLink;
        private PictureBox _newVersionWarningIcon;

        /// <summary>
        /// Creates every control with the fixed pixel positions of the original layout, and wires
        /// the control, timer and worker events. ConfigureResizableLayout later moves most controls
        /// into tables and overrides the border style, padding, tab header size and client size set
        /// here.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainWindow));
            _tabs = new ConfiguratorPageDeck();
            _libraryStatusTab = new TabPage();
            _newVersionWarningIcon = new PictureBox();
            _aReplayGainPct = new Label();
            _aReplayGainLabel = new Label();
            _aReplayGainProgress = new ThemeProgressBar();
            _newVersionDownloadLink = new LinkLabel();
            groupBox5 = new ThemeGroupBox();
            _dbImage = new PictureBox();
            _dbStatus = new Label();
            _totalSongs = new Label();
            label24 = new Label();
            _previewPct = new Label();
            _previewLabel = new Label();
            _previewProgress = new ThemeProgressBar();
            header1 = new Header();
            linkLabel1 = new LinkLabel();
            _connectionCheckControl = new ConnectionCheckControl();
            syncStatusControl1 = new SyncStatusControl();
            _foldersTab = new TabPage();
            _monitor = new CheckBox();
            _scanStart = new Button();
            _scanStop = new Button();
            _folders = new AddRemoveFoldersControl();
            header2 = new Header();
            _portTab = new TabPage();
            _port = new PortControl();
            header3 = new Header();
            _securityTab = new TabPage();
            groupBox4 = new ThemeGroupBox();
            _loadingMsg = new Label();
            _usersList = new DataGridView();
            groupBox3 = new ThemeGroupBox();
            _loginTab = new LoginInfoControl();
            _cancelUser = new Button();
            _saveUser = new Button();
            header4 = new Header();
            _generalTab = new TabPage();
            _panelArtworkSearch = new Panel();
            label3 = new Label();
            panel20 = new Panel();
            _artUseWeb = new CheckBox();
            label8 = new Label();
            _panelReplayGain = new Panel();
            label22 = new Label();
            label23 = new Label();
            panel18 = new Panel();
            _enableReplayGainScan = new CheckBox();
            _panelCueSupportForPL = new Panel();
            label20 = new Label();
            label21 = new Label();
            panel16 = new Panel();
            _supportPlaylistCue = new CheckBox();
            panel5 = new Panel();
            label6 = new Label();
            label7 = new Label();
            panel6 = new Panel();
            _isGenPreview = new CheckBox();
            panel3 = new Panel();
            label4 = new Label();
            label2 = new Label();
            panel4 = new Panel();
            _useFoldersForTags = new CheckBox();
            header5 = new Header();
            _about = new TabPage();
            about1 = new About();
            _serviceStatusCheck = new System.Windows.Forms.Timer(components);
            _checkUserWorker = new BackgroundWorker();
            backgroundWorker1 = new BackgroundWorker();
            _autoCloseTimer = new System.Windows.Forms.Timer(components);
            _close = new Button();
            backgroundWorker2 = new BackgroundWorker();
            _previewCheck = new System.Windows.Forms.Timer(components);
            _dbSaveTimerCheck = new System.Windows.Forms.Timer(components);
            _scanMessage = new Label();
            _libscanTimerCheck = new System.Windows.Forms.Timer(components);
            progressBar1 = new ThemeProgressBar();
            _stopScan = new Button();
            _startupChangeWorker = new BackgroundWorker();
            _checkScanStopWorker = new BackgroundWorker();
            _loadUsersWorker = new BackgroundWorker();
            _deleteUserWorker = new BackgroundWorker();
            _updateUserWorker = new BackgroundWorker();
            _dbStatusWorker = new BackgroundWorker();
            toolTip1 = new ToolTip(components);
            _tabs.SuspendLayout();
            _libraryStatusTab.SuspendLayout();
            ((ISupportInitialize)_newVersionWarningIcon).BeginInit();
            groupBox5.SuspendLayout();
            ((ISupportInitialize)_dbImage).BeginInit();
            header1.SuspendLayout();
            _foldersTab.SuspendLayout();
            _portTab.SuspendLayout();
            _securityTab.SuspendLayout();
            groupBox4.SuspendLayout();
            groupBox3.SuspendLayout();
            _generalTab.SuspendLayout();
            _panelArtworkSearch.SuspendLayout();
            panel20.SuspendLayout();
            _panelReplayGain.SuspendLayout();
            panel18.SuspendLayout();
            _panelCueSupportForPL.SuspendLayout();
            panel16.SuspendLayout();
            panel5.SuspendLayout();
            panel6.SuspendLayout();
            panel3.SuspendLayout();
            panel4.SuspendLayout();
            _about.SuspendLayout();
            SuspendLayout();
            // 
            // _tabs
            // 
            _tabs.Controls.Add(_libraryStatusTab);
            _tabs.Controls.Add(_foldersTab);
            _tabs.Controls.Add(_portTab);
            _tabs.Controls.Add(_securityTab);
            _tabs.Controls.Add(_generalTab);
            _tabs.Controls.Add(_about);
            _tabs.Dock = DockStyle.Fill;
            _tabs.Font = new Font("Microsoft Sans Serif", 9.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            _tabs.ItemSize = new Size(120, 30);
            _tabs.Location = new Point(10, 10);
            _tabs.Multiline = false;
            _tabs.Name = "_tabs";
            _tabs.Padding = new Point(6, 3);
            _tabs.SelectedIndex = 0;
            _tabs.Size = new Size(498, 406);
            _tabs.SizeMode = TabSizeMode.Normal;
            _tabs.TabIndex = 11;
            // 
            // _libraryStatusTab
            // 
            _libraryStatusTab.BackColor = SystemColors.Control;
            _libraryStatusTab.Controls.Add(_newVersionWarningIcon);
            _libraryStatusTab.Controls.Add(_aReplayGainPct);
            _libraryStatusTab.Controls.Add(_aReplayGainLabel);
            _libraryStatusTab.Controls.Add(_aReplayGainProgress);
            _libraryStatusTab.Controls.Add(_newVersionDownloadLink);
            _libraryStatusTab.Controls.Add(groupBox5);
            _libraryStatusTab.Controls.Add(_previewPct);
            _libraryStatusTab.Controls.Add(_previewLabel);
            _libraryStatusTab.Controls.Add(_previewProgress);
            _libraryStatusTab.Controls.Add(header1);
            _libraryStatusTab.Controls.Add(_connectionCheckControl);
            _libraryStatusTab.Controls.Add(syncStatusControl1);
            _libraryStatusTab.Location = new Point(4, 34);
            _libraryStatusTab.Name = "_libraryStatusTab";
            _libraryStatusTab.Size = new Size(571, 408);
            _libraryStatusTab.TabIndex = 0;
            _libraryStatusTab.Text = "Library Status";
            // 
            // _newVersionWarningIcon
            // 
            _newVersionWarningIcon.BackColor = SystemColors.Control;
            _newVersionWarningIcon.BackgroundImage = Syvolio.HomeDJ.Configurator.Properties.Resources.warning__1_;
            _newVersionWarningIcon.BackgroundImageLayout = ImageLayout.Center;
            _newVersionWarningIcon.Location = new Point(164, 159);
            _newVersionWarningIcon.Name = "_newVersionWarningIcon";
            _newVersionWarningIcon.Size = new Size(16, 16);
            _newVersionWarningIcon.TabIndex = 10;
            _newVersionWarningIcon.TabStop = false;
            _newVersionWarningIcon.Visible = false;
            // 
            // _aReplayGainPct
            // 
            _aReplayGainPct.Location = new Point(419, 317);
            _aReplayGainPct.Name = "_aReplayGainPct";
            _aReplayGainPct.Size = new Size(62, 17);
            _aReplayGainPct.TabIndex = 17;
            _aReplayGainPct.Text = "0%";
            _aReplayGainPct.TextAlign = ContentAlignment.MiddleRight;
            _aReplayGainPct.Visible = false;
            // 
            // _aReplayGainLabel
            // 
            _aReplayGainLabel.Font = new Font("Microsoft Sans Serif", 9.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            _aReplayGainLabel.Location = new Point(245, 316);
            _aReplayGainLabel.Name = "_aReplayGainLabel";
            _aReplayGainLabel.Size = new Size(129, 17);
            _aReplayGainLabel.TabIndex = 16;
            _aReplayGainLabel.Text = "Analyzing ReplayGain:";
            _aReplayGainLabel.TextAlign = ContentAlignment.MiddleLeft;
            _aReplayGainLabel.Visible = false;
            // 
            // _aReplayGainProgress
            // 
            _aReplayGainProgress.Location = new Point(247, 336);
            _aReplayGainProgress.Name = "_aReplayGainProgress";
            _aReplayGainProgress.Size = new Size(234, 14);
            _aReplayGainProgress.Step = 1;
            _aReplayGainProgress.Style = ProgressBarStyle.Continuous;
            _aReplayGainProgress.TabIndex = 15;
            _aReplayGainProgress.Value = 100;
            _aReplayGainProgress.Visible = false;
            // 
            // _newVersionDownloadLink
            // 
            _newVersionDownloadLink.AutoSize = true;
            _newVersionDownloadLink.BackColor = SystemColors.Control;
            _newVersionDownloadLink.Font = new Font("Microsoft Sans Serif", 9.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            _newVersionDownloadLink.Location = new Point(182, 160);
            _newVersionDownloadLink.Name = "_newVersionDownloadLink";
            _newVersionDownloadLink.Size = new Size(240, 13);
            _newVersionDownloadLink.TabIndex = 11;
            _newVersionDownloadLink.TabStop = true;
            _newVersionDownloadLink.Text = "New version xx.xx is available. Click to download.";
            _newVersionDownloadLink.Visible = false;
            _newVersionDownloadLink.LinkClicked += new LinkLabelLinkClickedEventHandler(_newVersionDownloadLink_LinkClicked);
            // 
            // groupBox5
            // 
            groupBox5.Controls.Add(_dbImage);
            groupBox5.Controls.Add(_dbStatus);
            groupBox5.Controls.Add(_totalSongs);
            groupBox5.Controls.Add(label24);
            groupBox5.Font = new Font("Microsoft Sans Serif", 9.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            groupBox5.Location = new Point(324, 173);
            groupBox5.Name = "groupBox5";
            groupBox5.Size = new Size(158, 134);
            groupBox5.TabIndex = 14;
            groupBox5.TabStop = false;
            groupBox5.Text = "Database Status";
            groupBox5.UseCompatibleTextRendering = true;
            // 
            // _dbImage
            // 
            _dbImage.Image = Syvolio.HomeDJ.Configurator.Properties.Resources.box_download;
            _dbImage.Location = new Point(55, 58);
            _dbImage.Name = "_dbImage";
            _dbImage.Size = new Size(48, 48);
            _dbImage.SizeMode = PictureBoxSizeMode.StretchImage;
            _dbImage.TabIndex = 18;
            _dbImage.TabStop = false;
            _dbImage.Visible = false;
            // 
            // _dbStatus
            // 
            _dbStatus.Font = new Font("Microsoft Sans Serif", 9.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            _dbStatus.Location = new Point(6, 112);
            _dbStatus.Name = "_dbStatus";
            _dbStatus.Size = new Size(146, 19);
            _dbStatus.TabIndex = 17;
            _dbStatus.Text = "Updating...";
            _dbStatus.TextAlign = ContentAlignment.MiddleCenter;
            _dbStatus.UseCompatibleTextRendering = true;
            _dbStatus.Visible = false;
            // 
            // _totalSongs
            // 
            _totalSongs.Font = new Font("Microsoft Sans Serif", 13F, FontStyle.Bold, GraphicsUnit.Point, 0);
            _totalSongs.Location = new Point(6, 33);
            _totalSongs.Name = "_totalSongs";
            _totalSongs.Size = new Size(146, 19);
            _totalSongs.TabIndex = 16;
            _totalSongs.Text = "0";
            _totalSongs.TextAlign = ContentAlignment.MiddleCenter;
            _totalSongs.UseCompatibleTextRendering = true;
            // 
            // label24
            // 
            label24.Font = new Font("Microsoft Sans Serif", 9.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label24.Location = new Point(6, 16);
            label24.Name = "label24";
            label24.Size = new Size(146, 17);
            label24.TabIndex = 15;
            label24.Text = "Total Songs";
            label24.TextAlign = ContentAlignment.MiddleCenter;
            label24.UseCompatibleTextRendering = true;
            // 
            // _previewPct
            // 
            _previewPct.Location = new Point(181, 317);
            _previewPct.Name = "_previewPct";
            _previewPct.Size = new Size(62, 17);
            _previewPct.TabIndex = 13;
            _previewPct.Text = "0%";
            _previewPct.TextAlign = ContentAlignment.MiddleRight;
            _previewPct.Visible = false;
            // 
            // _previewLabel
            // 
            _previewLabel.Font = new Font("Microsoft Sans Serif", 9.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            _previewLabel.Location = new Point(7, 316);
            _previewLabel.Name = "_previewLabel";
            _previewLabel.Size = new Size(129, 17);
            _previewLabel.TabIndex = 12;
            _previewLabel.Text = "Generating Preview Files:";
            _previewLabel.TextAlign = ContentAlignment.MiddleLeft;
            _previewLabel.Visible = false;
            // 
            // _previewProgress
            // 
            _previewProgress.Location = new Point(9, 336);
            _previewProgress.Name = "_previewProgress";
            _previewProgress.Size = new Size(234, 14);
            _previewProgress.Step = 1;
            _previewProgress.Style = ProgressBarStyle.Continuous;
            _previewProgress.TabIndex = 11;
            _previewProgress.Value = 100;
            _previewProgress.Visible = false;
            // 
            // header1
            // 
            header1.BackColor = SystemColors.Control;
            header1.CausesValidation = false;
            header1.Controls.Add(linkLabel1);
            header1.Description = "";
            header1.Dock = DockStyle.Top;
            header1.Image = Syvolio.HomeDJ.Configurator.Properties.Resources.ic_info_outline_grey600_36dp;
            header1.Location = new Point(0, 0);
            header1.Name = "header1";
            header1.Size = new Size(490, 48);
            header1.TabIndex = 5;
            header1.Title = "Library and connection status";
            // 
            // linkLabel1
            // 
            linkLabel1.AutoSize = true;
            linkLabel1.Location = new Point(38, 26);
            linkLabel1.Name = "linkLabel1";
            linkLabel1.Size = new Size(65, 13);
            linkLabel1.TabIndex = 9;
            linkLabel1.TabStop = true;
            linkLabel1.Text = "linkLabel1";
            // 
            // _connectionCheckControl
            // 
            _connectionCheckControl.Location = new Point(6, 170);
            _connectionCheckControl.Name = "_connectionCheckControl";
            _connectionCheckControl.Size = new Size(315, 140);
            _connectionCheckControl.TabIndex = 10;
            _connectionCheckControl.Fix += new EventHandler(_connectionCheckControl_Fix);
            // 
            // syncStatusControl1
            // 
            syncStatusControl1.Location = new Point(3, 60);
            syncStatusControl1.Name = "syncStatusControl1";
            syncStatusControl1.Size = new Size(559, 100);
            syncStatusControl1.TabIndex = 0;
            syncStatusControl1.StatusChanged += new EventHandler(syncStatusControl1_StatusChanged);
            // 
            // _foldersTab
            // 
            _foldersTab.BackColor = SystemColors.Control;
            _foldersTab.Controls.Add(_monitor);
            _foldersTab.Controls.Add(_scanStart);
            _foldersTab.Controls.Add(_scanStop);
            _foldersTab.Controls.Add(_folders);
            _foldersTab.Controls.Add(header2);
            _foldersTab.Location = new Point(4, 34);
            _foldersTab.Name = "_foldersTab";
            _foldersTab.Size = new Size(571, 408);
            _foldersTab.TabIndex = 1;
            _foldersTab.Text = "Folders";
            // 
            // _monitor
            // 
            _monitor.AutoSize = true;
            _monitor.Checked = true;
            _monitor.CheckState = CheckState.Checked;
            _monitor.Font = new Font("Microsoft Sans Serif", 9.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            _monitor.Location = new Point(207, 341);
            _monitor.Name = "_monitor";
            _monitor.Size = new Size(143, 17);
            _monitor.TabIndex = 5;
            _monitor.Text = "Enable Folder Monitoring";
            toolTip1.SetToolTip(_monitor, resources.GetString("_monitor.ToolTip"));
            _monitor.UseVisualStyleBackColor = true;
            _monitor.CheckedChanged += new EventHandler(_monitor_CheckedChanged);
            // 
            // _scanStart
            // 
            _scanStart.Enabled = false;
            _scanStart.Font = new Font("Microsoft Sans Serif", 9.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            _scanStart.Location = new Point(4, 333);
            _scanStart.Name = "_scanStart";
            _scanStart.Size = new Size(88, 30);
            _scanStart.TabIndex = 2;
            _scanStart.Tag = "";
            _scanStart.Text = "Start Scan";
            _scanStart.UseVisualStyleBackColor = true;
            _scanStart.Click += new EventHandler(_scanStart_Click);
            // 
            // _scanStop
            // 
            _scanStop.Enabled = false;
            _scanStop.Font = new Font("Microsoft Sans Serif", 9.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            _scanStop.Location = new Point(98, 333);
            _scanStop.Name = "_scanStop";
            _scanStop.Size = new Size(85, 30);
            _scanStop.TabIndex = 3;
            _scanStop.Tag = "";
            _scanStop.Text = "Stop Scan";
            _scanStop.UseVisualStyleBackColor = true;
            _scanStop.Click += new EventHandler(_stopScan_Click);
            // 
            // _folders
            // 
            _folders.CanAdd = true;
            _folders.CanRemove = false;
            _folders.Dock = DockStyle.Top;
            _folders.Font = new Font("Microsoft Sans Serif", 9.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            _folders.IsChanged = false;
            _folders.Location = new Point(0, 77);
            _folders.Name = "_folders";
            _folders.Size = new Size(490, 263);
            _folders.TabIndex = 0;
            _folders.ScanCheckTick += new EventHandler(_folders_ScanCheckTick);
            // 
            // header2
            // 
            header2.BackColor = SystemColors.Control;
            header2.CausesValidation = false;
            header2.Description = resources.GetString("header2.Description");
            header2.Dock = DockStyle.Top;
            header2.Image = Syvolio.HomeDJ.Configurator.Properties.Resources.ic_folder_open_grey600_36dp;
            header2.Location = new Point(0, 0);
            header2.Name = "header2";
            header2.Size = new Size(490, 64);
            header2.TabIndex = 1;
            header2.Title = "Folders";
            // 
            // _portTab
            // 
            _portTab.BackColor = SystemColors.Control;
            _portTab.Controls.Add(_port);
            _portTab.Controls.Add(header3);
            _portTab.Location = new Point(4, 34);
            _portTab.Name = "_portTab";
            _portTab.Size = new Size(571, 408);
            _portTab.TabIndex = 2;
            _portTab.Text = "Network";
            // 
            // _port
            // 
            _port.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            _port.Dock = DockStyle.Top;
            _port.Font = new Font("Microsoft Sans Serif", 9.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            _port.IsChanged = true;
            _port.Location = new Point(0, 77);
            _port.Name = "_port";
            _port.Size = new Size(571, 294);
            _port.TabIndex = 0;
            // 
            // header3
            // 
            header3.BackColor = SystemColors.Control;
            header3.CausesValidation = false;
            header3.Description = "Choose the TCP port used for direct connections to this computer. The default is 11965.";
            header3.Dock = DockStyle.Top;
            header3.Image = Syvolio.HomeDJ.Configurator.Properties.Resources.ic_cloud_queue_grey600_36dp;
            header3.Location = new Point(0, 0);
            header3.Name = "header3";
            header3.Size = new Size(490, 64);
            header3.TabIndex = 1;
            header3.Title = "Network Configuration";
            // 
            // _securityTab
            // 
            _securityTab.BackColor = SystemColors.Control;
            _securityTab.Controls.Add(groupBox4);
            _securityTab.Controls.Add(groupBox3);
            _securityTab.Controls.Add(header4);
            _securityTab.Location = new Point(4, 34);
            _securityTab.Name = "_securityTab";
            _securityTab.Size = new Size(571, 408);
            _securityTab.TabIndex = 3;
            _securityTab.Text = "Security";
            _securityTab.Enter += new EventHandler(_login_Enter);
            _securityTab.Leave += new EventHandler(_login_Leave);
            // 
            // groupBox4
            // 
            groupBox4.Controls.Add(_loadingMsg);
            groupBox4.Controls.Add(_usersList);
            groupBox4.Location = new Point(12, 215);
            groupBox4.Name = "groupBox4";
            groupBox4.Size = new Size(466, 145);
            groupBox4.TabIndex = 5;
            groupBox4.TabStop = false;
            groupBox4.Text = "Users (double-click to edit)";
            // 
            // _loadingMsg
            // 
            _loadingMsg.Location = new Point(7, 29);
            _loadingMsg.Name = "_loadingMsg";
            _loadingMsg.Size = new Size(463, 29);
            _loadingMsg.TabIndex = 1;
            _loadingMsg.Text = "Loading user list... Please wait.";
            _loadingMsg.TextAlign = ContentAlignment.MiddleCenter;
            _loadingMsg.Visible = false;
            // 
            // _usersList
            // 
            _usersList.AllowUserToAddRows = false;
            _usersList.AllowUserToDeleteRows = false;
            _usersList.AutoGenerateColumns = false;
            _usersList.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            _usersList.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            _usersList.Font = new Font("Microsoft Sans Serif", 9.25F);
            _usersList.Location = new Point(7, 19);
            _usersList.MultiSelect = false;
            _usersList.Name = "_usersList";
            _usersList.AccessibleName = "Users";
            _usersList.ReadOnly = true;
            _usersList.RowHeadersVisible = false;
            _usersList.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            _usersList.Size = new Size(463, 140);
            _usersList.TabIndex = 0;
            _usersList.CellDoubleClick += new DataGridViewCellEventHandler(_usersList_DoubleClick);
            // 
            // groupBox3
            // 
            groupBox3.Controls.Add(_loginTab);
            groupBox3.Controls.Add(_cancelUser);
            groupBox3.Controls.Add(_saveUser);
            groupBox3.Location = new Point(12, 70);
            groupBox3.Name = "groupBox3";
            groupBox3.Size = new Size(466, 138);
            groupBox3.TabIndex = 4;
            groupBox3.TabStop = false;
            groupBox3.Text = "Administrator";
            // 
            // _loginTab
            // 
            _loginTab.Font = new Font("Microsoft Sans Serif", 9.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            _loginTab.IsChanged = false;
            _loginTab.Location = new Point(6, 19);
            _loginTab.Name = "_loginTab";
            _loginTab.Size = new Size(282, 111);
            _loginTab.TabIndex = 0;
            // 
            // _cancelUser
            // 
            _cancelUser.Enabled = false;
            _cancelUser.Font = new Font("Microsoft Sans Serif", 9.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            _cancelUser.Location = new Point(375, 72);
            _cancelUser.Name = "_cancelUser";
            _cancelUser.Size = new Size(75, 23);
            _cancelUser.TabIndex = 3;
            _cancelUser.Text = "Cancel";
            _cancelUser.UseVisualStyleBackColor = true;
            _cancelUser.Click += new EventHandler(_cancelUser_Click);
            // 
            // _saveUser
            // 
            _saveUser.Font = new Font("Microsoft Sans Serif", 9.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            _saveUser.Location = new Point(294, 72);
            _saveUser.Name = "_saveUser";
            _saveUser.Size = new Size(75, 23);
            _saveUser.TabIndex = 2;
            _saveUser.Text = "Save";
            _saveUser.UseVisualStyleBackColor = true;
            _saveUser.Click += new EventHandler(_saveUser_Click);
            // 
            // header4
            // 
            header4.BackColor = SystemColors.Control;
            header4.CausesValidation = false;
            header4.Description = "Enter your registered username and password. Click Save to apply changes or Cancel to discard them.";
            header4.Dock = DockStyle.Top;
            header4.Image = Syvolio.HomeDJ.Configurator.Properties.Resources.ic_person_outline_grey600_36dp;
            header4.Location = new Point(0, 0);
            header4.Name = "header4";
            header4.Size = new Size(490, 64);
            header4.TabIndex = 1;
            header4.Title = "Account settings";
            // 
            // _generalTab
            // 
            _generalTab.BackColor = SystemColors.Control;
            _generalTab.Controls.Add(_panelArtworkSearch);
            _generalTab.Controls.Add(_panelReplayGain);
            _generalTab.Controls.Add(_panelCueSupportForPL);
            _generalTab.Controls.Add(panel5);
            _generalTab.Controls.Add(panel3);
            _generalTab.Controls.Add(header5);
            _generalTab.Location = new Point(4, 34);
            _generalTab.Name = "_generalTab";
            _generalTab.Size = new Size(571, 408);
            _generalTab.TabIndex = 6;
            _generalTab.Text = "General";
            // 
            // _panelArtworkSearch
            // 
            _panelArtworkSearch.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _panelArtworkSearch.BackColor = Color.White;
            _panelArtworkSearch.BorderStyle = BorderStyle.FixedSingle;
            _panelArtworkSearch.Controls.Add(label3);
            _panelArtworkSearch.Controls.Add(panel20);
            _panelArtworkSearch.Controls.Add(label8);
            _panelArtworkSearch.Location = new Point(12, 303);
            _panelArtworkSearch.Name = "_panelArtworkSearch";
            _panelArtworkSearch.Size = new Size(546, 64);
            _panelArtworkSearch.TabIndex = 12;
            // 
            // label3
            // 
            label3.Dock = DockStyle.Bottom;
            label3.Font = new Font("Microsoft Sans Serif", 9.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label3.Location = new Point(0, 24);
            label3.Name = "label3";
            label3.Size = new Size(504, 38);
            label3.TabIndex = 4;
            label3.Text = "If artwork is missing, search the web using the album and artist names.";
            // 
            // panel20
            // 
            panel20.BackColor = Color.White;
            panel20.Controls.Add(_artUseWeb);
            panel20.Dock = DockStyle.Right;
            panel20.Location = new Point(504, 0);
            panel20.Name = "panel20";
            panel20.Size = new Size(40, 62);
            panel20.TabIndex = 1;
            // 
            // _artUseWeb
            // 
            _artUseWeb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _artUseWeb.AutoSize = true;
            _artUseWeb.Location = new Point(14, 25);
            _artUseWeb.Name = "_artUseWeb";
            _artUseWeb.Size = new Size(15, 14);
            _artUseWeb.TabIndex = 7;
            _artUseWeb.TextAlign = ContentAlignment.MiddleCenter;
            _artUseWeb.UseVisualStyleBackColor = true;
            _artUseWeb.CheckedChanged += new EventHandler(_artUseWeb_CheckedChanged);
            // 
            // label8
            // 
            label8.Location = new Point(0, 0);
            label8.Name = "label8";
            label8.Size = new Size(503, 24);
            label8.TabIndex = 0;
            label8.Text = "Search the web for missing artwork";
            label8.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // _panelReplayGain
            // 
            _panelReplayGain.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _panelReplayGain.BackColor = Color.White;
            _panelReplayGain.BorderStyle = BorderStyle.FixedSingle;
            _panelReplayGain.Controls.Add(label22);
            _panelReplayGain.Controls.Add(label23);
            _panelReplayGain.Controls.Add(panel18);
            _panelReplayGain.Location = new Point(12, 238);
            _panelReplayGain.Name = "_panelReplayGain";
            _panelReplayGain.Size = new Size(546, 64);
            _panelReplayGain.TabIndex = 11;
            // 
            // label22
            // 
            label22.Dock = DockStyle.Bottom;
            label22.Font = new Font("Microsoft Sans Serif", 9.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label22.Location = new Point(0, 25);
            label22.Name = "label22";
            label22.Size = new Size(504, 37);
            label22.TabIndex = 4;
            label22.Text = "Analyze loudness to keep playback volume consistent.";
            // 
            // label23
            // 
            label23.Dock = DockStyle.Top;
            label23.Location = new Point(0, 0);
            label23.Name = "label23";
            label23.Size = new Size(504, 25);
            label23.TabIndex = 0;
            label23.Text = "Enable ReplayGain analysis";
            label23.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // panel18
            // 
            panel18.BackColor = Color.White;
            panel18.Controls.Add(_enableReplayGainScan);
            panel18.Dock = DockStyle.Right;
            panel18.Location = new Point(504, 0);
            panel18.Name = "panel18";
            panel18.Size = new Size(40, 62);
            panel18.TabIndex = 1;
            // 
            // _enableReplayGainScan
            // 
            _enableReplayGainScan.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _enableReplayGainScan.AutoSize = true;
            _enableReplayGainScan.Checked = true;
            _enableReplayGainScan.CheckState = CheckState.Checked;
            _enableReplayGainScan.Location = new Point(14, 24);
            _enableReplayGainScan.Name = "_enableReplayGainScan";
            _enableReplayGainScan.Size = new Size(15, 14);
            _enableReplayGainScan.TabIndex = 7;
            _enableReplayGainScan.TextAlign = ContentAlignment.MiddleCenter;
            _enableReplayGainScan.UseVisualStyleBackColor = true;
            _enableReplayGainScan.CheckedChanged += new EventHandler(_enableReplayGainScan_CheckedChanged);
            // 
            // _panelCueSupportForPL
            // 
            _panelCueSupportForPL.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _panelCueSupportForPL.BackColor = Color.White;
            _panelCueSupportForPL.BorderStyle = BorderStyle.FixedSingle;
            _panelCueSupportForPL.Controls.Add(label20);
            _panelCueSupportForPL.Controls.Add(label21);
            _panelCueSupportForPL.Controls.Add(panel16);
            _panelCueSupportForPL.Location = new Point(12, 173);
            _panelCueSupportForPL.Name = "_panelCueSupportForPL";
            _panelCueSupportForPL.Size = new Size(546, 64);
            _panelCueSupportForPL.TabIndex = 10;
            // 
            // label20
            // 
            label20.Dock = DockStyle.Bottom;
            label20.Font = new Font("Microsoft Sans Serif", 9.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label20.Location = new Point(0, 28);
            label20.Name = "label20";
            label20.Size = new Size(504, 34);
            label20.TabIndex = 4;
            label20.Text = "Use CUE sheets to stream individual songs in saved playlists instead of the whole audio file. Privelix must be running.";
            // 
            // label21
            // 
            label21.Dock = DockStyle.Top;
            label21.Location = new Point(0, 0);
            label21.Name = "label21";
            label21.Size = new Size(504, 24);
            label21.TabIndex = 0;
            label21.Text = "Use CUE sheets in saved playlists";
            label21.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // panel16
            // 
            panel16.BackColor = Color.White;
            panel16.Controls.Add(_supportPlaylistCue);
            panel16.Dock = DockStyle.Right;
            panel16.Location = new Point(504, 0);
            panel16.Name = "panel16";
            panel16.Size = new Size(40, 62);
            panel16.TabIndex = 1;
            // 
            // _supportPlaylistCue
            // 
            _supportPlaylistCue.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _supportPlaylistCue.AutoSize = true;
            _supportPlaylistCue.Location = new Point(14, 25);
            _supportPlaylistCue.Name = "_supportPlaylistCue";
            _supportPlaylistCue.Size = new Size(15, 14);
            _supportPlaylistCue.TabIndex = 7;
            _supportPlaylistCue.TextAlign = ContentAlignment.MiddleCenter;
            _supportPlaylistCue.UseVisualStyleBackColor = true;
            // 
            // panel5
            // 
            panel5.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            panel5.BackColor = Color.White;
            panel5.BorderStyle = BorderStyle.FixedSingle;
            panel5.Controls.Add(label6);
            panel5.Controls.Add(label7);
            panel5.Controls.Add(panel6);
            panel5.Location = new Point(12, 108);
            panel5.Name = "panel5";
            panel5.Size = new Size(546, 64);
            panel5.TabIndex = 9;
            // 
            // label6
            // 
            label6.Dock = DockStyle.Bottom;
            label6.Font = new Font("Microsoft Sans Serif", 9.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label6.Location = new Point(0, 27);
            label6.Name = "label6";
            label6.Size = new Size(504, 35);
            label6.TabIndex = 4;
            label6.Text = "Generate 25-second preview clips in the Previews folder.";
            // 
            // label7
            // 
            label7.Dock = DockStyle.Top;
            label7.Location = new Point(0, 0);
            label7.Name = "label7";
            label7.Size = new Size(504, 27);
            label7.TabIndex = 0;
            label7.Text = "Generate preview files";
            label7.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // panel6
            // 
            panel6.BackColor = Color.White;
            panel6.Controls.Add(_isGenPreview);
            panel6.Dock = DockStyle.Right;
            panel6.Location = new Point(504, 0);
            panel6.Name = "panel6";
            panel6.Size = new Size(40, 62);
            panel6.TabIndex = 2;
            // 
            // _isGenPreview
            // 
            _isGenPreview.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _isGenPreview.AutoSize = true;
            _isGenPreview.Location = new Point(14, 25);
            _isGenPreview.Name = "_isGenPreview";
            _isGenPreview.Size = new Size(15, 14);
            _isGenPreview.TabIndex = 7;
            _isGenPreview.TextAlign = ContentAlignment.MiddleCenter;
            _isGenPreview.UseVisualStyleBackColor = true;
            _isGenPreview.CheckedChanged += new EventHandler(_isGenPreview_CheckedChanged);
            // 
            // panel3
            // 
            panel3.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            panel3.BackColor = Color.White;
            panel3.BorderStyle = BorderStyle.FixedSingle;
            panel3.Controls.Add(label4);
            panel3.Controls.Add(label2);
            panel3.Controls.Add(panel4);
            panel3.Location = new Point(12, 43);
            panel3.Name = "panel3";
            panel3.Size = new Size(546, 64);
            panel3.TabIndex = 9;
            // 
            // label4
            // 
            label4.Dock = DockStyle.Bottom;
            label4.Font = new Font("Microsoft Sans Serif", 9.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label4.Location = new Point(0, 26);
            label4.Name = "label4";
            label4.Size = new Size(504, 36);
            label4.TabIndex = 3;
            label4.Text = "If artist or album tags are missing, use the folder names instead.";
            // 
            // label2
            // 
            label2.Dock = DockStyle.Top;
            label2.Location = new Point(0, 0);
            label2.Name = "label2";
            label2.Size = new Size(504, 26);
            label2.TabIndex = 2;
            label2.Text = "Use folder names for missing tags";
            label2.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // panel4
            // 
            panel4.BackColor = Color.White;
            panel4.Controls.Add(_useFoldersForTags);
            panel4.Dock = DockStyle.Right;
            panel4.Location = new Point(504, 0);
            panel4.Name = "panel4";
            panel4.Size = new Size(40, 62);
            panel4.TabIndex = 1;
            // 
            // _useFoldersForTags
            // 
            _useFoldersForTags.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _useFoldersForTags.AutoSize = true;
            _useFoldersForTags.Location = new Point(14, 25);
            _useFoldersForTags.Name = "_useFoldersForTags";
            _useFoldersForTags.Size = new Size(15, 14);
            _useFoldersForTags.TabIndex = 7;
            _useFoldersForTags.TextAlign = ContentAlignment.MiddleCenter;
            _useFoldersForTags.UseVisualStyleBackColor = true;
            _useFoldersForTags.CheckedChanged += new EventHandler(_useFoldersForTags_CheckedChanged);
            // 
            // header5
            // 
            header5.BackColor = SystemColors.Control;
            header5.CausesValidation = false;
            header5.Description = "";
            header5.Dock = DockStyle.Top;
            header5.Image = Syvolio.HomeDJ.Configurator.Properties.Resources.ic_list_grey600_36dp;
            header5.Location = new Point(0, 0);
            header5.Name = "header5";
            header5.Size = new Size(490, 40);
            header5.TabIndex = 6;
            header5.Title = "General Options";
            // 
            // _about
            // 
            _about.BackColor = Color.Transparent;
            _about.Controls.Add(about1);
            _about.Location = new Point(4, 34);
            _about.Name = "_about";
            _about.Size = new Size(571, 408);
            _about.TabIndex = 5;
            _about.Text = "About";
            // 
            // about1
            // 
            about1.Font = new Font("Microsoft Sans Serif", 9.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            about1.Location = new Point(120, 64);
            about1.Name = "about1";
            about1.Size = new Size(322, 282);
            about1.TabIndex = 0;
            // 
            // _serviceStatusCheck
            // 
            _serviceStatusCheck.Enabled = true;
            _serviceStatusCheck.Interval = 1000;
            _serviceStatusCheck.Tick += new EventHandler(_serviceStatusCheck_Tick);
            // 
            // _checkUserWorker
            // 
            _checkUserWorker.WorkerSupportsCancellation = true;
            _checkUserWorker.DoWork += new DoWorkEventHandler(_checkUserWorker_DoWork);
            _checkUserWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_checkUserWorker_Complete);
            // 
            // backgroundWorker1
            // 
            backgroundWorker1.DoWork += new DoWorkEventHandler(backgroundWorker1_DoWork);
            backgroundWorker1.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker1_Completed);
            // 
            // _autoCloseTimer
            // 
            _autoCloseTimer.Interval = 600000;
            _autoCloseTimer.Tick += new EventHandler(_autoCloseTimer_Tick);
            // 
            // _close
            // 
            _close.Location = new Point(429, 424);
            _close.Name = "_close";
            _close.Size = new Size(75, 32);
            _close.TabIndex = 13;
            _close.Text = "Close";
            _close.UseVisualStyleBackColor = true;
            _close.Click += new EventHandler(_close_Click);
            // 
            // backgroundWorker2
            // 
            backgroundWorker2.DoWork += new DoWorkEventHandler(backgroundWorker2_DoWork);
            backgroundWorker2.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker2_Complete);
            // 
            // _previewCheck
            // 
            _previewCheck.Enabled = true;
            _previewCheck.Interval = 10000;
            _previewCheck.Tick += new EventHandler(_previewCheck_Tick);
            // 
            // _dbSaveTimerCheck
            // 
            _dbSaveTimerCheck.Enabled = true;
            _dbSaveTimerCheck.Interval = 2000;
            _dbSaveTimerCheck.Tick += new EventHandler(_dbSaveTimerCheck_Tick);
            // 
            // _scanMessage
            // 
            _scanMessage.AutoSize = true;
            _scanMessage.BackColor = Color.Transparent;
            _scanMessage.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, 0);
            _scanMessage.ForeColor = Color.Green;
            _scanMessage.Location = new Point(13, 418);
            _scanMessage.Name = "_scanMessage";
            _scanMessage.Size = new Size(224, 18);
            _scanMessage.TabIndex = 14;
            _scanMessage.Text = "Library scan in progress...";
            _scanMessage.TextAlign = ContentAlignment.MiddleLeft;
            _scanMessage.Visible = false;
            // 
            // _libscanTimerCheck
            // 
            _libscanTimerCheck.Enabled = true;
            _libscanTimerCheck.Interval = 10000;
            _libscanTimerCheck.Tick += new EventHandler(_libscanTimerCheck_Tick);
            // 
            // progressBar1
            // 
            progressBar1.Location = new Point(12, 441);
            progressBar1.Name = "progressBar1";
            progressBar1.Size = new Size(323, 15);
            progressBar1.Style = ProgressBarStyle.Marquee;
            progressBar1.TabIndex = 15;
            progressBar1.Visible = false;
            // 
            // _stopScan
            // 
            _stopScan.Location = new Point(341, 425);
            _stopScan.Name = "_stopScan";
            _stopScan.Size = new Size(75, 32);
            _stopScan.TabIndex = 16;
            _stopScan.Text = "Stop";
            _stopScan.UseVisualStyleBackColor = true;
            _stopScan.Visible = false;
            _stopScan.Click += new EventHandler(_stopScan_Click);
            // 
            // _checkScanStopWorker
            // 
            _checkScanStopWorker.DoWork += new DoWorkEventHandler(_checkScanStopWorker_DoWork);
            _checkScanStopWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_checkScanStopWorker_Complete);
            // 
            // _loadUsersWorker
            // 
            _loadUsersWorker.DoWork += new DoWorkEventHandler(_loadUsersWorker_DoWork);
            _loadUsersWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_loadUsersWorker_Completed);
            // 
            // _deleteUserWorker
            // 
            _deleteUserWorker.DoWork += new DoWorkEventHandler(_deleteUserWorker_DoWork);
            _deleteUserWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_deleteUserWorker_Complete);
            // 
            // _updateUserWorker
            // 
            _updateUserWorker.DoWork += new DoWorkEventHandler(_updateUserWorker_DoWork);
            _updateUserWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_updateUserWorker_Complete);
            // 
            // _dbStatusWorker
            // 
            _dbStatusWorker.DoWork += new DoWorkEventHandler(_dbStatusWorker_DoWork);
            _dbStatusWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_dbStatusWorker_Completed);
            // 
            // toolTip1
            // 
            toolTip1.AutoPopDelay = 15000;
            toolTip1.InitialDelay = 500;
            toolTip1.ReshowDelay = 100;
            // 
            // MainWindow
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(518, 466);
            Controls.Add(_stopScan);
            Controls.Add(progressBar1);
            Controls.Add(_scanMessage);
            Controls.Add(_close);
            Controls.Add(_tabs);
            FormBorderStyle = FormBorderStyle.Fixed3D;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            Name = "MainWindow";
            Padding = new Padding(10, 10, 10, 50);
            Text = "Privelix Configurator";
            Load += new EventHandler(MainWindow_Load);
            _tabs.ResumeLayout(false);
            _libraryStatusTab.ResumeLayout(false);
            _libraryStatusTab.PerformLayout();
            ((ISupportInitialize)_newVersionWarningIcon).EndInit();
            groupBox5.ResumeLayout(false);
            ((ISupportInitialize)_dbImage).EndInit();
            header1.ResumeLayout(false);
            header1.PerformLayout();
            _foldersTab.ResumeLayout(false);
            _foldersTab.PerformLayout();
            _portTab.ResumeLayout(false);
            _securityTab.ResumeLayout(false);
            groupBox4.ResumeLayout(false);
            groupBox3.ResumeLayout(false);
            _generalTab.ResumeLayout(false);
            _panelArtworkSearch.ResumeLayout(false);
            panel20.ResumeLayout(false);
            panel20.PerformLayout();
            _panelReplayGain.ResumeLayout(false);
            panel18.ResumeLayout(false);
            panel18.PerformLayout();
            _panelCueSupportForPL.ResumeLayout(false);
            panel16.ResumeLayout(false);
            panel16.PerformLayout();
            panel5.ResumeLayout(false);
            panel6.ResumeLayout(false);
            panel6.PerformLayout();
            panel3.ResumeLayout(false);
            panel4.ResumeLayout(false);
            panel4.PerformLayout();
            _about.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
