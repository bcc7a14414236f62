/*
 * Lets the user keep a list of music folders and library XML files, plus a playlist folder and a
 * scan thread count, and stores them in FolderSettings and StreamerSettings. Add, the library-file
 * button and Remove edit the _folders list box. Each successful edit calls Save, which writes the
 * whole list back, and then raises Changed. Paths that start with \\ first go through
 * ConfigureLogin, which keeps asking for credentials until valid ones are stored or the user
 * cancels. A timer ticking every second checks ScanFile.IsRunning, turns the editing controls off
 * while a scan runs, and raises ScanCheckTick on each tick.
 */
using Enterprise;
using Enterprise.Diagnostics;
using Ookii.Dialogs;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.Client.Shared;
using Syvolio.HomeDJ.Client.Shared.iTunes;

namespace Syvolio.HomeDJ.Configurator.Controls;

public partial class AddRemoveFoldersControl : UserControl
{
    public AddRemoveFoldersControl()
    {
        InitializeComponent();
        // This call must come after InitializeComponent because it places the controls that method
        // creates into layout grids.
        ConfigureFolderLayout();
    }

    public event EventHandler Changed;
    public event EventHandler ScanCheckTick;
    public bool IsScanning;
    public bool IsChanged { get; set; }
    /// <summary>
    /// This is where the Add dialog opens. After a library XML file is added it holds that file's
    /// path, not a folder.
    /// </summary>
    private string _lastAddedFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);

    private void AddRemoveFoldersControl_Load(object sender, EventArgs e)
    {
        // Returns early in the designer so that settings are not read and the timer is not started
        // at design time.
        if (DesignMode)
        {
            return;
        }
        IsChanged = false;

        if (!_libscanMonitor.Enabled)
            _libscanMonitor.Enabled = true;

        try
        {
            if (FolderSettings.Folders.Length > 0)
                _folders.Items.AddRange(FolderSettings.Folders);
        }
        catch (Exception ex)
        {
            // A folder list that can't be read leaves the list box empty, and the control keeps
            // working. The next Save overwrites the stored list with whatever the box then holds.
            Logging.LogError("The stored folder list can't be read; saving the folders replaces it. " + ex.Message, ex);
        }

        // Offers one entry per core, with at least one. For example, 4 cores gives the choices 1,
        // 2, 3 and 4.
        int iCPUs = Math.Max(1, Utilities.GetNumberOfCPUCores());
        for (int i = 1; i <= iCPUs; i++)
        {
            _threads.Items.Add(i);
        }

        try
        {
            // Setting the selection raises _threads_SelectedIndexChanged, which writes the value
            // back to StreamerSettings.Threads while the control loads.
            _threads.SelectedItem = StreamerSettings.Threads;
        }
        catch
        {
            // The value 1 is always in the list, because iCPUs is at least 1.
            _threads.SelectedItem = 1;
        }

        _playlistFolder.Text = FolderSettings.PlaylistsFolder;
    }

    /// <summary>
    /// Adds the Music folder only to an empty list. It neither sets IsChanged nor calls Save, so
    /// the caller has to persist it.
    /// </summary>
    public void AddDefaultIfBlank()
    {
        if (Count == 0)
        {
            _folders.Items.Add(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic));
        }
    }

    /// <summary>
    /// The value set here lasts only until the next monitor tick, which sets these controls again
    /// from the scan state.
    /// </summary>
    public bool CanAdd
    {
        get { return _add.Enabled; }
        set
        {
            _add.Enabled = value;
            _addiTunes.Enabled = value;
            _threads.Enabled = value;
        }
    }

    public bool CanRemove
    {
        get { return _remove.Enabled; }
        set
        {
            _remove.Enabled = value;
        }
    }

    public int Count
    {
        get { return _folders.Items.Count; }
    }

    private void _add_Click(object sender, EventArgs e)
    {
        // The dialog opens at the last added path, which starts as the user's Music folder.
        VistaFolderBrowserDialog dlg = new VistaFolderBrowserDialog();
        dlg.SelectedPath = _lastAddedFolder;
        if (dlg.ShowDialog() != DialogResult.Cancel )
        {
            string strFolder = dlg.SelectedPath;
            // The path is converted with GetUNCPath before the duplicate check. A path that can be
            // written more than one way is therefore compared in the form this returns.
            strFolder = Enterprise.Utilities.GetUNCPath(strFolder);
            Logging.LogInfo(ClassName, "_add_Click", string.Format("Trying to add folder: {0}", strFolder));
            // The duplicate check compares strings exactly, so a path that differs only in letter
            // case counts as a new entry.
            if (!_folders.Items.Contains(strFolder))
            {
                IsChanged = true;
                bool valid = true;
                if (strFolder.StartsWith("\\\\"))
                {
                    valid = ConfigureLogin(strFolder);
                }
                if (valid)
                {
                    // If the chosen folder holds a library XML file, the user picks one of three
                    // outcomes. Yes imports the file instead of the folder. No adds the folder as
                    // a plain folder. Cancel adds nothing.
                    string itunesFile = iTunesLibraryImporter.Find(strFolder);
                    if (!string.IsNullOrEmpty(itunesFile))
                    {
                        var result = MessageBox.Show(this,
                            $"Found iTunes library file '{Path.GetFileName(itunesFile)}'.\r\n\r\nDo you want to use this file instead of folder scan?",
                            "iTunes file detected", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                        switch (result)
                        {
                            case DialogResult.Cancel:
                                valid = false;
                                break;
                            case DialogResult.Yes:
                                // catch iTunes status here
                                iTunesProcessStatus iTunes = new iTunesProcessStatus();
                                valid = true;
                                // Every network share that the imported library uses must pass
                                // ConfigureLogin. The file is added only if all of them do, and
                                // the loop stops at the first refusal.
                                if (iTunes.Start(this, itunesFile) == DialogResult.OK)
                                {
                                    foreach (string share in iTunes.Shares)
                                    {
                                        valid = ConfigureLogin(share);
                                        if (!valid)
                                        {
                                            break;
                                        }
                                    }

                                    if (valid)
                                    {
                                        _folders.Items.Add(itunesFile);
                                        _lastAddedFolder = itunesFile;
                                        Save();
                                        Changed?.Invoke(this, EventArgs.Empty);
                                        // Setting valid to false here stops the plain-folder
                                        // branch below from also adding strFolder.
                                        valid = false; // tell non-itunes method we're done
                                    }
                                }
                                else
                                {
                                    valid = false;
                                }
                                break;
                            case DialogResult.No:
                                break;
                        }
                    }
                }

                // strFolder is added only when no earlier step cleared valid: the network login
                // and the library-file prompt.
                if (IsChanged & valid)
                {
                    _folders.Items.Add(strFolder);
                    _lastAddedFolder = strFolder;
                    Save();
                    Changed?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }

    #region Library Scan
    private void _remove_Click(object sender, EventArgs e)
    {
        if (_folders.SelectedIndex >= 0)
        {
            IsChanged = true;
            _folders.Items.RemoveAt(_folders.SelectedIndex);
            bool hasNetworkFolders = false;
            // Looks for any remaining \\ path after the removal.
            foreach (string folder in _folders.Items)
            {
                if (folder.StartsWith(@"\\"))
                {
                    hasNetworkFolders = true;
                    break;
                }
            }
            // With no network entry left, the stored credentials are cleared and the server is
            // stopped.
            if (!hasNetworkFolders)
            {
                StreamerSettings.ClearCredentialsFile();
                PortControl.StopServer(this);
            }
            Changed?.Invoke(this, EventArgs.Empty);
        }
        // Save runs even when nothing was selected, so the stored list always matches the list box
        // afterwards.
        Save();
    }

    public bool ConfigureLogin(string folderName)
    {
        // The Uri gives the host of the UNC path. For \\nas\music\a, Host is "nas", and this
        // becomes the credential domain below.
        Uri folder = new Uri(folderName);
        string share = Utilities.GetUNCShare(folderName);
        var credential = StreamerSettings.GetCredential(share);
        // Stored credentials that are still valid for the share skip the prompt entirely.
        if (credential != null && Win32.IsCredentialsValid(credential, share))
        {
            return true;
        }
        // The prompt repeats until valid credentials are saved or the user cancels. After invalid
        // entries or an exception, the dialog appears again.
        while (credential == null || !Win32.IsCredentialsValid(credential, share))
        {
            try
            {
                var dlg = new CredentialDialog();
                dlg.Target = share;
                dlg.Content = $"Folder '{folderName}' is on a network share. Enter a username and password to access it.";
                dlg.MainInstruction = "Enter network credentials for: " + share;
                DialogResult results = dlg.ShowDialog();
                switch (results)
                {
                    case DialogResult.OK:
                        // The domain is set to the path's host before the check, so whatever the
                        // user typed as a domain is replaced.
                        dlg.Credentials.Domain = folder.Host;
                        if (Win32.IsCredentialsValid(dlg.Credentials, dlg.Target))
                        {
                            credential = dlg.Credentials;
                        }
                        else
                        {
                            MessageBox.Show(this, string.Format("Invalid Username or Password.\r\nCannot access folder '{0}' with the supplied network credentials.", folderName),
                                "Unable to add folder", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            credential = null;
                        }
                        if (credential != null)
                        {
                            StreamerSettings.SetCredential(credential, share);
                            // The server is stopped after new credentials are stored.
                            PortControl.StopServer(this);
                            return true;
                        }
                        break;
                    case DialogResult.Cancel:
                        // Returning false here makes every caller skip adding the folder or share.
                        return false; // this will cancel out of library add...
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Error Saving Credentials for UNC: " + share, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        return false; // fall through without making a change        
    }

    public bool Save()
    {
        try
        {
            // The whole list box is written as one string array, which replaces the stored list.
            FolderSettings.Folders = _folders.Items.Cast<string>().ToArray();
            IsChanged = false;
            return true;
        }
        catch (Exception ex)
        {
            // If the write fails, IsChanged keeps its previous value, so the control still reports
            // unsaved changes.
            MessageBox.Show(this, string.Format("Unable to save folder configuration: {0}", ex.Message), "Error while saving configuration", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
        }
    }

    public bool IsScanEnabled
    {
        get
        {
            // True only when Add and Remove are both enabled. The monitor tick allows this only
            // when no scan is running and a folder is selected.
            return _add.Enabled & _remove.Enabled;
        }
    }
    #endregion

    private void _libscanMonitor_Tick(object sender, EventArgs e)
    {
        if (ScanFile.IsRunning)
        {
            IsScanning = true;
            _add.Enabled = false;
            _addiTunes.Enabled = false;
            _remove.Enabled = false;
            _threads.Enabled = false;
        }
        else
        {
            IsScanning = false;
            _add.Enabled = true;
            _addiTunes.Enabled = true;
            // Remove is enabled only while a list entry is selected. Otherwise _remove_Click would
            // have no entry to remove.
            _remove.Enabled = _folders.SelectedItems.Count > 0;
            _threads.Enabled = true;
        }
        // Listeners are raised on every tick, whether or not a scan is running, and can read
        // IsScanning.
        ScanCheckTick?.Invoke(this, e);
    }

    public static void StartScan(IWin32Window owner)
    {
        // launch scanner
        try
        {
            ScanFile.StartLibraryScan();
        }
        catch (Exception ex)
        {
            Logging.LogError(ex.Message, ex);
            ScanFile.StartLibraryScan();
        }

    }

    private void _plFolderBrowse_Click(object sender, EventArgs e)
    {
        FolderBrowserDialog dlg = new FolderBrowserDialog();
        dlg.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
        dlg.ShowNewFolderButton = true;
        if (dlg.ShowDialog(this) != DialogResult.Cancel)
        {
            // This only marks the control changed when the chosen path is not already in the
            // folder list. It neither stores nor adds the path.
            if (!_folders.Items.Contains(dlg.SelectedPath))
            {
                IsChanged = true;
            }
        }
    }

    private void _threads_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            // A selection that can't be read as an int leaves StreamerSettings.Threads unchanged.
            StreamerSettings.Threads = (int)_threads.SelectedItem;        
        }
        catch
        {
            
        }
    }

    private void _browsePlaylistFolder_Click(object sender, EventArgs e)
    {
        VistaFolderBrowserDialog dlg = new VistaFolderBrowserDialog();
        dlg.SelectedPath = FolderSettings.PlaylistsFolder;
        if (dlg.ShowDialog() != DialogResult.Cancel)
        {
            string strFolder = dlg.SelectedPath;
            // The chosen playlist folder goes through the same UNC conversion and network login as
            // the library folders.
            strFolder = Enterprise.Utilities.GetUNCPath(strFolder);

            bool valid = true;
            if (strFolder.StartsWith("\\\\"))
            {
                valid = ConfigureLogin(strFolder);
            }
            if (valid)
            {
                FolderSettings.PlaylistsFolder = strFolder;
                _playlistFolder.Text = strFolder;
                // The server is stopped after the playlist folder is stored.
                PortControl.StopServer(this);
            }
        }
    }

    private void _addiTunes_Click(object sender, EventArgs e)
    {
        // The first place searched is the iTunes subfolder of the user's Music folder.
        string iTunesFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), "iTunes");
        var result = iTunesLibraryImporter.Find(iTunesFolder);
        if (string.IsNullOrWhiteSpace(result))
        {
            MessageBox.Show(this, "iTunes [iTunes Music Library.xml] file not found in the default location. \n\n Click [OK] to select the folder where" +
                "[iTunes Music Library.xml] file is located", "iTunes file not found", MessageBoxButtons.OK, MessageBoxIcon.Error);

            VistaFolderBrowserDialog dlg = new VistaFolderBrowserDialog();
            dlg.Description = "Select the folder containing iTunes Music Library.xml.";
            dlg.UseDescriptionForTitle = true;
            dlg.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
            if (dlg.ShowDialog() != DialogResult.Cancel)
            {
                iTunesFolder = Enterprise.Utilities.GetUNCPath(dlg.SelectedPath);
            }
            else
            {
                return;
            }
            // The chosen folder is searched first, then its iTunes subfolder. For example, picking
            // D:\Media tries D:\Media and then D:\Media\iTunes.
            result = iTunesLibraryImporter.Find(iTunesFolder);
            if (string.IsNullOrEmpty(result))
            {
                iTunesFolder = Path.Combine(iTunesFolder, "iTunes");
                result = iTunesLibraryImporter.Find(iTunesFolder);
            }

            if (string.IsNullOrEmpty(result))
            {
                MessageBox.Show(this, "iTunes library XML file not found in your music folder: " + iTunesFolder, "iTunes file not found", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
        }

        // A library file that is already in the list is refused before the import process is
        // started.
        if (_folders.Items.Contains(result))
        {
            MessageBox.Show(this, "iTunes library XML file " + result + " already added", "Already added", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        iTunesProcessStatus iTunes = new iTunesProcessStatus();

        // catch iTunes status here
        bool valid = true;
        if (iTunes.Start(this, result) == DialogResult.OK)
        {
            // As in _add_Click, every share that the library uses must pass ConfigureLogin before
            // the file is added.
            foreach (string share in iTunes.Shares)
            {
                valid = ConfigureLogin(share);
                if (!valid)
                {
                    break;
                }
            }
            if (valid)
            {
                _folders.Items.Add(result);
                _lastAddedFolder = result;
                Save();
                Changed?.Invoke(this, EventArgs.Empty);
                valid = false;
            }
        }
    }
}
