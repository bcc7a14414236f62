// Stand-in for Ookii.Dialogs' CredentialDialog (Ookii.Dialogs is not served here; the original shows Windows CredUI):
// asks for a user name and password, built on WinForms. Only the members the configurator calls.
using System.Net;
using System.Windows.Forms;

namespace Ookii.Dialogs
{
    public class CredentialDialog
    {
        public string Target { get; set; }
        public string Content { get; set; }
        public string MainInstruction { get; set; }
        public NetworkCredential Credentials { get; private set; }

        public DialogResult ShowDialog()
        {
            using (var form = new Form { Text = Target, Name = "CredentialDialog" })
            {
                var userName = new TextBox { Name = "UserName", Width = 360 };
                var password = new TextBox { Name = "Password", Width = 360, UseSystemPasswordChar = true };
                var result = Dialogs.Show(form, MainInstruction, Content, new Control[]
                {
                    new Label { Text = "User name:", AutoSize = true }, userName,
                    new Label { Text = "Password:", AutoSize = true }, password
                });
                if (result == DialogResult.OK)
                    Credentials = new NetworkCredential(userName.Text, password.Text);
                return result;
            }
        }
    }
}
