/*
 * Collects a username, password and email address, has the user type each secret twice, submits
 * them through a separate dialog and saves them to StreamerSettings only when that dialog reports
 * success. If a registration is already stored, the form shows it read-only and offers to remove
 * it instead. The constructor chooses between these two modes by looking at
 * StreamerSettings.UserName. The caller reads Canceled after the form closes to learn how it was
 * left; ControlBox is false, so the buttons are the way out.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Syvolio.HomeDJ.Configuration;

namespace Syvolio.HomeDJ.Configurator
{
    /// <summary>
    /// Summary description for RegistrationForm.
    /// </summary>
    public class RegistrationForm : Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components;

        private Label label1;

        private Label label2;

        private TextBox _userName;

        private Label label3;

        private Label label4;

        private TextBox _pass1;

        private TextBox _pass2;

        private Label label5;

        private Label label6;

        private Label label7;

        private TextBox _email2;

        private Label label8;

        private TextBox _email1;

        private Label label9;

        private Button _submit;

        private Button _cancel;

        /// <summary>
        /// Disabled by the designer and enabled only by the constructor in registered mode, so
        /// unregistering is offered only when a registration exists.
        /// </summary>
        private Button _unreg;

        private Panel panel1;

        private Panel panel2;

        /// <summary>
        /// Starts false and is set back to false after a successful submit. Cancel sets it true,
        /// and unregistering copies the value reported by WhyUnregisterForm.
        /// </summary>
        public bool Canceled { get; set; }

        public RegistrationForm()
        {
            InitializeComponent();
            Canceled = false;

            // A null or empty stored username means not registered, so the fields and Submit stay
            // usable. Otherwise the stored values are shown and every input plus Submit is locked.
            if (!string.IsNullOrEmpty(StreamerSettings.UserName))
            {
                _userName.Text = StreamerSettings.UserName;
                // The stored password fills both boxes so the pair already agrees.
                _pass1.Text = StreamerSettings.Password;
                _pass2.Text = StreamerSettings.Password;
                _email1.Text = StreamerSettings.EMail;
                _email2.Text = StreamerSettings.EMail;
                _userName.Enabled = false;
                _pass1.Enabled = false;
                _pass2.Enabled = false;
                _email1.Enabled = false;
                _email2.Enabled = false;
                _submit.Enabled = false;
                _unreg.Enabled = true;
            }
        }

        private void _cancel_Click(object sender, EventArgs e)
        {
            Canceled = true;
            Close();
        }

        private void _submit_Click(object sender, EventArgs e)
        {
            // The checks run in this order and stop at the first failure, showing a message and
            // focusing the box that failed without closing the form. Blankness is tested after
            // trimming, so "   " counts as empty.
            if (string.IsNullOrEmpty(_userName.Text.Trim()))
            {
                MessageBox.Show(this, @"Username cannot be blank.", @"Input Error", MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                _userName.Focus();
                return;
            }

            if (string.IsNullOrEmpty(_pass1.Text.Trim()))
            {
                MessageBox.Show(this, @"Password cannot be blank.", @"Input Error", MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                _pass1.Focus();
                return;
            }

            // Both sides are trimmed first, so "abc" and "abc " count as matching.
            if (_pass1.Text.Trim() != _pass2.Text.Trim())
            {
                MessageBox.Show(this,
                    @"Password does not match. Please enter the same password in both password fields.", @"Input Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                _pass1.Focus();
                return;
            }

            if (string.IsNullOrEmpty(_email1.Text.Trim()))
            {
                MessageBox.Show(this, @"Email address cannot be blank.", @"Input Error", MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                _email1.Focus();
                return;
            }

            if (_email1.Text.Trim() != _email2.Text.Trim())
            {
                MessageBox.Show(this, @"Email addresses do not match. Enter the same address in both email fields.",
                    @"Input Error", MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                _email1.Focus();
                return;
            }

            // The password goes into LoginInfo only as Base64 ciphertext; the plain text is not
            // stored in it.
            Model.Security.LoginInfo info = new Model.Security.LoginInfo();
            info.UserName = _userName.Text;
            info.Password =
                new Crypto(Class1.Sec2).EncryptToBase64(_pass1.Text);

            SubmitRegistrationForm frm = new SubmitRegistrationForm { Info = info, Email = _email1.Text };
            // Shown modally with this form as owner. When Success is false nothing is saved, and
            // the entries stay on screen for another attempt.
            frm.ShowDialog(this);
            if (frm.Success)
            {
                MessageBox.Show(this, "Registration is complete.\nFinish setting up Privelix Music Streaming Server.",
                                @"Registration is complete.", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Settings are written only on this success path, and the values are trimmed
                // before storing.
                StreamerSettings.UserName = _userName.Text.Trim();
                StreamerSettings.Password = _pass1.Text.Trim();
                StreamerSettings.EMail = _email1.Text.Trim();

                Canceled = false;
                Close();
            }
        }

        private void _unreg_Click(object sender, EventArgs e)
        {
            // Button2 makes No the default answer, so pressing Enter keeps the registration.
            if (MessageBox.Show(this,
                    "Removing your registration information prevents you from using Privelix Player until you register again.\r\nDo you want to remove your registration information?",
                    @"Unregister", MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                    MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                WhyUnregisterForm frm = new WhyUnregisterForm();
                // Once Yes is chosen this form closes, whatever the reason dialog returns.
                frm.ShowDialog();
                Canceled = frm.Canceled;
                Close();
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Child components are released only on an explicit Dispose call, not during
            // finalization.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(RegistrationForm));
            label1 = new Label();
            label2 = new Label();
            _userName = new TextBox();
            label3 = new Label();
            label4 = new Label();
            _pass1 = new TextBox();
            _pass2 = new TextBox();
            label5 = new Label();
            label6 = new Label();
            label7 = new Label();
            _email2 = new TextBox();
            label8 = new Label();
            _email1 = new TextBox();
            label9 = new Label();
            _submit = new Button();
            _cancel = new Button();
            _unreg = new Button();
            panel1 = new Panel();
            panel2 = new Panel();
            panel1.SuspendLayout();
            panel2.SuspendLayout();
            SuspendLayout();
            // 
            // label1
            // 
            label1.BackColor = Color.White;
            label1.BorderStyle = BorderStyle.Fixed3D;
            label1.Dock = DockStyle.Top;
            label1.Location = new Point(0, 0);
            label1.Margin = new Padding(4, 0, 4, 0);
            label1.Name = "label1";
            label1.Padding = new Padding(5);
            label1.Size = new Size(500, 106);
            label1.TabIndex = 0;
            label1.Text = resources.GetString("label1.Text");
            label1.UseCompatibleTextRendering = true;
            // 
            // label2
            // 
            label2.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label2.Location = new Point(12, 14);
            label2.Name = "label2";
            label2.Size = new Size(308, 20);
            label2.TabIndex = 1;
            label2.Text = "Choose a username:";
            label2.TextAlign = ContentAlignment.MiddleRight;
            label2.UseCompatibleTextRendering = true;
            // 
            // _userName
            // 
            _userName.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _userName.Location = new Point(326, 13);
            _userName.MaxLength = 20;
            _userName.Name = "_userName";
            _userName.Size = new Size(167, 23);
            _userName.TabIndex = 2;
            _userName.WordWrap = false;
            // 
            // label3
            // 
            label3.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            label3.BackColor = SystemColors.Info;
            label3.BorderStyle = BorderStyle.FixedSingle;
            label3.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label3.Location = new Point(12, 42);
            label3.Name = "label3";
            label3.Size = new Size(310, 41);
            label3.TabIndex = 3;
            label3.Text =
                "Your username must be 4 to 20 characters long. Use letters A–Z and numbers 0–9. Usernames are not case-sensitive.";
            label3.TextAlign = ContentAlignment.MiddleLeft;
            label3.UseCompatibleTextRendering = true;
            // 
            // label4
            // 
            label4.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label4.Location = new Point(12, 93);
            label4.Name = "label4";
            label4.Size = new Size(308, 20);
            label4.TabIndex = 4;
            label4.Text = "Choose a password:";
            label4.TextAlign = ContentAlignment.MiddleRight;
            label4.UseCompatibleTextRendering = true;
            // 
            // _pass1
            // 
            _pass1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _pass1.Location = new Point(326, 93);
            _pass1.MaxLength = 20;
            _pass1.Name = "_pass1";
            _pass1.Size = new Size(167, 23);
            _pass1.TabIndex = 5;
            _pass1.UseSystemPasswordChar = true;
            _pass1.WordWrap = false;
            // 
            // _pass2
            // 
            _pass2.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _pass2.Location = new Point(326, 122);
            _pass2.MaxLength = 20;
            _pass2.Name = "_pass2";
            _pass2.Size = new Size(167, 23);
            _pass2.TabIndex = 7;
            _pass2.UseSystemPasswordChar = true;
            _pass2.WordWrap = false;
            // 
            // label5
            // 
            label5.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label5.Location = new Point(12, 123);
            label5.Name = "label5";
            label5.Size = new Size(308, 20);
            label5.TabIndex = 6;
            label5.Text = "Confirm password:";
            label5.TextAlign = ContentAlignment.MiddleRight;
            label5.UseCompatibleTextRendering = true;
            // 
            // label6
            // 
            label6.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            label6.BackColor = SystemColors.Info;
            label6.BorderStyle = BorderStyle.FixedSingle;
            label6.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label6.Location = new Point(12, 145);
            label6.Name = "label6";
            label6.Size = new Size(308, 41);
            label6.TabIndex = 8;
            label6.Text =
                "Your password must be 6 to 20 characters long. Use letters A–Z and numbers 0–9. Passwords are case-sensitive.";
            label6.TextAlign = ContentAlignment.MiddleLeft;
            label6.UseCompatibleTextRendering = true;
            // 
            // label7
            // 
            label7.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            label7.BackColor = SystemColors.Info;
            label7.BorderStyle = BorderStyle.FixedSingle;
            label7.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label7.Location = new Point(12, 253);
            label7.Name = "label7";
            label7.Size = new Size(480, 42);
            label7.TabIndex = 13;
            label7.Text =
                "Enter a valid email address so you can recover your account or reset your password.";
            label7.TextAlign = ContentAlignment.MiddleLeft;
            label7.UseCompatibleTextRendering = true;
            // 
            // _email2
            // 
            _email2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _email2.Location = new Point(183, 222);
            _email2.Name = "_email2";
            _email2.Size = new Size(310, 23);
            _email2.TabIndex = 12;
            _email2.WordWrap = false;
            // 
            // label8
            // 
            label8.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label8.Location = new Point(12, 223);
            label8.Name = "label8";
            label8.Size = new Size(165, 20);
            label8.TabIndex = 11;
            label8.Text = "Confirm email address:";
            label8.TextAlign = ContentAlignment.MiddleRight;
            label8.UseCompatibleTextRendering = true;
            // 
            // _email1
            // 
            _email1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _email1.Location = new Point(183, 192);
            _email1.Name = "_email1";
            _email1.Size = new Size(310, 23);
            _email1.TabIndex = 10;
            _email1.WordWrap = false;
            // 
            // label9
            // 
            label9.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label9.Location = new Point(12, 193);
            label9.Name = "label9";
            label9.Size = new Size(165, 20);
            label9.TabIndex = 9;
            label9.Text = "Email address:";
            label9.TextAlign = ContentAlignment.MiddleRight;
            label9.UseCompatibleTextRendering = true;
            // 
            // _submit
            // 
            _submit.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Bold, GraphicsUnit.Point, 0);
            _submit.Location = new Point(150, 18);
            _submit.Name = "_submit";
            _submit.Size = new Size(172, 30);
            _submit.TabIndex = 14;
            _submit.Text = "Submit Registration";
            _submit.UseCompatibleTextRendering = true;
            _submit.UseVisualStyleBackColor = true;
            _submit.Click += _submit_Click;
            // 
            // _cancel
            // 
            _cancel.Location = new Point(373, 18);
            _cancel.Name = "_cancel";
            _cancel.Size = new Size(85, 30);
            _cancel.TabIndex = 16;
            _cancel.Text = "Cancel";
            _cancel.UseCompatibleTextRendering = true;
            _cancel.UseVisualStyleBackColor = true;
            _cancel.Click += _cancel_Click;
            // 
            // _unreg
            // 
            _unreg.Enabled = false;
            _unreg.Location = new Point(30, 18);
            _unreg.Name = "_unreg";
            _unreg.Size = new Size(85, 30);
            _unreg.TabIndex = 17;
            _unreg.Text = "Unregister";
            _unreg.UseCompatibleTextRendering = true;
            _unreg.UseVisualStyleBackColor = true;
            _unreg.Click += _unreg_Click;
            // 
            // panel1
            // 
            panel1.BackColor = Color.White;
            panel1.Controls.Add(_submit);
            panel1.Controls.Add(_unreg);
            panel1.Controls.Add(_cancel);
            panel1.Dock = DockStyle.Bottom;
            panel1.Location = new Point(0, 431);
            panel1.Name = "panel1";
            panel1.Size = new Size(500, 60);
            panel1.TabIndex = 18;
            // 
            // panel2
            // 
            panel2.Controls.Add(label2);
            panel2.Controls.Add(_userName);
            panel2.Controls.Add(label7);
            panel2.Controls.Add(label3);
            panel2.Controls.Add(_email2);
            panel2.Controls.Add(label4);
            panel2.Controls.Add(label8);
            panel2.Controls.Add(_pass1);
            panel2.Controls.Add(_email1);
            panel2.Controls.Add(label5);
            panel2.Controls.Add(label9);
            panel2.Controls.Add(_pass2);
            panel2.Controls.Add(label6);
            panel2.Dock = DockStyle.Fill;
            panel2.Location = new Point(0, 106);
            panel2.Name = "panel2";
            panel2.Padding = new Padding(5);
            panel2.Size = new Size(500, 325);
            panel2.TabIndex = 19;
            // 
            // RegistrationForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(500, 491);
            ControlBox = false;
            Controls.Add(panel2);
            Controls.Add(panel1);
            Controls.Add(label1);
            Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Point, 0);
            FormBorderStyle = FormBorderStyle.Fixed3D;
            Margin = new Padding(4);
            Name = "RegistrationForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Privelix Registration Form";
            panel1.ResumeLayout(false);
            panel2.ResumeLayout(false);
            panel2.PerformLayout();
            ResumeLayout(false);
        }

        #endregion
    }
}
