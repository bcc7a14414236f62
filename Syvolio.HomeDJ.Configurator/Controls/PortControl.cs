/*
 * A WinForms user control that edits the server's TCP port and the direct-connection option,
 * loading both from StreamerSettings on Load and writing them back as the user changes them. While
 * Load assigns the controls, _loading is set so the event handlers ignore those assignments. Each
 * accepted change sets IsChanged, raises Changed, saves the setting and calls StopServer, which
 * drops a stop.txt file under the installation root, or on failure offers to open the Windows
 * services console. The constructor builds the designer controls first and then rearranges them
 * with ConfigurePortLayout.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.Configurator.Properties;
using System.IO;
using System.Net;

namespace Syvolio.HomeDJ.Configurator.Controls
{
    public class PortControl : UserControl
    {
        public event EventHandler Changed;
        /// <summary>
        /// Set to true by the change handlers and never reset within this class.
        /// </summary>
        public bool IsChanged { get; set; }

        /// <summary>
        /// True only while PortControl_Load runs, so the CheckedChanged raised by assigning
        /// _noFirewall.Checked there returns early instead of writing ForceRelay and stopping the
        /// server.
        /// </summary>
        bool _loading;

        private IContainer components;
        private Label label2;
        private TextBox _port;
        private GroupBox groupBox3;
        private Label label1;
        private PictureBox pictureBox2;
        private Label label3;
        private PictureBox pictureBox1;
        private CheckBox _noFirewall;
        private Label label4;
        private ProxyControl proxyControl1;

        public PortControl()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because it moves controls that InitializeComponent
            // creates.
            ConfigurePortLayout();
        }

        /// <summary>
        /// Returns 0 for empty or non-numeric text, for an Int32 overflow, and for values above
        /// IPEndPoint.MaxPort (65535); for example "70000" gives 0 and "8080" gives 8080.
        /// </summary>
        public int Value
        {
            get
            {
                try
                {
                    int port = Convert.ToInt32(_port.Text);
                    return port <= IPEndPoint.MaxPort ? port : 0;
                }
                catch
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Lets through only digits, backspace and '\n'; marking any other key as handled keeps it
        /// out of the box, which with MaxLength 5 caps typed input at 99999.
        /// </summary>
        private void _port_KeyPress(object sender, KeyPressEventArgs e)
        {
            switch (e.KeyChar)
            {
                case (char)Keys.Back:
                case '\n':
                case '1': // Numeric keys, we should not restrict these
                case '2':
                case '3':
                case '4':
                case '5':
                case '6':
                case '7':
                case '8':
                case '9':
                case '0':
                    e.Handled = false;
                    break;

                default:
                    e.Handled = true;
                    break;
            }
        }

        private void PortControl_Load(object sender, EventArgs e)
        {
            _loading = true;
            // A stored port of zero or less shows the default 11965, which is saved only once the
            // box is validated, since it then differs from the stored value.
            if (StreamerSettings.ServerPort <= 0)
            {
                _port.Text = "11965";
            }
            else
            {
                _port.Text = StreamerSettings.ServerPort.ToString();
            }
            // The checkbox is the inverse of ForceRelay, and the port box is editable only while
            // direct connections are enabled.
            _noFirewall.Checked = !StreamerSettings.ForceRelay;
            _port.Enabled = _noFirewall.Checked;
            _loading = false;
        }

        private void _port_Validated(object sender, EventArgs e)
        {
            if (_loading)
                return;
            int port;
            // Accepts only 1 to 65535 and only a port different from the stored one, so retyping
            // the current port or entering 0 does nothing. Changed is raised before Save, so its
            // handlers still see the old ServerPort.
            if (!string.IsNullOrEmpty(_port.Text) && int.TryParse(_port.Text, out port) && port > 0 && port <= IPEndPoint.MaxPort && port != StreamerSettings.ServerPort)
            {
                IsChanged = true;
                if (Changed != null)
                    Changed(this, e);
                Save();
                PortControl.StopServer(this);
            }
        }

        public void Save()
        {
            StreamerSettings.ServerPort = Value;
        }

        /// <summary>
        /// Creates an empty stop.txt in the installation root and leaves an existing one untouched.
        /// Any exception shows a Yes/No dialog, and Yes launches services.msc through the shell.
        /// </summary>
        public static void StopServer(IWin32Window owner)
        {
            try
            {
                string stopFile = Path.Combine(global::Privelix.LocalStorage.LocalDatabase.InstallationRoot, "stop.txt");
                if (!File.Exists(stopFile))
                    File.CreateText(stopFile).Close();
            }
            catch (Exception ex)
            {
                if (MessageBox.Show(owner, ex.Message + "\r\nYou have limited rights to start or stop Privelix Server Loader.\r\nIn order for configuration changes to be applied you would have to restart Privelix Server Loader from [Control Panel]->[Administrative Tools]->[Services]\r\nOnce [Services] list is opened, locate service name: 'Privelix Server Loader', \r\nuse Right Mouse Click to bring popup menu and select from this menu either Start, Stop, or Restart.\r\n\r\nDo you want to open Services Window now?", "Error Stopping Privelix Server Loader", MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
                {
                    Process.Start(new ProcessStartInfo("services.msc") { UseShellExecute = true });
                }
            }
        }

        private void _upnp_CheckedChanged(object sender, EventArgs e)
        {
        }

        void _noFirewall_CheckedChanged(object sender, EventArgs e)
        {
            if (_loading)
                return;

            try
            {
                // Skipped in the designer. Any exception from writing the setting or raising
                // Changed is swallowed here.
                if (!DesignMode)
                {
                    StreamerSettings.ForceRelay = !_noFirewall.Checked;
                    _port.Enabled = _noFirewall.Checked;
                    IsChanged = true;
                    if (Changed != null)
                        Changed(this, e);
                    PortControl.StopServer(this);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Disables the checkbox but leaves its Checked state and ForceRelay as they are.
        /// </summary>
        private void proxyControl1_Detected(object sender, EventArgs e)
        {
            _noFirewall.Enabled = false;
            label4.Text = "A proxy was detected. Direct connections are unavailable.";
        }

        private void proxyControl1_NotDetected(object sender, EventArgs e)
        {
            _noFirewall.Enabled = true;
            label4.Text = "Enable direct connections to your server. Your firewall and router must allow the configured port.";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            label2 = new Label();
            _port = new TextBox();
            groupBox3 = new ThemeGroupBox();
            proxyControl1 = new ProxyControl();
            label4 = new Label();
            _noFirewall = new CheckBox();
            pictureBox2 = new PictureBox();
            label3 = new Label();
            pictureBox1 = new PictureBox();
            label1 = new Label();
            groupBox3.SuspendLayout();
            ((ISupportInitialize)pictureBox2).BeginInit();
            ((ISupportInitialize)pictureBox1).BeginInit();
            SuspendLayout();
            // 
            // label2
            // 
            label2.Font = new Font("Microsoft Sans Serif", 9.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            label2.Location = new Point(7, 89);
            label2.Name = "label2";
            label2.Size = new Size(162, 20);
            label2.TabIndex = 1;
            label2.Text = "Server TCP port:";
            label2.TextAlign = ContentAlignment.MiddleRight;
            label2.UseCompatibleTextRendering = true;
            // 
            // _port
            // 
            _port.Location = new Point(175, 89);
            _port.MaxLength = 5;
            _port.Name = "_port";
            _port.Size = new Size(51, 20);
            _port.TabIndex = 2;
            _port.Validated += new EventHandler(_port_Validated);
            _port.KeyPress += new KeyPressEventHandler(_port_KeyPress);
            // 
            // groupBox3
            // 
            groupBox3.Controls.Add(proxyControl1);
            groupBox3.Controls.Add(label4);
            groupBox3.Controls.Add(_noFirewall);
            groupBox3.Controls.Add(pictureBox2);
            groupBox3.Controls.Add(label3);
            groupBox3.Controls.Add(pictureBox1);
            groupBox3.Controls.Add(label1);
            groupBox3.Controls.Add(label2);
            groupBox3.Controls.Add(_port);
            groupBox3.Location = new Point(6, 0);
            groupBox3.Name = "groupBox3";
            groupBox3.Size = new Size(478, 298);
            groupBox3.TabIndex = 13;
            groupBox3.TabStop = false;
            // 
            // proxyControl1
            // 
            proxyControl1.Font = new Font("Microsoft Sans Serif", 9.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            proxyControl1.Location = new Point(7, 133);
            proxyControl1.Margin = new Padding(4);
            proxyControl1.Name = "proxyControl1";
            proxyControl1.Size = new Size(464, 165);
            proxyControl1.TabIndex = 8;
            proxyControl1.Detected += new EventHandler(proxyControl1_Detected);
            proxyControl1.NotDetected += new EventHandler(proxyControl1_NotDetected);
            // 
            // label4
            // 
            label4.Font = new Font("Microsoft Sans Serif", 9.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            label4.Location = new Point(15, 39);
            label4.Name = "label4";
            label4.Size = new Size(228, 48);
            label4.TabIndex = 7;
            label4.Text = "Enable direct connections to your server. Your firewall and router must allow the configured port.";
            label4.UseCompatibleTextRendering = true;
            // 
            // _noFirewall
            // 
            _noFirewall.AutoSize = true;
            _noFirewall.Font = new Font("Microsoft Sans Serif", 9.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            _noFirewall.Location = new Point(15, 19);
            _noFirewall.Name = "_noFirewall";
            _noFirewall.Size = new Size(171, 17);
            _noFirewall.TabIndex = 6;
            _noFirewall.Text = "Enable Direct Connection";
            _noFirewall.UseVisualStyleBackColor = true;
            _noFirewall.CheckedChanged += new EventHandler(_noFirewall_CheckedChanged);
            // 
            // pictureBox2
            // 
            pictureBox2.Image = Resources.ic_done_grey600_18dp;
            pictureBox2.InitialImage = Resources.check;
            pictureBox2.Location = new Point(256, 79);
            pictureBox2.Name = "pictureBox2";
            pictureBox2.Size = new Size(30, 30);
            pictureBox2.TabIndex = 5;
            pictureBox2.TabStop = false;
            // 
            // label3
            // 
            label3.Font = new Font("Microsoft Sans Serif", 9.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            label3.Location = new Point(292, 79);
            label3.Name = "label3";
            label3.Size = new Size(178, 50);
            label3.TabIndex = 4;
            label3.Text = "Use a different Privelix username for each server installation.";
            label3.TextAlign = ContentAlignment.MiddleLeft;
            label3.UseCompatibleTextRendering = true;
            // 
            // pictureBox1
            // 
            pictureBox1.Image = Resources.ic_done_grey600_18dp;
            pictureBox1.InitialImage = Resources.check;
            pictureBox1.Location = new Point(256, 19);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(30, 30);
            pictureBox1.TabIndex = 3;
            pictureBox1.TabStop = false;
            // 
            // label1
            // 
            label1.Font = new Font("Microsoft Sans Serif", 9.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            label1.Location = new Point(292, 19);
            label1.Name = "label1";
            label1.Size = new Size(178, 49);
            label1.TabIndex = 0;
            label1.Text = "Use a different port for each Privelix Server on this network.";
            label1.TextAlign = ContentAlignment.MiddleLeft;
            label1.UseCompatibleTextRendering = true;
            // 
            // PortControl
            // 
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Controls.Add(groupBox3);
            Name = "PortControl";
            Size = new Size(490, 306);
            Load += new EventHandler(PortControl_Load);
            groupBox3.ResumeLayout(false);
            groupBox3.PerformLayout();
            ((ISupportInitialize)pictureBox2).EndInit();
            ((ISupportInitialize)pictureBox1).EndInit();
            ResumeLayout(false);
        }

        private void ConfigurePortLayout()
        {
            // Builds a single-column grid of the checkbox, its description, a two-column port row
            // (auto-sized label, then box), the two hint labels and the proxy control.
            var root = LayoutGrid.Create(new[] { LayoutGrid.Fill(100f) });

            LayoutGrid.Put(root, _noFirewall, 0, 0, 1, true);
            LayoutGrid.Put(root, label4, 1, 0, 1, true);

            var portRow = LayoutGrid.Create(new[] { LayoutGrid.Auto(), LayoutGrid.Fill(100f) });
            LayoutGrid.Put(portRow, label2, 0, 0, 1, true);
            LayoutGrid.Put(portRow, _port, 0, 1, 1, false);
            LayoutGrid.Put(root, portRow, 2, 0, 1, true);
            LayoutGrid.Put(root, label1, 3, 0, 1, true);
            LayoutGrid.Put(root, label3, 4, 0, 1, true);
            LayoutGrid.Put(root, proxyControl1, 5, 0, 1, true);

            // The picture boxes get no grid cell, so they are hidden and taken out of the group.
            pictureBox1.Visible = pictureBox2.Visible = false;
            groupBox3.Controls.Remove(pictureBox1);
            groupBox3.Controls.Remove(pictureBox2);
            LayoutGrid.Group(groupBox3, root);
            // Docking the group to the top with AutoScroll on lets the control scroll when its
            // content is taller than the visible area.
            groupBox3.Dock = DockStyle.Top;
            AutoScroll = true;
        }
    }
}
