/*
 * Runs the first-run setup wizard. The login page checks the entered credentials on
 * _checkUserWorker, and the folders page needs at least one folder before Next is enabled. The
 * final page runs _installWorker, which saves settings, reopens the server port and starts a
 * folder scan, then launches a new configurator process. The fields _wait, _failed and
 * _doNotRunInstall pass results between page events, the modal wait form and the worker callbacks.
 * Each worker is started from the wait form's Shown handler, so its completion handler always
 * closes a form that is already showing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Enterprise.Diagnostics;
using Microsoft.Win32;
using Syvolio.HomeDJ.Configurator.Controls;
using Syvolio.HomeDJ.Configurator.Wizard;
using Privelix.LocalStorage;
using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.Extensions.Security;
using Syvolio.HomeDJ.Firewall;
using Syvolio.HomeDJ.Model.Security;
using Syvolio.HomeDJ.ServiceModel.Exceptions;

using Syvolio.HomeDJ.Configurator.Properties;

namespace Syvolio.HomeDJ.Configurator
{
    public partial class StartupWizard : Form
    {
        /// <summary>
        /// Copied from the login control on the UI thread, so the worker thread never reads the
        /// control.
        /// </summary>
        string _user;
        /// <summary>
        /// Holds the value returned by StreamerSettings.EncPassword, not the typed password.
        /// </summary>
        string _pwd;
        PleaseWaitForm _wait;
        /// <summary>
        /// Set by a cancel or by a non-null worker result; read after ShowAsDialog returns to keep
        /// the wizard on the login page.
        /// </summary>
        bool _failed;
        /// <summary>
        /// Set once the install completes. If the final page's CloseFromNext fires again while it
        /// is set, the flag is cleared and the install does not run a second time.
        /// </summary>
        bool _doNotRunInstall;
        private List<string> _errors = new List<string>();

        /// <summary>
        /// The value is passed as ProgressPercentage, so Done is reported as 100. ProgressChanged
        /// has no case for StartFolderScan or Done, so those leave the wait message unchanged.
        /// </summary>
        private enum InstallProgressEnum
        {
            SavingConfigration = 1,
            OpeningPorts = 2,
            InstallingService = 3,
            StartingService = 4,
            StartFolderScan = 5,
            Done = 100
        }

        public StartupWizard()
        {
            InitializeComponent();
        }

        private void _loginPage_ShowFromNext(object sender, EventArgs e)
        {
            // Next stays disabled until both fields are non-empty; the Changed handler below
            // repeats this check on every edit.
            wizard1.NextEnabled = !string.IsNullOrEmpty(_loginInfo.UserName) && !string.IsNullOrEmpty(_loginInfo.Password);
        }

        private void _loginInfo_Changed(object sender, EventArgs e)
        {
            wizard1.NextEnabled = !string.IsNullOrEmpty(_loginInfo.UserName) && !string.IsNullOrEmpty(_loginInfo.Password);
        }

        private void _loginPage_CloseFromNext(object sender, PageEventArgs e)
        {
            // A PageIndex of -1 keeps the wizard on this page while an earlier check is still
            // running.
            if (_checkUserWorker.IsBusy) { e.PageIndex = -1; return; }
            _failed = false;
            _user = _loginInfo.UserName;
            _pwd = StreamerSettings.EncPassword(_loginInfo.Password);

            _wait = new PleaseWaitForm();
            _wait.Shown += wait_Shown;
            _wait.Canceled += _wait_Canceled;

            // _failed is read right after this call, so the page decision relies on the call
            // returning only once the cancel or completion handler closes the wait form.
            _wait.ShowAsDialog("Validating Username and Password.");

            if (_failed)
                e.PageIndex = -1; // stay here
        }

        private void _wait_Canceled(object sender, EventArgs e)
        {
            // Set before closing, so the login page stays even if the running login call later
            // succeeds.
            _failed = true;
            _checkUserWorker.CancelAsync();
            _wait.Close();
        }

        void wait_Shown(object sender, EventArgs e)
        {
            _checkUserWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Any failure is turned into a message in e.Result, and a null result means success. For
        /// other exceptions the inner exception's message is preferred when one exists.
        /// </summary>
        private void _checkUserWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // login
                ServerLoginInfo log = new ServerLoginInfo();
                log.init();
                log.UserName = _user;
                log.UserPassword = _pwd;
                log.IpAddress = "";
                log.TcpPort = 0;
                log.SoftVersion = Class1.Version;
                log.MACs = new String[] { StreamerSettings.ServerID };
                log.CheckLogin(_user, _pwd, Class1.Version);

                // Reached only when CheckLogin does not throw.
                PortControl.StopServer(this);
            }
            catch (AuthenticationFailedException ex)
            {
                e.Result = ex.Message;
            }

            catch (System.ServiceModel.EndpointNotFoundException)
            {
                e.Result = "Unable to access Privelix authentication server. Please check your Internet connection and Internet proxy settings.";
            }

            catch (Exception ex)
            {
                if (ex.InnerException != null)
                    e.Result = ex.InnerException.Message;
                else
                    e.Result = ex.Message;
            }
        }

        private void _checkUserWorker_Complete(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread; closing the wait form lets ShowAsDialog return to
            // _loginPage_CloseFromNext.
            _wait.Close();

            if (e.Result != null)
            {
                _failed = true;
                // Sets _failed before the message box, so the wizard stays on the login page.
                MessageBox.Show(this, (string)e.Result, "Authentication Failed.", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void _final_CloseFromNext(object sender, PageEventArgs e)
        {
            if (!_doNotRunInstall)
            {
                _wait = new PleaseWaitForm();
                _wait.Shown += _waitInstall_Shown;
                _wait.Canceled += _waitInstall_Canceled;

                // If the install completed while the dialog was modal, the flag is now set and the
                // wizard is closed here instead of in the completion handler.
                _wait.ShowAsDialog("Finalizing Configuration.");
                if (_doNotRunInstall)
                    Close();
            }
            else
            {
                _doNotRunInstall = false;
            }
        }

        private void _waitInstall_Canceled(object sender, EventArgs e)
        {
            _installWorker.CancelAsync();
            _wait.Close();
        }

        void _waitInstall_Shown(object sender, EventArgs e)
        {
            _installWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Steps run in enum order, separated by one-second pauses and cancellation checks. A false
        /// result from the folder save cancels the whole run. Firewall and scan failures are only
        /// added to _errors, so later steps still run.
        /// </summary>
        private void _installWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            _installWorker.ReportProgress((int)InstallProgressEnum.SavingConfigration);

            _loginInfo.Save();

            if (!_folders.Save())
            {
                _installWorker.CancelAsync();
                e.Cancel = true;
                return; // user clicked cancel in windows folder browser dialog
            }

            Thread.Sleep(1000);
            if (_installWorker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            _installWorker.ReportProgress((int)InstallProgressEnum.OpeningPorts);
            try
            {
                // ensure firewall is blocked for prior installs...
                FirewallUtils.ClosePort(StreamerSettings.ServerPort);

                // and then try to open port
                string ruleID = "";
                FirewallUtils.OpenWinFirewallPort(StreamerSettings.ServerPort, ref ruleID, "Final Wizard");
                // Router port opening is skipped when ForceRelay is set.
                if (!StreamerSettings.ForceRelay)
                {
                    FirewallUtils.OpenRouterFirewallPort(StreamerSettings.ServerPort, ruleID, "Final Wizard");
                }
            }
            catch (Exception ex)
            {
                _errors.Add("Step: Open Port: " + ex.Message);
                Logging.LogError(ex.Message, ex);
            }

            try
            {
                Thread.Sleep(1000);

                if (_installWorker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                _installWorker.ReportProgress((int)InstallProgressEnum.StartFolderScan);
                AddRemoveFoldersControl.StartScan(this);
            }
            catch (Exception ex)
            {
                _errors.Add("Step: Start Scan: " + ex.Message);
                Logging.LogError(ex.Message, ex);
            }

            Thread.Sleep(1000);
            if (_installWorker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            _installWorker.ReportProgress((int)InstallProgressEnum.Done);
        }

        private void _installWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The progress number is cast back to the enum; numbers with no case are ignored.
            InstallProgressEnum state = (InstallProgressEnum)e.ProgressPercentage;

            switch (state)
            {
                case InstallProgressEnum.InstallingService:
                    _wait.ShowMessage("Installing Service...");
                    break;

                case InstallProgressEnum.OpeningPorts:
                    _wait.ShowMessage("Configuring Server...");
                    break;

                case InstallProgressEnum.SavingConfigration:
                    _wait.ShowMessage("Saving Configration...");
                    break;

                case InstallProgressEnum.StartingService:
                    _wait.ShowMessage("Starting Service...");
                    break;

            }
        }

        private void _installWorker_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // While the wait box is modal the wizard closes after it (Mono's Application.Run goes on for a main form closed inside it).
            bool waiting = _wait.Visible;
            _wait.Close();

            // A canceled run still falls through: it logs warnings, marks the install done and
            // starts the new process.
            if (e.Cancelled)
                MessageBox.Show(this, "Setup was canceled.", "Setup canceled", MessageBoxButtons.OK, MessageBoxIcon.Warning);

            if (_errors.Count() > 0)
            {
                string errText = string.Empty;
                // Builds lines such as "1: Step: Open Port: message". These warnings are only
                // logged and not shown to the user.
                for (int i = 0; i < _errors.Count; i++)
                    errText += string.Format("{0}: {1}" + Environment.NewLine, i + 1, _errors[i]);

                Logging.LogError(string.Format("Configuration completed with warnings. {0}", errText));
            }

            if (e.Error != null)
            {
                Logging.LogError(string.Format("Configuration completed with errors. {0}", e.Error.Message));
                MessageBox.Show(this, string.Format("Configuration completed with errors. {0}", e.Error.Message), "Configuration error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Set before the new process starts, so _final_CloseFromNext closes the wizard rather
            // than rerunning the install.
            _doNotRunInstall = true;
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Syvolio.HomeDJ.Configurator.exe");
            // Under Mono the executable is started through the mono command, with the path quoted
            // so spaces survive.
            Process.Start(ConfiguratorTheme.IsMono ? new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false } : new ProcessStartInfo(exe));
            // When the wait form was not modal, nothing else closes the wizard, so it is closed
            // here.
            if (!waiting)
                Close();
        }

        private void wizard1_CloseFromCancel(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling at any page ends the whole process with exit code -1, not just this form.
            Environment.Exit(-1);
        }

        /// <summary>
        /// These connection-check handlers lock Back, and in some cases Next, while a check runs or
        /// needs a fix, and unlock them on completion.
        /// </summary>
        private void _connectionCheckPage_ShowFromNext(object sender, EventArgs e)
        {
            wizard1.NextEnabled = true;
            wizard1.BackEnabled = false;
            wizard1.CancelEnabled = false;
        }

        private void _connectionCheckControl_Fix(object sender, EventArgs e)
        {
            wizard1.NextEnabled = false;
            wizard1.BackEnabled = false;
        }

        private void _connectionCheckControl_Complete(object sender, EventArgs e)
        {
            wizard1.NextEnabled = true;
            wizard1.BackEnabled = true;
        }

        private void _connectionCheckControl_Running(object sender, EventArgs e)
        {
            wizard1.NextEnabled = false;
            wizard1.BackEnabled = false;
        }

        private void _connectionCheckPage_CloseFromNext(object sender, PageEventArgs e)
        {
            Close();
        }

        private void _foldersPage_ShowFromNext(object sender, EventArgs e)
        {
            // A default folder is added first, so Next is usually enabled on first show; it stays
            // disabled only if the list is still empty.
            _folders.AddDefaultIfBlank();
            wizard1.NextEnabled = _folders.Count > 0;
        }

        private void _folders_Changed(object sender, EventArgs e)
        {
            wizard1.NextEnabled = _folders.Count > 0;
        }

    }
}
