using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Syvolio.HomeDJ.Configurator.Controls;

partial class AddRemoveFoldersControl
{
    private static string ClassName = "AddRemoveFoldersControl";
    public static string LIBRARIES_FOLDER = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Libraries");
    public static string MY_LIBRARY_FOLDER = LIBRARIES_FOLDER + "\\MyLibrary";

    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddRemoveFoldersControl));
        this.groupBox1 = new ThemeGroupBox();
        this._addiTunes = new System.Windows.Forms.Button();
        this._folders = new System.Windows.Forms.ListBox();
        this._remove = new System.Windows.Forms.Button();
        this._add = new System.Windows.Forms.Button();
        this._browsePlaylistFolder = new System.Windows.Forms.Button();
        this.label5 = new System.Windows.Forms.Label();
        this._playlistFolder = new System.Windows.Forms.TextBox();
        this._libscanMonitor = new System.Windows.Forms.Timer(this.components);
        this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
        this.label1 = new System.Windows.Forms.Label();
        this.panel1 = new System.Windows.Forms.Panel();
        this.groupBox2 = new ThemeGroupBox();
        this.label3 = new System.Windows.Forms.Label();
        this._threads = new System.Windows.Forms.ComboBox();
        this.panel2 = new System.Windows.Forms.Panel();
        this.groupBox1.SuspendLayout();
        this.panel1.SuspendLayout();
        this.groupBox2.SuspendLayout();
        this.panel2.SuspendLayout();
        this.SuspendLayout();
        // 
        // groupBox1
        // 
        this.groupBox1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.groupBox1.Controls.Add(this._addiTunes);
        this.groupBox1.Controls.Add(this._folders);
        this.groupBox1.Controls.Add(this._remove);
        this.groupBox1.Controls.Add(this._add);
        this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.groupBox1.Location = new System.Drawing.Point(0, 0);
        this.groupBox1.Name = "groupBox1";
        this.groupBox1.Size = new System.Drawing.Size(566, 212);
        this.groupBox1.TabIndex = 5;
        this.groupBox1.TabStop = false;
        this.groupBox1.Text = "Folder List";
        this.groupBox1.UseCompatibleTextRendering = true;
        // 
        // _addiTunes
        // 
        this._addiTunes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Top)));
        this._addiTunes.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this._addiTunes.Location = new System.Drawing.Point(495, 76);
        this._addiTunes.Name = "_addiTunes";
        this._addiTunes.Size = new System.Drawing.Size(65, 26);
        this._addiTunes.TabIndex = 4;
        this._addiTunes.Text = "iTunes";
        this._addiTunes.UseCompatibleTextRendering = true;
        this._addiTunes.UseVisualStyleBackColor = true;
        this._addiTunes.Click += new System.EventHandler(this._addiTunes_Click);
        // 
        // _folders
        // 
        this._folders.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                    | System.Windows.Forms.AnchorStyles.Left)
                    | System.Windows.Forms.AnchorStyles.Right)));
        this._folders.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this._folders.FormattingEnabled = true;
        this._folders.HorizontalScrollbar = true;
        this._folders.IntegralHeight = false;
        this._folders.Location = new System.Drawing.Point(6, 19);
        this._folders.Name = "_folders";
        this._folders.Size = new System.Drawing.Size(483, 187);
        this._folders.TabIndex = 1;
        // 
        // _remove
        // 
        this._remove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Top)));
        this._remove.Enabled = false;
        this._remove.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this._remove.Location = new System.Drawing.Point(495, 47);
        this._remove.Name = "_remove";
        this._remove.Size = new System.Drawing.Size(65, 26);
        this._remove.TabIndex = 3;
        this._remove.Text = "Remove";
        this._remove.UseCompatibleTextRendering = true;
        this._remove.UseVisualStyleBackColor = true;
        this._remove.Click += new System.EventHandler(this._remove_Click);
        // 
        // _add
        // 
        this._add.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Top)));
        this._add.Enabled = false;
        this._add.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this._add.Location = new System.Drawing.Point(495, 18);
        this._add.Name = "_add";
        this._add.Size = new System.Drawing.Size(65, 26);
        this._add.TabIndex = 2;
        this._add.Text = "Add";
        this._add.UseCompatibleTextRendering = true;
        this._add.UseVisualStyleBackColor = true;
        this._add.Click += new System.EventHandler(this._add_Click);
        // 
        // _browsePlaylistFolder
        // 
        this._browsePlaylistFolder.Anchor = System.Windows.Forms.AnchorStyles.Right;
        this._browsePlaylistFolder.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this._browsePlaylistFolder.Location = new System.Drawing.Point(495, 4);
        this._browsePlaylistFolder.Name = "_browsePlaylistFolder";
        this._browsePlaylistFolder.Size = new System.Drawing.Size(65, 23);
        this._browsePlaylistFolder.TabIndex = 12;
        this._browsePlaylistFolder.Text = "Change";
        this._browsePlaylistFolder.UseCompatibleTextRendering = true;
        this._browsePlaylistFolder.UseVisualStyleBackColor = true;
        this._browsePlaylistFolder.Click += new System.EventHandler(this._browsePlaylistFolder_Click);
        // 
        // label5
        // 
        this.label5.Dock = System.Windows.Forms.DockStyle.Left;
        this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.label5.Location = new System.Drawing.Point(0, 0);
        this.label5.Name = "label5";
        this.label5.Size = new System.Drawing.Size(205, 29);
        this.label5.TabIndex = 11;
        this.label5.Text = "Store playlists in this folder:";
        this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        // 
        // _playlistFolder
        // 
        this._playlistFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
        this._playlistFolder.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this._playlistFolder.Location = new System.Drawing.Point(211, 6);
        this._playlistFolder.Name = "_playlistFolder";
        this._playlistFolder.ReadOnly = true;
        this._playlistFolder.Size = new System.Drawing.Size(278, 20);
        this._playlistFolder.TabIndex = 10;
        this.toolTip1.SetToolTip(this._playlistFolder, "Choose where to store M3U and WPL playlists created by Privelix.");
        // 
        // _libscanMonitor
        // 
        this._libscanMonitor.Interval = 1000;
        this._libscanMonitor.Tick += new System.EventHandler(this._libscanMonitor_Tick);
        // 
        // label1
        // 
        this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.label1.Location = new System.Drawing.Point(6, 19);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(80, 19);
        this.label1.TabIndex = 8;
        this.label1.Text = "Threads:";
        this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        this.toolTip1.SetToolTip(this.label1, "Number of threads used for library scanning. More threads can speed up scanning " +
                "but increase CPU and source-disk activity.");
        // 
        // panel1
        // 
        this.panel1.Controls.Add(this._browsePlaylistFolder);
        this.panel1.Controls.Add(this._playlistFolder);
        this.panel1.Controls.Add(this.label5);
        this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
        this.panel1.Location = new System.Drawing.Point(0, 0);
        this.panel1.Name = "panel1";
        this.panel1.Size = new System.Drawing.Size(566, 29);
        this.panel1.TabIndex = 13;
        // 
        // groupBox2
        // 
        this.groupBox2.Controls.Add(this.label3);
        this.groupBox2.Controls.Add(this.label1);
        this.groupBox2.Controls.Add(this._threads);
        this.groupBox2.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.groupBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.groupBox2.Location = new System.Drawing.Point(0, 37);
        this.groupBox2.Name = "groupBox2";
        this.groupBox2.Size = new System.Drawing.Size(566, 50);
        this.groupBox2.TabIndex = 10;
        this.groupBox2.TabStop = false;
        this.groupBox2.Text = "Scan and analysis";
        // 
        // label3
        // 
        this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right) 
            | System.Windows.Forms.AnchorStyles.Left)));
        this.label3.BackColor = System.Drawing.SystemColors.Info;
        this.label3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.label3.Location = new System.Drawing.Point(166, 12);
        this.label3.Name = "label3";
        this.label3.Size = new System.Drawing.Size(394, 35);
        this.label3.TabIndex = 9;
        this.label3.Text = "Threads control folder enumeration, metadata scanning, and audio analysis. Higher" +
            " values increase CPU and source-disk activity.";
        // 
        // _threads
        // 
        this._threads.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this._threads.FormattingEnabled = true;
        this._threads.Location = new System.Drawing.Point(92, 19);
        this._threads.Name = "_threads";
        this._threads.Size = new System.Drawing.Size(65, 21);
        this._threads.TabIndex = 7;
        this._threads.SelectedIndexChanged += new System.EventHandler(this._threads_SelectedIndexChanged);
        // 
        // panel2
        // 
        this.panel2.Controls.Add(this.groupBox2);
        this.panel2.Controls.Add(this.panel1);
        this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.panel2.Location = new System.Drawing.Point(0, 212);
        this.panel2.Name = "panel2";
        this.panel2.Size = new System.Drawing.Size(566, 87);
        this.panel2.TabIndex = 16;
        // 
        // AddRemoveFoldersControl
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.groupBox1);
        this.Controls.Add(this.panel2);
        this.Name = "AddRemoveFoldersControl";
        this.Size = new System.Drawing.Size(566, 299);
        this.Load += new System.EventHandler(this.AddRemoveFoldersControl_Load);
        this.groupBox1.ResumeLayout(false);
        this.panel1.ResumeLayout(false);
        this.panel1.PerformLayout();
        this.groupBox2.ResumeLayout(false);
        this.panel2.ResumeLayout(false);
        this.ResumeLayout(false);

    }

    private void ConfigureFolderLayout()
    {
        var folderButtons = new[] { _add, _remove, _addiTunes };
        var folders = LayoutGrid.Create(
            LayoutGrid.Fill(100f),
            LayoutGrid.Auto());
        folders.AutoSize = false;
        folders.Dock = DockStyle.Fill;
        folders.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        var folderCommands = LayoutGrid.Commands(_add, _remove, _addiTunes);
        folderCommands.FlowDirection = FlowDirection.TopDown;
        folderCommands.WrapContents = false;
        foreach (var button in folderButtons)
        {
            button.AutoSize = false;
        }
        folderCommands.Layout += (_, _) => SyncFolderButtonWidths();
        SyncFolderButtonWidths();
        LayoutGrid.Put(folders, _folders, 0, 0, fill: true);
        LayoutGrid.Put(folders, folderCommands, 0, 1, fill: true);
        groupBox1.Controls.Add(folders);
        groupBox1.Dock = DockStyle.Fill;

        var playlistPath = LayoutGrid.Create(
            LayoutGrid.Auto(),
            LayoutGrid.Fill(100f),
            LayoutGrid.Auto());
        LayoutGrid.Put(playlistPath, label5, 0, 0, fill: true);
        LayoutGrid.Put(playlistPath, _playlistFolder, 0, 1, fill: true);
        LayoutGrid.Put(playlistPath, _browsePlaylistFolder, 0, 2);

        var analysis = LayoutGrid.Create(
            LayoutGrid.Auto(),
            LayoutGrid.Auto(),
            LayoutGrid.Fill(100f));
        LayoutGrid.Put(analysis, label1, 0, 0);
        _threads.DropDownStyle = ComboBoxStyle.DropDownList;
        LayoutGrid.Put(analysis, _threads, 0, 1);
        LayoutGrid.Put(analysis, label3, 0, 2, fill: true);
        label1.Anchor = AnchorStyles.Left;
        _threads.Anchor = AnchorStyles.Left;
        analysis.SizeChanged += SyncAnalysisHelpWidth;
        LayoutGrid.Group(groupBox2, analysis);
        groupBox2.Padding = new Padding(3, 3, 3, Math.Max(3, groupBox2.Font.Height));

        var controls = LayoutGrid.Create(LayoutGrid.Fill(100f));
        LayoutGrid.Put(controls, playlistPath, 0, 0, fill: true);
        LayoutGrid.Put(controls, groupBox2, 1, 0, fill: true);
        playlistPath.Margin = groupBox2.Margin = Padding.Empty;
        panel2.Controls.Clear();
        panel2.AutoSize = true;
        panel2.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        panel2.Controls.Add(controls);
        panel2.SizeChanged += (_, _) => SyncRequiredSize();
        SyncRequiredSize();
    }

    private void SyncFolderButtonWidths()
    {
        var width = _remove.GetPreferredSize(Size.Empty).Width;
        foreach (var button in new[] { _add, _remove, _addiTunes })
        {
            if (button.Width != width)
            {
                button.Width = width;
            }
        }
    }

    private void SyncAnalysisHelpWidth(object sender, EventArgs e)
    {
        var width = Math.Max(
            1,
            ((Control)sender).ClientSize.Width
            - label1.PreferredSize.Width
            - label1.Margin.Horizontal
            - _threads.Width
            - _threads.Margin.Horizontal
            - label3.Margin.Horizontal);
        if (label3.MaximumSize.Width != width)
        {
            label3.MaximumSize = new Size(width, 0);
        }
    }

    private void SyncRequiredSize()
    {
        var height = panel2.PreferredSize.Height
            + (int)Math.Round(140 * ConfiguratorTheme.DeviceDpi(this) / 96.0);
        if (MinimumSize.Height != height)
        {
            MinimumSize = new Size(0, height);
        }
    }

    #endregion

    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.ListBox _folders;
    private System.Windows.Forms.Button _remove;
    private System.Windows.Forms.Button _add;
    private System.Windows.Forms.Timer _libscanMonitor;
    private System.Windows.Forms.ToolTip toolTip1;
    private System.Windows.Forms.Button _browsePlaylistFolder;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.TextBox _playlistFolder;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.GroupBox groupBox2;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.ComboBox _threads;
    private System.Windows.Forms.Panel panel2;
    private System.Windows.Forms.Button _addiTunes;
}
