using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Syvolio.HomeDJ.Client.UnEncrypted;
using Syvolio.HomeDJ.Configuration;


namespace Syvolio.HomeDJ.Configurator.Controls;


public class About : UserControl
{
    /// <summary>
    /// Set true only during About_Load, because assigning Checked there raises CheckedChanged and
    /// would otherwise write the loaded values straight back to settings.
    /// </summary>
    private bool _loading;
    private IContainer components;
    private Label label1;
    private Label _version;
    private LinkLabel _copyright;
    private LinkLabel _forum;
    private LinkLabel _contact;
    private CheckBox _autoNewVersion;
    private LinkLabel _releaseNotes;
    private CheckBox _enableDiag;
    private ToolTip toolTip1;
    private PictureBox _logo;

    public About()
    {
        InitializeComponent();
        // ConfigureAboutLayout must run after InitializeComponent, because it needs the controls
        // to exist before it can place them into the tables.
        ConfigureAboutLayout();
    }

    private void About_Load(object sender, EventArgs e)
    {
        _loading = true;
        _copyright.Text = @"Copyright © 2010–" + DateTime.Now.Year + @" Syvolio Group, Inc. All rights reserved.";
        _version.Text = @"Current version: " + Class1.Version;
        _autoNewVersion.Checked = StreamerSettings.AutoUpdate;
        // The box shows checked only when both flags are true, so a stored pair of true and false
        // shows as unchecked.
        _enableDiag.Checked = StreamerSettings.EnableDiag && StreamerSettings.EnableAnalytics;
        _loading = false;
    }

    private void _contact_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        // If the mail handler cannot be launched, the exception is ignored and nothing is shown to
        // the user.
        try
        {
            Process.Start(new ProcessStartInfo("mailto:support@musicserver.example") { UseShellExecute = true });
        }
        catch
        {
        }
    }

    private void _forum_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        try
        {
            Process.Start(new ProcessStartInfo(@"http://" + RequestUrls.FORUM_HOST_NAME) { UseShellExecute = true });
        }
        catch
        {
        }
    }

    private void _copyright_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        try
        {
            Process.Start(new ProcessStartInfo(@"http://" + RequestUrls.WWW_HOST) { UseShellExecute = true });
        }
        catch
        {
        }
    }

    private void _releaseNotes_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        try
        {
            // The path is resolved against the application base directory rather than the current
            // working directory.
            string releaseNotes = Path.Combine(AppContext.BaseDirectory, "ReleaseNotes.rtf");
            Process.Start(new ProcessStartInfo(releaseNotes) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            // Unlike the other links, a failure here is reported, with the exception message
            // appended.
            MessageBox.Show(this,
                "Unable to open the installed release notes.\r\n\r\n" + ex.Message,
                "Release Notes",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }
    }

    private void _autoNewVersion_CheckedChanged(object sender, EventArgs e)
    {
        // Returning in design mode keeps the forms designer from writing to the live settings.
        if(DesignMode == true)
        {
            return;
        }
        if(_loading == false)
        {
            StreamerSettings.AutoUpdate = _autoNewVersion.Checked;
        }
    }

    private void _enableDiag_CheckedChanged(object sender, EventArgs e)
    {
        if(DesignMode == true)
        {
            return;
        }
        if(_loading == false)
        {
            // Both flags get the same value, so a single toggle brings a mismatched pair back in
            // step.
            StreamerSettings.EnableDiag = _enableDiag.Checked;
            StreamerSettings.EnableAnalytics = _enableDiag.Checked;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if(disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new Container();
        label1 = new Label();
        _version = new Label();
        _copyright = new LinkLabel();
        _forum = new LinkLabel();
        _contact = new LinkLabel();
        _autoNewVersion = new CheckBox();
        _releaseNotes = new LinkLabel();
        _enableDiag = new CheckBox();
        toolTip1 = new ToolTip(components);
        _logo = new PictureBox();
        ((ISupportInitialize)_logo).BeginInit();
        SuspendLayout();
        //
        // label1
        //
        label1.Font = new Font("Agency FB", 19F, FontStyle.Bold, GraphicsUnit.Point, 0);
        label1.ForeColor = Color.FromArgb(70, 95, 191);
        label1.Location = new Point(82, 4);
        label1.Name = "label1";
        label1.Size = new Size(225, 80);
        label1.TabIndex = 1;
        label1.Text = "Privelix Music Streaming Server";
        label1.TextAlign = ContentAlignment.TopRight;
        //
        // _version
        //
        _version.Location = new Point(11, 99);
        _version.Name = "_version";
        _version.Size = new Size(277, 23);
        _version.TabIndex = 2;
        _version.Text = "Version: 1.0.0";
        _version.TextAlign = ContentAlignment.MiddleLeft;
        //
        // _copyright
        //
        _copyright.LinkBehavior = LinkBehavior.HoverUnderline;
        _copyright.Location = new Point(3, 238);
        _copyright.Name = "_copyright";
        _copyright.Size = new Size(304, 23);
        _copyright.TabIndex = 3;
        _copyright.TabStop = true;
        _copyright.Text = "(C) Syvolio Group, Inc. All rights reserved.";
        _copyright.TextAlign = ContentAlignment.MiddleCenter;
        _copyright.LinkClicked += _copyright_LinkClicked;
        //
        // _forum
        //
        _forum.LinkBehavior = LinkBehavior.HoverUnderline;
        _forum.Location = new Point(3, 213);
        _forum.Name = "_forum";
        _forum.Size = new Size(304, 23);
        _forum.TabIndex = 5;
        _forum.TabStop = true;
        _forum.Text = "For support, visit the Privelix forum.";
        _forum.TextAlign = ContentAlignment.MiddleCenter;
        _forum.LinkClicked += _forum_LinkClicked;
        //
        // _contact
        //
        _contact.LinkBehavior = LinkBehavior.HoverUnderline;
        _contact.Location = new Point(3, 190);
        _contact.Name = "_contact";
        _contact.Size = new Size(304, 23);
        _contact.TabIndex = 6;
        _contact.TabStop = true;
        _contact.Text = "Developed by Alex Sample.";
        _contact.TextAlign = ContentAlignment.MiddleCenter;
        _contact.LinkClicked += _contact_LinkClicked;
        //
        // _autoNewVersion
        //
        _autoNewVersion.AutoSize = true;
        _autoNewVersion.Location = new Point(14, 126);
        _autoNewVersion.Name = "_autoNewVersion";
        _autoNewVersion.Size = new Size(182, 17);
        _autoNewVersion.TabIndex = 7;
        _autoNewVersion.Text = "Install new versions automatically";
        _autoNewVersion.UseVisualStyleBackColor = true;
        _autoNewVersion.Visible = false;
        _autoNewVersion.CheckedChanged += _autoNewVersion_CheckedChanged;
        //
        // _releaseNotes
        //
        _releaseNotes.LinkBehavior = LinkBehavior.HoverUnderline;
        _releaseNotes.Location = new Point(191, 99);
        _releaseNotes.Name = "_releaseNotes";
        _releaseNotes.Size = new Size(106, 23);
        _releaseNotes.TabIndex = 8;
        _releaseNotes.TabStop = true;
        _releaseNotes.Text = "Release Notes";
        _releaseNotes.TextAlign = ContentAlignment.MiddleRight;
        _releaseNotes.LinkClicked += _releaseNotes_LinkClicked;
        //
        // _enableDiag
        //
        _enableDiag.AutoSize = true;
        _enableDiag.Location = new Point(14, 150);
        _enableDiag.Name = "_enableDiag";
        _enableDiag.Size = new Size(194, 17);
        _enableDiag.TabIndex = 9;
        _enableDiag.Text = "Help improve Privelix";
        toolTip1.SetToolTip(_enableDiag, "Share diagnostics and anonymous operational statistics with Google Analytics. Analytics excludes accounts, music metadata, paths and exception messages. Restart to re-enable analytics.");
        _enableDiag.UseVisualStyleBackColor = true;
        _enableDiag.CheckedChanged += _enableDiag_CheckedChanged;
        //
        // _logo
        //
        _logo.Image = Properties.Resources.logo;
        _logo.InitialImage = Properties.Resources.logo;
        _logo.Location = new Point(0, 4);
        _logo.Name = "_logo";
        _logo.Size = new Size(80, 80);
        _logo.SizeMode = PictureBoxSizeMode.StretchImage;
        _logo.TabIndex = 0;
        _logo.TabStop = false;
        //
        // About
        //
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(_enableDiag);
        Controls.Add(_releaseNotes);
        Controls.Add(_autoNewVersion);
        Controls.Add(_contact);
        Controls.Add(_forum);
        Controls.Add(_copyright);
        Controls.Add(_version);
        Controls.Add(label1);
        Controls.Add(_logo);
        Font = new Font("Microsoft Sans Serif", 9.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
        Name = "About";
        Size = new Size(310, 276);
        Load += About_Load;
        ((ISupportInitialize)_logo).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }

    private void ConfigureAboutLayout()
    {
        // Lets the user scroll to the rows when the control is smaller than its content.
        AutoScroll = true;

        TableLayoutPanel content = LayoutGrid.Create(LayoutGrid.Fill());

        TableLayoutPanel brand = LayoutGrid.Create(LayoutGrid.Auto(), LayoutGrid.Fill());
        LayoutGrid.Put(brand, _logo);
        LayoutGrid.Put(brand, label1, 0, 1,  fill: true);

        LayoutGrid.Put(content, brand, 0, 0,  fill: true);

        TableLayoutPanel links = LayoutGrid.Create(LayoutGrid.Fill(), LayoutGrid.Auto());
        LayoutGrid.Put(links, _version, 0, 0,  fill: true);
        LayoutGrid.Put(links, _releaseNotes, 0, 1);

        LayoutGrid.Put(content, links, 1, 0,  fill: true);
        LayoutGrid.Put(content, _autoNewVersion, 2, 0,  fill: true);
        LayoutGrid.Put(content, _enableDiag, 3, 0,  fill: true);
        LayoutGrid.Put(content, _contact, 4, 0,  fill: true);
        LayoutGrid.Put(content, _forum, 5, 0,  fill: true);
        LayoutGrid.Put(content, _copyright, 6, 0,  fill: true);

        brand.SizeChanged += (_, _) =>
        {
            // Caps the title width at the space beside the logo, so long text wraps. For example,
            // 310 - 80 - 6 - 6 = 218 with 3-pixel margins. Max(1, …) keeps the width above zero,
            // because a width of 0 would mean no limit.
            int maxWidth = Math.Max(1,
                brand.ClientSize.Width
                - _logo.Width
                - _logo.Margin.Horizontal
                - label1.Margin.Horizontal);

            // Assigning only on change avoids triggering another layout pass with an identical
            // size.
            if(label1.MaximumSize.Width != maxWidth)
            {
                // A height of 0 leaves the height unlimited, so the label can grow to show the
                // wrapped lines.
                label1.MaximumSize = new Size(maxWidth, 0);
            }
        };

        content.SizeChanged += (_, _) =>
        {
            int maxWidth = Math.Max(1,
                content.ClientSize.Width
                - _copyright.Margin.Horizontal);

            if(_copyright.MaximumSize.Width != maxWidth)
            {
                _copyright.MaximumSize = new Size(maxWidth, 0);
            }
        };

        Controls.Add(content);
    }
}
