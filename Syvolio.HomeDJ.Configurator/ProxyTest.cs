/*
 * Checks the internet connection as soon as this dialog loads by resolving the public IP address
 * on a background worker. On success it opens the startup wizard or the main window and then
 * closes itself. On failure it shows the error and reveals the hidden proxy control so the user
 * can adjust proxy settings.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace Syvolio.HomeDJ.Configurator
{
	public class ProxyTest : System.Windows.Forms.Form
    {
        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.Button _cancel;
        private Controls.ProxyControl _proxyControl;
        private BackgroundWorker _connectionCheck;

        public ProxyTest()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
        }

        private void _cancel_Click(object sender, System.EventArgs e)
        {
            // The completion handler is detached before closing, so a check that finishes later
            // opens no window.
            _connectionCheck.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(_connectionCheck_Completed);
            Close();
        }

        private void _connectionCheck_DoWork(object sender, DoWorkEventArgs e)
        {
            // An exception thrown here does not crash the app; it arrives in the completion
            // handler as e.Error.
            Syvolio.HomeDJ.Client.Shared.HomeServerServicesClient.ResolvePublicIp();
        }

        private void _connectionCheck_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show(string.Format("The internet connection check failed:\r\n{0}\r\nCheck that your proxy settings are correct.", e.Error.Message), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // The dialog stays open with the proxy control shown, and nothing here starts the
                // check again.
                _proxyControl.Visible = true;
                return;
            }
            // A null or empty stored user name picks the wizard, the same choice Program.Main
            // makes at startup.
            if (string.IsNullOrEmpty(Syvolio.HomeDJ.Configuration.StreamerSettings.UserName))
            {
                new Syvolio.HomeDJ.Configurator.StartupWizard().Show();
            }
            else
            {
                new Syvolio.HomeDJ.Configurator.MainWindow().Show();
            }
            Close();
        }
        private void ProxyTest_Load(object sender, EventArgs e)
        {
            // The worker was started from the UI thread, so the completion handler can safely open
            // forms.
            _connectionCheck.RunWorkerAsync();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && null != components )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            _cancel = new System.Windows.Forms.Button();
            _proxyControl = new Syvolio.HomeDJ.Configurator.Controls.ProxyControl();
            _connectionCheck = new BackgroundWorker();
            SuspendLayout();
            // 
            // _cancel
            // 
            _cancel.Location = new System.Drawing.Point(227, 181);
            _cancel.Name = "_cancel";
            _cancel.Size = new System.Drawing.Size(75, 23);
            _cancel.TabIndex = 0;
            _cancel.Text = "Cancel";
            _cancel.UseVisualStyleBackColor = true;
            _cancel.Click += new System.EventHandler(_cancel_Click);
            // 
            // _proxyControl
            // 
            _proxyControl.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            _proxyControl.Location = new System.Drawing.Point(13, 13);
            _proxyControl.Name = "_proxyControl";
            _proxyControl.Size = new System.Drawing.Size(498, 162);
            _proxyControl.TabIndex = 1;
            _proxyControl.Visible = false;
            // 
            // _connectionCheck
            //
            _connectionCheck.DoWork += new DoWorkEventHandler(_connectionCheck_DoWork);
            _connectionCheck.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_connectionCheck_Completed);
            // 
            // ProxyTest
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(514, 215);
            ControlBox = false;
            Controls.Add(_proxyControl);
            Controls.Add(_cancel);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            Name = "ProxyTest";
            Text = "Connection check";
            Load += new EventHandler(ProxyTest_Load);
            ResumeLayout(false);
        }
        #endregion
    }
}
