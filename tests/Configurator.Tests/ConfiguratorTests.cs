/*
 * Drives the configurator's real forms end to end from the test thread through Ui. Each test
 * starts with a fresh Install, whose constructor also starts the local central server, and ends by
 * disposing it, which closes every visible form. Results are read back from StreamerSettings,
 * FolderSettings, ScanFile and the local stores rather than from the controls. A click that opens
 * a modal box is sent with Ui.Post and the box is answered with Ui.Press, because Ui.Do would
 * block until the box closed. Background effects such as server replies, workers and scans are
 * awaited with Ui.Until, and the tests run one at a time because they share these static settings.
 */
using System.Diagnostics;
using Syvolio.HomeDJ.Client.Shared;
using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.Configurator;
using Syvolio.HomeDJ.Configurator.Controls;
using Syvolio.HomeDJ.Configurator.Wizard;
using Syvolio.HomeDJ.Extensions.Security;
using Syvolio.HomeDJ.Model.Security;
using Privelix.LocalStorage;

namespace Configurator.Tests;

// The configurator's jobs as a user does them: the real forms under Mono + Xvfb, the central-server stand-in behind them.
public class ConfiguratorTests
{
    /// <summary>
    /// A wrong password must leave the wizard on its login page. The accepted one must move it to
    /// the folders page. After that, the folder list is reduced to a single folder and the wizard
    /// is stepped to Finish. The test then checks that Finish stored the user, password and folder,
    /// left a scan request, and started the configurator again through mono.
    /// </summary>
    [Fact]
    public void WizardSignsInAgainstTheServerThenFinishSavesTheSetupRequestsAScanAndRelaunches()
    {
        using var install = new Install();
        StreamerSettings.UserName = ""; // as on a fresh install
        // The old scan request is removed, so the final ScanFile.IsExists check can only pass if
        // Finish wrote a new one.
        ScanFile.Delete("test");
        var wizard = Ui.Get(() => { var w = new StartupWizard(); w.Show(); return w; });
        var next = wizard.Find<Button>("_next");
        Ui.Do(next.PerformClick);
        var login = wizard.Field<LoginInfoControl>("_loginInfo");
        Ui.Do(() => { login.Find<TextBox>("_userName").Text = "demo"; login.Find<TextBox>("_password").Text = "wrong"; });

        // Post rather than Do: this click shows the modal failure box, and Do would not return
        // until that box was closed.
        Ui.Post(next.PerformClick);
        Ui.Press(Ui.Window("Authentication Failed."), "OK");
        Assert.True(Ui.Get(() => wizard.Find<WizardPage>("_loginPage").Visible));

        Ui.Do(() => login.Find<TextBox>("_password").Text = "demo-password");
        Ui.Post(next.PerformClick);
        // Polled, because the folders page only shows once the server has accepted the sign-in.
        Ui.Until(() => wizard.Find<WizardPage>("_foldersPage").Visible);
        string music = Directory.CreateDirectory(Path.Combine(Install.Root, "Wizard Music")).FullName;
        // Clearing the list before adding makes the stored folder set exactly one entry, which the
        // end of the test compares with a one-element array.
        Ui.Do(() => { var list = wizard.Find<AddRemoveFoldersControl>("_folders").Field<ListBox>("_folders"); list.Items.Clear(); list.Items.Add(music); });
        Ui.Do(next.PerformClick);
        Ui.Do(next.PerformClick);
        // Two more Next clicks after the folders page reach the last page, where the button reads
        // Finish.
        Assert.Equal("Finish", Ui.Get(() => next.Text));
        Ui.Post(next.PerformClick);

        // Finish saves, requests a scan and relaunches before the wizard is disposed, so this wait
        // allows 90 seconds instead of the default 60.
        Ui.Until(() => wizard.IsDisposed, 90);
        // through mono, from the installation root
        string exe = Path.Combine(Install.Root, "Syvolio.HomeDJ.Configurator.exe");
        string relaunched = null;
        // Each numeric folder under /proc is a process. The assignment inside the lambda keeps the
        // first one whose command line is mono followed by this exe, so the next line can read its
        // id.
        Ui.Until(() => (relaunched = Directory.GetDirectories("/proc").FirstOrDefault(p => int.TryParse(Path.GetFileName(p), out _) && Started(p, exe))) != null);
        var process = Process.GetProcessById(int.Parse(Path.GetFileName(relaunched)));
        // The relaunched configurator is ended here so it does not outlive the test, or keep a
        // later configurator waiting as in ASecondConfiguratorWaitsUntilTheFirstHasEnded.
        process.Kill();
        process.WaitForExit();
        Assert.Equal("demo", StreamerSettings.UserName);
        Assert.Equal("demo-password", StreamerSettings.Password);
        Assert.Equal(new[] { music }, FolderSettings.Folders);
        Assert.True(ScanFile.IsExists);
    }

    /// <summary>
    /// cmdline holds the arguments separated by NUL. For example, "/usr/bin/mono\0&lt;exe&gt;\0"
    /// splits into "/usr/bin/mono", the exe path and an empty string, and Path.GetFileName reduces
    /// the first to "mono". A process that ends between the /proc listing and this read gives an
    /// IOException and counts as no match.
    /// </summary>
    static bool Started(string proc, string exe)
    {
        try { return File.ReadAllText(Path.Combine(proc, "cmdline")).Split('\0') is var args && args.Length > 1 && Path.GetFileName(args[0]) == "mono" && args[1] == exe; }
        catch (IOException) { return false; }
    }

    /// <summary>
    /// The user is stored before the window is built, so pages that read the stored credentials
    /// when they load find an accepted user.
    /// </summary>
    static MainWindow Open()
    {
        StreamerSettings.UserName = "demo";
        StreamerSettings.Password = "demo-password";
        return Ui.Get(() => { var w = new MainWindow(); w.Show(); return w; });
    }

    /// <summary>
    /// Selecting the TabPage held in the window's own field runs the tab's selection handlers on
    /// the UI thread, as a user's click would.
    /// </summary>
    static void Page(MainWindow window, string name) => Ui.Do(() => window.Find<TabControl>("_tabs").SelectedTab = window.Field<TabPage>(name));

    [Fact]
    public void FoldersPageAddsAndRemovesAMusicFolder()
    {
        using var install = new Install();
        var window = Open();
        Page(window, "_foldersTab");
        string music = Directory.CreateDirectory(Path.Combine(Install.Root, "My Music")).FullName;

        // The Select Folder dialog is modal, hence Post, and its path box is filled before OK is
        // pressed.
        Ui.Post(window.Find<Button>("_add").PerformClick);
        var dialog = Ui.Window("Select Folder");
        Ui.Do(() => dialog.Find<TextBox>("Path").Text = music);
        Ui.Press(dialog, "OK");
        Ui.Until(() => FolderSettings.Folders.Contains(music));

        var list = window.Field<AddRemoveFoldersControl>("_folders").Field<ListBox>("_folders");
        Ui.Do(() => list.SelectedItem = music);
        Ui.Until(() => window.Find<Button>("_remove").Enabled); // enabled while no library scan runs
        Ui.Do(window.Find<Button>("_remove").PerformClick);
        // No wait is needed here: Do returns after the click handler has run, and the removal is
        // already stored by then.
        Assert.DoesNotContain(music, FolderSettings.Folders);
    }

    [Fact]
    public void NetworkPageStoresDirectConnectionPortAndProxy()
    {
        using var install = new Install();
        var window = Open();
        Page(window, "_portTab");
        var direct = window.Find<CheckBox>("_noFirewall");
        bool relay = StreamerSettings.ForceRelay;
        // The check box is the inverse of ForceRelay, so setting it to the current ForceRelay
        // value always flips the setting, whatever the install starts with. For example,
        // ForceRelay true sets the box to checked, and ForceRelay must then read false.
        Ui.Do(() => direct.Checked = relay);
        Assert.Equal(!relay, StreamerSettings.ForceRelay);

        var port = window.Find<PortControl>("_port").Find<TextBox>("_port");
        string stop = Path.Combine(Install.Root, "stop.txt");
        // Deleting stop.txt first means its presence later can only come from the port change.
        File.Delete(stop);
        Ui.Do(() => { port.Focus(); port.Text = "1"; }); // the first key of 12001: no partial port is saved, no server stop
        Assert.NotEqual(1, StreamerSettings.ServerPort);
        Assert.False(File.Exists(stop));
        // Moving the focus away commits the whole port: only then is 12001 stored and stop.txt
        // written.
        Ui.Do(() => { port.Text = "12001"; direct.Focus(); });
        Assert.Equal(12001, StreamerSettings.ServerPort);
        Assert.True(File.Exists(stop));

        Ui.Do(() => { window.Find<RadioButton>("_manual").Checked = true; window.Find<TextBox>("_address").Text = "http://127.0.0.1:3128/"; });
        Assert.Equal(new Uri("http://127.0.0.1:3128/"), StreamerSettings.ProxyAddress);
        // Choosing a manual proxy disables the direct-connection box.
        Assert.False(Ui.Get(() => direct.Enabled));
    }

    [Fact]
    public void SecurityPageSavesTheAdministratorOnlyAfterTheServerAcceptsIt()
    {
        using var install = new Install();
        var window = Open();
        // A stale password and an empty token make the user list fail when the tab opens, and put
        // the stale value in the password field.
        StreamerSettings.Password = "stale";
        StreamerSettings.Token = Guid.Empty;
        Page(window, "_securityTab");
        Ui.Press(Ui.Window("Error"), "OK"); // no token is stored yet: the user list cannot load
        var login = window.Field<LoginInfoControl>("_loginTab");

        Ui.Do(() => login.Find<TextBox>("_password").Text = "wrong");
        Ui.Post(window.Find<Button>("_saveUser").PerformClick);
        Ui.Press(Ui.Window("Authentication Failed"), "OK");
        // A rejected save resets the field to the stored password, which stays "stale" until the
        // server accepts a new one.
        Ui.Until(() => login.Find<TextBox>("_password").Text == "stale");

        Ui.Do(() => login.Find<TextBox>("_password").Text = "demo-password");
        Ui.Post(window.Find<Button>("_saveUser").PerformClick);
        Ui.Until(() => StreamerSettings.Password == "demo-password");
    }

    [Fact]
    public void GeneralPageStoresTheOptions()
    {
        using var install = new Install();
        var window = Open();
        Page(window, "_generalTab");
        // The starting values are recorded so each box is set to the opposite, and the change
        // shows whatever the defaults are.
        bool previews = StreamerSettings.GeneratePreviews, gain = StreamerSettings.EnableReplayGainScan, artwork = StreamerSettings.ArtworkWebLookup;
        Ui.Do(() =>
        {
            window.Field<CheckBox>("_isGenPreview").Checked = !previews;
            window.Field<CheckBox>("_enableReplayGainScan").Checked = !gain;
            window.Field<CheckBox>("_artUseWeb").Checked = !artwork;
            // Index 2 of the analysis box is stored as AnalysisStrength.Strong, as the last
            // assertion checks.
            window.Find<ComboBox>("AnalysisStrength").SelectedIndex = 2;
        });
        Assert.Equal(!previews, StreamerSettings.GeneratePreviews);
        Assert.Equal(!gain, StreamerSettings.EnableReplayGainScan);
        Assert.Equal(!artwork, StreamerSettings.ArtworkWebLookup);
        Assert.Equal(Privelix.LocalStorage.AnalysisStrength.Strong, StreamerSettings.AnalysisLevel);
    }

    [Fact]
    public void SecurityPageListsTheUsersAndEditsAndDeletesOne()
    {
        using var install = new Install();
        // the session token the home server stores when it signs in
        var login = new ServerLoginInfo { UserName = "demo", UserPassword = StreamerSettings.EncPassword("demo-password"), IpAddress = "", SoftVersion = Class1.Version, MACs = new[] { StreamerSettings.ServerID } };
        // The token returned by CheckLogin lets the security page load the user list without the
        // error box the other security test meets.
        StreamerSettings.Token = login.CheckLogin("demo", login.UserPassword, Class1.Version);
        var window = Open();
        Page(window, "_securityTab");
        var users = window.Field<DataGridView>("_usersList");
        // The server starts with a single user, guest, whose third cell is false. The edit below
        // sets it to true.
        Ui.Until(() => users.Visible && users.Rows.Count == 1 && (string)users.Rows[0].Cells[0].Value == "guest" && !(bool)users.Rows[0].Cells[2].Value);

        void Edit(string button)
        {
            // The private double-click handler is called with row 0, cell 0, which opens Edit User
            // for guest. Post is used because that form is modal.
            Ui.Post(() => window.GetType().GetMethod("_usersList_DoubleClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(window, new object[] { users, new DataGridViewCellEventArgs(0, 0) }));
            var form = Ui.Window("Edit User");
            Ui.Do(() => form.Find<CheckBox>("_download").Checked = true);
            Ui.Press(form, button);
        }
        Edit("_save");
        // Saving with _download checked turns the row's third cell true.
        Ui.Until(() => users.Visible && users.Rows.Count == 1 && (bool)users.Rows[0].Cells[2].Value);
        string stored = Path.Combine(Central.Data, "users.json"), saved = File.ReadAllText(stored);
        File.WriteAllText(stored, "[]"); // the user is gone from the server: it answers "ERROR"
        Edit("_save");
        Ui.Press(Ui.Window("Error"), "OK");
        // The saved users are put back so the delete below finds guest on the server.
        File.WriteAllText(stored, saved);
        Edit("_delete");
        Ui.Until(() => users.Visible && users.Rows.Count == 0);
    }

    [Fact]
    public void DatabasePageBrowsesAndSearchesATable()
    {
        using var install = new Install();
        var window = Open();
        var tabs = window.Find<TabControl>("_tabs");
        // This tab has no field in the window, so it is found by its caption, and the viewer is
        // the first control on the page.
        Ui.Do(() => tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().First(p => p.Text == "Database"));
        var viewer = Ui.Get(() => tabs.SelectedTab.Controls[0]);
        Ui.Do(() => viewer.Field<ComboBox>("database").SelectedIndex = 3); // settings.db
        var table = viewer.Field<ComboBox>("table");
        Ui.Until(() => table.Items.Contains("settings"));
        Ui.Do(() => table.SelectedItem = "settings");
        var grid = viewer.Field<DataGridView>("grid");
        // This waits until rows have loaded and the label counts exactly the rows in the grid.
        Ui.Until(() => grid.RowCount > 0 && viewer.Field<Label>("rowCount").Text == "Total rows: " + grid.RowCount);

        Ui.Do(() => viewer.Field<TextBox>("search").Text = "no such setting");
        // A search with no match empties the grid, and the label switches from "Total rows" to
        // "Matching rows: 0".
        Ui.Until(() => viewer.Field<Label>("rowCount").Text == "Matching rows: 0" && grid.RowCount == 0);
    }

    [Fact]
    public void ASecondConfiguratorWaitsUntilTheFirstHasEnded()
    {
        using var install = new Install();
        StreamerSettings.UserName = "demo";
        bool firstStarted = false, secondStarted = false;
        Process Start(Action started)
        {
            // Each instance is started through mono from the installation root. Its standard
            // output is read line by line, and the callback runs once the program prints
            // Main->Started.
            var process = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(Install.Root, "Syvolio.HomeDJ.Configurator.exe")}\"")
            { UseShellExecute = false, RedirectStandardOutput = true });
            process.OutputDataReceived += (_, e) => { if (e.Data?.Contains("Main->Started") == true) started(); };
            process.BeginOutputReadLine();
            return process;
        }
        var first = Start(() => firstStarted = true);
        try
        {
            Ui.Until(() => firstStarted);
            var second = Start(() => secondStarted = true);
            try
            {
                // Four seconds gives the second instance time to print its start line if it were
                // not waiting for the first.
                Thread.Sleep(4000);
                Assert.False(secondStarted);
                first.Kill();
                // Once the first instance is killed, the second must start within 10 seconds.
                Ui.Until(() => secondStarted, 10);
            }
            finally { second.Kill(); }
        }
        finally
        {
            // The first instance may already have been killed inside the try block.
            if (!first.HasExited) first.Kill();
        }
    }

    [Fact]
    public void LibraryStatusFollowsReplayGainThenTheScan()
    {
        using var install = new Install();
        StreamerSettings.EnableReplayGainScan = true;
        // The counts "10 4" should show as "RG: 4 / 10" and a bar value of 40, that is 4 of 10 as
        // a percentage.
        ScannerStore.SetSetting("replaygain_counts", "10 4");
        var window = Open();
        // The label is only followed while a process with the replay-gain worker's name runs, so
        // the check sits inside the Worker's lifetime.
        using (new Worker("Syvolio.HomeDJ.ReplayGain"))
            Ui.Until(() => window.Field<Label>("_aReplayGainLabel").Text == "RG: 4 / 10" && window.Field<ProgressBar>("_aReplayGainProgress").Value == 40, 30);

        ScanFile.StartLibraryScan();
        ScannerStore.Begin("full"); // as libscan does
        // A total of 10 with 4 done should show as "Scanning: 4 of 10", with the progress bar at
        // 4.
        ScanFile.WriteProgress("Scanning", 10, 4);
        using (new Worker("libscan"))
        {
            var status = window.Field<SyncStatusControl>("syncStatusControl1");
            Ui.Until(() => status.Find<Label>("_status").Text == "Scanning: 4 of 10" && window.Field<ProgressBar>("progressBar1").Value == 4);
            using (LiveWorkerStatus.Start("libscan"))
            {
                ScanFile.WriteProgress("Scanning library", -2, 7); // live, before libscan knows the total
                // Without a known total, the label ends in an ellipsis and the bar switches to
                // marquee style.
                Ui.Until(() => status.Find<Label>("_status").Text == "Scanning library…" && window.Field<ProgressBar>("progressBar1").Style == ProgressBarStyle.Marquee);
            }
        }
    }

    [Fact]
    public void StartScanWaitsForLibscanAndStopScanCancelsTheRequest()
    {
        using var install = new Install();
        ScanFile.Delete("test");
        var window = Open();
        Page(window, "_foldersTab");
        var start = window.Field<Button>("_scanStart");
        Ui.Until(() => start.Enabled);
        Ui.Post(start.PerformClick);
        // After Start, a wait box titled with the product name stays open until a libscan process
        // appears.
        var wait = Ui.Window("Privelix");
        Assert.True(ScanFile.IsExists); // the request the home server starts libscan on
        using (new Worker("libscan"))
        {
            // The running libscan worker is what lets the wait box close.
            Ui.Until(() => !wait.Visible);
            var stop = window.Field<Button>("_scanStop");
            Ui.Until(() => stop.Enabled);
            Ui.Post(stop.PerformClick);
            wait = Ui.Window("Privelix");
            // Stop removes the scan request while its own wait box is still shown.
            Assert.False(ScanFile.IsExists);
        }
        // This second wait box closes only after the libscan worker has ended.
        Ui.Until(() => !wait.Visible);
    }

    [Fact]
    public void UpdateNoticeAndMyPrivelixLinkComeFromTheServer()
    {
        using var install = new Install();
        var settings = new ConfigurationSettings();
        // Install stores the new version as already notified so other tests see no box. Clearing
        // it here makes the notice show.
        settings.WriteValue("configurator", "lastnotifiedversion", "");
        var window = Open();
        Ui.Press(Ui.Window("Privelix update available"), "OK");
        Ui.Until(() => settings.ReadValue("configurator", "lastnotifiedversion") == Central.NewVersion); // stored once the box has closed
        Assert.True(Ui.Get(() => window.Find<Control>("UpdateAvailableCard").Visible));
        // The card's link text comes from the server's reply.
        Ui.Until(() => window.Find<Control>("MyPrivelixCard").Visible && window.Find<LinkLabel>("MyPrivelixLink").Text == "My Privelix (local stand-in) ↗");
    }

    [Fact]
    public void AboutShowsTheVersionAndStoresTheDiagnosticsChoice()
    {
        using var install = new Install();
        // Both settings start false, so the single check box below is seen to turn on both.
        StreamerSettings.EnableDiag = StreamerSettings.EnableAnalytics = false;
        var window = Open();
        Page(window, "_about");
        Assert.Equal("Current version: " + Class1.Version, Ui.Get(() => window.Find<Label>("_version").Text));
        Ui.Do(() => window.Find<CheckBox>("_enableDiag").Checked = true);
        Assert.True(StreamerSettings.EnableDiag && StreamerSettings.EnableAnalytics);
    }

    [Fact]
    public void MaintenanceClearsTheScanHistoryAfterConfirmation()
    {
        using var install = new Install();
        // A scan error row gives the cleanup something to remove.
        new ScanStateRepository().Error("/music/bad.mp3", "unreadable");
        var window = Open();
        var tabs = window.Find<TabControl>("_tabs");
        Ui.Do(() => tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().First(p => p.Text == "Maintenance"));
        var panel = Ui.Get(() => tabs.SelectedTab.Controls[0]);
        // Index 2 is the cleanup whose effect the last assertion checks: an empty scan_errors
        // table.
        Ui.Do(() => panel.Field<ComboBox>("cleanup").SelectedIndex = 2);
        // The button sits in the panel's first child and is found by its text. Post is used
        // because a confirmation box opens.
        Ui.Post(() => panel.Controls[0].Controls.OfType<Button>().First(b => b.Text == "Run selected cleanup…").PerformClick());
        Ui.Press(Ui.Window("Database cleanup"), "Yes");
        var status = panel.Field<Label>("status");
        Ui.Until(() => status.Text.StartsWith("Cleanup completed. Safety backup: "));
        // The status text ends with the path of the backup made before the cleanup, and that file
        // must exist.
        Assert.True(File.Exists(Ui.Get(() => status.Text).Substring("Cleanup completed. Safety backup: ".Length)));
        // An empty filter counts every row of scan_errors, so zero means the table was emptied.
        Assert.Equal(0, new DatabaseBrowserRepository().Count(LocalDatabaseSelection.Scanner, "scan_errors", "", CancellationToken.None));
    }
}
