using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Syvolio.HomeDJ.Configurator.Controls;
using Syvolio.HomeDJ.Configurator.Wizard;

namespace Syvolio.HomeDJ.Configurator
{
    partial class StartupWizard
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StartupWizard));
            this._checkUserWorker = new System.ComponentModel.BackgroundWorker();
            this._installWorker = new System.ComponentModel.BackgroundWorker();
            this.wizard1 = new Syvolio.HomeDJ.Configurator.Wizard.Wizard();
            this._finalPage = new Syvolio.HomeDJ.Configurator.Wizard.WizardPage();
            this.label8 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.panel12 = new Syvolio.HomeDJ.Configurator.Controls.GradientPanel();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this._winFirewallWarningPage = new Syvolio.HomeDJ.Configurator.Wizard.WizardPage();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.header5 = new Syvolio.HomeDJ.Configurator.Wizard.Header();
            this._foldersPage = new Syvolio.HomeDJ.Configurator.Wizard.WizardPage();
            this._folders = new Syvolio.HomeDJ.Configurator.Controls.AddRemoveFoldersControl();
            this.header2 = new Syvolio.HomeDJ.Configurator.Wizard.Header();
            this._loginPage = new Syvolio.HomeDJ.Configurator.Wizard.WizardPage();
            this.pictureBox4 = new System.Windows.Forms.PictureBox();
            this.label3 = new System.Windows.Forms.Label();
            this.proxyControl1 = new Syvolio.HomeDJ.Configurator.Controls.ProxyControl();
            this._loginInfo = new Syvolio.HomeDJ.Configurator.Controls.LoginInfoControl();
            this.header1 = new Syvolio.HomeDJ.Configurator.Wizard.Header();
            this._welcomePage = new Syvolio.HomeDJ.Configurator.Wizard.WizardPage();
            this.about1 = new Syvolio.HomeDJ.Configurator.Controls.About();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.panel11 = new Syvolio.HomeDJ.Configurator.Controls.GradientPanel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.wizard1.SuspendLayout();
            this._finalPage.SuspendLayout();
            this.panel12.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this._winFirewallWarningPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            this._foldersPage.SuspendLayout();
            this._loginPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).BeginInit();
            this._welcomePage.SuspendLayout();
            this.panel11.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // _checkUserWorker
            // 
            this._checkUserWorker.WorkerSupportsCancellation = true;
            this._checkUserWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this._checkUserWorker_DoWork);
            this._checkUserWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this._checkUserWorker_Complete);
            // 
            // _installWorker
            // 
            this._installWorker.WorkerReportsProgress = true;
            this._installWorker.WorkerSupportsCancellation = true;
            this._installWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this._installWorker_DoWork);
            this._installWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this._installWorker_ProgressChanged);
            this._installWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this._installWorker_Completed);
            // 
            // wizard1
            // 
            this.wizard1.CloseOnLastPage = false;
            this.wizard1.Controls.Add(this._finalPage);
            this.wizard1.Controls.Add(this._winFirewallWarningPage);
            this.wizard1.Controls.Add(this._foldersPage);
            this.wizard1.Controls.Add(this._loginPage);
            this.wizard1.Controls.Add(this._welcomePage);
            this.wizard1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wizard1.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.wizard1.Location = new System.Drawing.Point(0, 0);
            this.wizard1.Name = "wizard1";
            this.wizard1.Pages.AddRange(new Syvolio.HomeDJ.Configurator.Wizard.WizardPage[] {
            this._welcomePage,
            this._loginPage,
            this._foldersPage,
            this._winFirewallWarningPage,
            this._finalPage});
            this.wizard1.Size = new System.Drawing.Size(572, 462);
            this.wizard1.TabIndex = 0;
            this.wizard1.CloseFromCancel += new System.ComponentModel.CancelEventHandler(this.wizard1_CloseFromCancel);
            // 
            // _finalPage
            // 
            this._finalPage.BackColor = System.Drawing.Color.White;
            this._finalPage.Controls.Add(this.label8);
            this._finalPage.Controls.Add(this.label5);
            this._finalPage.Controls.Add(this.panel12);
            this._finalPage.Dock = System.Windows.Forms.DockStyle.Fill;
            this._finalPage.IsFinishPage = true;
            this._finalPage.Location = new System.Drawing.Point(0, 0);
            this._finalPage.Name = "_finalPage";
            this._finalPage.Size = new System.Drawing.Size(572, 414);
            this._finalPage.TabIndex = 4;
            this._finalPage.CloseFromNext += new Syvolio.HomeDJ.Configurator.Wizard.PageEventHandler(this._final_CloseFromNext);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Dock = System.Windows.Forms.DockStyle.Top;
            this.label8.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label8.Location = new System.Drawing.Point(135, 0);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(373, 21);
            this.label8.TabIndex = 3;
            this.label8.Text = "Privelix setup is almost complete.";
            this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.label8.UseCompatibleTextRendering = true;
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(135, 64);
            this.label5.Name = "label5";
            this.label5.Padding = new System.Windows.Forms.Padding(7, 0, 7, 0);
            this.label5.Size = new System.Drawing.Size(437, 309);
            this.label5.TabIndex = 2;
            this.label5.Text = resources.GetString("label5.Text");
            this.label5.UseCompatibleTextRendering = true;
            // 
            // panel12
            // 
            this.panel12.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel12.BackgroundImage")));
            this.panel12.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.panel12.Controls.Add(this.pictureBox2);
            this.panel12.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel12.EndColor = System.Drawing.Color.Empty;
            this.panel12.Location = new System.Drawing.Point(0, 0);
            this.panel12.Name = "panel12";
            this.panel12.Size = new System.Drawing.Size(135, 414);
            this.panel12.StartColor = System.Drawing.Color.DodgerBlue;
            this.panel12.TabIndex = 0;
            // 
            // pictureBox2
            // 
            this.pictureBox2.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox2.Image = global::Syvolio.HomeDJ.Configurator.Properties.Resources.logo;
            this.pictureBox2.InitialImage = global::Syvolio.HomeDJ.Configurator.Properties.Resources.logo;
            this.pictureBox2.Location = new System.Drawing.Point(6, 3);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(124, 119);
            this.pictureBox2.TabIndex = 0;
            this.pictureBox2.TabStop = false;
            // 
            // _winFirewallWarningPage
            // 
            this._winFirewallWarningPage.Controls.Add(this.pictureBox3);
            this._winFirewallWarningPage.Controls.Add(this.header5);
            this._winFirewallWarningPage.Dock = System.Windows.Forms.DockStyle.Fill;
            this._winFirewallWarningPage.IsFinishPage = false;
            this._winFirewallWarningPage.Location = new System.Drawing.Point(0, 0);
            this._winFirewallWarningPage.Name = "_winFirewallWarningPage";
            this._winFirewallWarningPage.Size = new System.Drawing.Size(572, 414);
            this._winFirewallWarningPage.TabIndex = 7;
            // 
            // pictureBox3
            // 
            this.pictureBox3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBox3.Image = global::Syvolio.HomeDJ.Configurator.Properties.Resources.WinFirewallWarning;
            this.pictureBox3.InitialImage = global::Syvolio.HomeDJ.Configurator.Properties.Resources.WinFirewallWarning;
            this.pictureBox3.Location = new System.Drawing.Point(0, 74);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(572, 340);
            this.pictureBox3.TabIndex = 3;
            this.pictureBox3.TabStop = false;
            // 
            // header5
            // 
            this.header5.BackColor = System.Drawing.SystemColors.Control;
            this.header5.CausesValidation = false;
            this.header5.Description = resources.GetString("header5.Description");
            this.header5.Dock = System.Windows.Forms.DockStyle.Top;
            this.header5.Image = global::Syvolio.HomeDJ.Configurator.Properties.Resources.ic_security_grey600_36dp;
            this.header5.Location = new System.Drawing.Point(0, 0);
            this.header5.Name = "header5";
            this.header5.Size = new System.Drawing.Size(572, 74);
            this.header5.TabIndex = 2;
            this.header5.Title = "Windows Firewall prompt";
            // 
            // _foldersPage
            // 
            this._foldersPage.Controls.Add(this._folders);
            this._foldersPage.Controls.Add(this.header2);
            this._foldersPage.Dock = System.Windows.Forms.DockStyle.Fill;
            this._foldersPage.Font = new System.Drawing.Font("Tahoma", 9.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._foldersPage.IsFinishPage = false;
            this._foldersPage.Location = new System.Drawing.Point(0, 0);
            this._foldersPage.Name = "_foldersPage";
            this._foldersPage.Size = new System.Drawing.Size(572, 414);
            this._foldersPage.TabIndex = 2;
            this._foldersPage.ShowFromNext += new System.EventHandler(this._foldersPage_ShowFromNext);
            // 
            // _folders
            // 
            this._folders.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._folders.BackColor = System.Drawing.Color.Transparent;
            this._folders.CanAdd = true;
            this._folders.CanRemove = false;
            this._folders.Dock = System.Windows.Forms.DockStyle.Fill;
            this._folders.IsChanged = false;
            this._folders.Location = new System.Drawing.Point(0, 74);
            this._folders.Name = "_folders";
            this._folders.Size = new System.Drawing.Size(572, 340);
            this._folders.TabIndex = 0;
            this._folders.Changed += new System.EventHandler(this._folders_Changed);
            // 
            // header2
            // 
            this.header2.BackColor = System.Drawing.SystemColors.Control;
            this.header2.CausesValidation = false;
            this.header2.Description = resources.GetString("header2.Description");
            this.header2.Dock = System.Windows.Forms.DockStyle.Top;
            this.header2.Image = global::Syvolio.HomeDJ.Configurator.Properties.Resources.ic_folder_open_grey600_36dp;
            this.header2.Location = new System.Drawing.Point(0, 0);
            this.header2.Name = "header2";
            this.header2.Size = new System.Drawing.Size(572, 74);
            this.header2.TabIndex = 1;
            this.header2.Title = "Music Folders";
            // 
            // _loginPage
            // 
            this._loginPage.Controls.Add(this.pictureBox4);
            this._loginPage.Controls.Add(this.label3);
            this._loginPage.Controls.Add(this.proxyControl1);
            this._loginPage.Controls.Add(this._loginInfo);
            this._loginPage.Controls.Add(this.header1);
            this._loginPage.Dock = System.Windows.Forms.DockStyle.Fill;
            this._loginPage.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._loginPage.IsFinishPage = false;
            this._loginPage.Location = new System.Drawing.Point(0, 0);
            this._loginPage.Name = "_loginPage";
            this._loginPage.Size = new System.Drawing.Size(572, 414);
            this._loginPage.TabIndex = 1;
            this._loginPage.CloseFromNext += new Syvolio.HomeDJ.Configurator.Wizard.PageEventHandler(this._loginPage_CloseFromNext);
            this._loginPage.ShowFromNext += new System.EventHandler(this._loginPage_ShowFromNext);
            // 
            // pictureBox4
            // 
            this.pictureBox4.ErrorImage = global::Syvolio.HomeDJ.Configurator.Properties.Resources.ic_done_grey600_18dp1;
            this.pictureBox4.Image = global::Syvolio.HomeDJ.Configurator.Properties.Resources.ic_done_grey600_18dp;
            this.pictureBox4.InitialImage = global::Syvolio.HomeDJ.Configurator.Properties.Resources.ic_done_grey600_18dp;
            this.pictureBox4.Location = new System.Drawing.Point(26, 210);
            this.pictureBox4.Name = "pictureBox4";
            this.pictureBox4.Size = new System.Drawing.Size(24, 24);
            this.pictureBox4.TabIndex = 4;
            this.pictureBox4.TabStop = false;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(58, 205);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(450, 31);
            this.label3.TabIndex = 3;
            this.label3.Text = "If you have connection problems and your internet connection requires a proxy, ch" +
                "eck the settings below.";
            this.label3.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // proxyControl1
            // 
            this.proxyControl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.proxyControl1.Location = new System.Drawing.Point(20, 239);
            this.proxyControl1.Name = "proxyControl1";
            this.proxyControl1.Size = new System.Drawing.Size(540, 162);
            this.proxyControl1.TabIndex = 2;
            // 
            // _loginInfo
            // 
            this._loginInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this._loginInfo.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._loginInfo.IsChanged = false;
            this._loginInfo.Location = new System.Drawing.Point(0, 74);
            this._loginInfo.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this._loginInfo.Name = "_loginInfo";
            this._loginInfo.Size = new System.Drawing.Size(572, 340);
            this._loginInfo.TabIndex = 0;
            this._loginInfo.Changed += new System.EventHandler(this._loginInfo_Changed);
            // 
            // header1
            // 
            this.header1.BackColor = System.Drawing.SystemColors.Control;
            this.header1.CausesValidation = false;
            this.header1.Description = "Enter your registered username and password.";
            this.header1.Dock = System.Windows.Forms.DockStyle.Top;
            this.header1.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.header1.Image = global::Syvolio.HomeDJ.Configurator.Properties.Resources.ic_person_outline_grey600_36dp;
            this.header1.Location = new System.Drawing.Point(0, 0);
            this.header1.Name = "header1";
            this.header1.Size = new System.Drawing.Size(572, 74);
            this.header1.TabIndex = 1;
            this.header1.Title = "Username and Password";
            // 
            // _welcomePage
            // 
            this._welcomePage.BackColor = System.Drawing.Color.White;
            this._welcomePage.Controls.Add(this.about1);
            this._welcomePage.Controls.Add(this.label2);
            this._welcomePage.Controls.Add(this.label1);
            this._welcomePage.Controls.Add(this.panel11);
            this._welcomePage.Dock = System.Windows.Forms.DockStyle.Fill;
            this._welcomePage.IsFinishPage = false;
            this._welcomePage.Location = new System.Drawing.Point(0, 0);
            this._welcomePage.Name = "_welcomePage";
            this._welcomePage.Size = new System.Drawing.Size(572, 414);
            this._welcomePage.TabIndex = 3;
            // 
            // about1
            // 
            this.about1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.about1.Location = new System.Drawing.Point(190, 106);
            this.about1.Name = "about1";
            this.about1.Size = new System.Drawing.Size(310, 288);
            this.about1.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label2.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(150, 49);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(422, 365);
            this.label2.TabIndex = 2;
            this.label2.Text = "This wizard will guide you through the initial setup of Privelix Music Streaming " +
                "Server.";
            this.label2.UseCompatibleTextRendering = true;
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Top;
            this.label1.Font = new System.Drawing.Font("Tahoma", 13F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(150, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(422, 49);
            this.label1.TabIndex = 1;
            this.label1.Text = "Welcome to Privelix Setup";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.label1.UseCompatibleTextRendering = true;
            // 
            // panel11
            // 
            this.panel11.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel11.BackgroundImage")));
            this.panel11.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.panel11.Controls.Add(this.pictureBox1);
            this.panel11.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel11.EndColor = System.Drawing.Color.Empty;
            this.panel11.Location = new System.Drawing.Point(0, 0);
            this.panel11.Name = "panel11";
            this.panel11.Size = new System.Drawing.Size(150, 414);
            this.panel11.StartColor = System.Drawing.Color.DodgerBlue;
            this.panel11.TabIndex = 0;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.Image = global::Syvolio.HomeDJ.Configurator.Properties.Resources.logo;
            this.pictureBox1.Location = new System.Drawing.Point(10, 10);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(134, 122);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // StartupWizard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(572, 462);
            this.ControlBox = false;
            this.Controls.Add(this.wizard1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "StartupWizard";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Privelix Setup Wizard";
            this.TopMost = true;
            this.wizard1.ResumeLayout(false);
            this._finalPage.ResumeLayout(false);
            this._finalPage.PerformLayout();
            this.panel12.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this._winFirewallWarningPage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            this._foldersPage.ResumeLayout(false);
            this._loginPage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).EndInit();
            this._welcomePage.ResumeLayout(false);
            this.panel11.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        private Syvolio.HomeDJ.Configurator.Wizard.Wizard wizard1;
        private WizardPage _loginPage;
        private LoginInfoControl _loginInfo;
        private WizardPage _foldersPage;
        private Header header1;
        private Header header2;
        private AddRemoveFoldersControl _folders;
        private WizardPage _welcomePage;
        private GradientPanel panel11;
        private PictureBox pictureBox1;
        private Label label2;
        private Label label1;
        private System.ComponentModel.BackgroundWorker _checkUserWorker;
        private WizardPage _finalPage;
        private Label label5;
        private GradientPanel panel12;
        private PictureBox pictureBox2;
        private BackgroundWorker _installWorker;
        private Label label8;
        private WizardPage _winFirewallWarningPage;
        private PictureBox pictureBox3;
        private Header header5;
        private PictureBox pictureBox4;
        private Label label3;
        private ProxyControl proxyControl1;
        private About about1;

    }
}
