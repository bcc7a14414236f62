/*
 * Two registration dialogs. SubmitRegistrationForm runs Info.Register(Email) off the UI thread
 * once shown, closes itself when the call ends, and reports the outcome in Success.
 * WhyUnregisterForm calls Unregister with the typed reason and clears the stored user name on
 * success.
 */
using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.Extensions.Security;
using Syvolio.HomeDJ.Model.Security;

namespace Syvolio.HomeDJ.Configurator;

/// <summary>Sends a registration (Info, Email) to the Privelix server; Success tells whether it was accepted.</summary>
public class SubmitRegistrationForm : Form
{
    public LoginInfo Info { get; set; }
    public string Email { get; set; }
    public bool Success { get; private set; }

    public SubmitRegistrationForm()
    {
        Text = "Registration";
        ClientSize = new Size(320, 80);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        ControlBox = false;
        StartPosition = FormStartPosition.CenterParent;
        Controls.Add(new Label { Text = "Submitting your registration…", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
        // Info and Email must be set before the form is shown. With no control box, the form
        // closes only here, after success or after the error box.
        Shown += async (_, _) =>
        {
            try
            {
                await Task.Run(() => Info.Register(Email));
                // Reached only when Register throws nothing; on any exception Success stays false.
                Success = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Registration failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            Close();
        };
    }
}

/// <summary>Asks why the user unregisters, then removes the registration at the server and here.</summary>
public class WhyUnregisterForm : Form
{
    /// <summary>
    /// Stays true unless the unregister call succeeds, so closing with Cancel or the window reports
    /// a cancel.
    /// </summary>
    public bool Canceled { get; private set; } = true;

    public WhyUnregisterForm()
    {
        var why = new TextBox { Name = "_why", Multiline = true, Width = 320, Height = 80 };
        var unregister = new Button { Name = "_unregister", Text = "Unregister", AutoSize = true };
        var cancel = new Button { Name = "_cancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
        unregister.Click += (_, _) =>
        {
            try
            {
                // Runs on the UI thread, and a non-empty returned string is shown through the same
                // error box. The button has no DialogResult, so after a failure the form stays
                // open for another try.
                string error = new LoginInfo().Unregister(why.Text);
                if (!string.IsNullOrEmpty(error))
                    throw new Exception(error);
                StreamerSettings.UserName = string.Empty;
                Canceled = false;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Unregister failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        };
        var grid = LayoutGrid.Dialog(this, "Unregister");
        LayoutGrid.Put(grid, new Label { Text = "Please tell us why you unregister (optional):", AutoSize = true }, 0, 0);
        LayoutGrid.Put(grid, why, 1, 0);
        LayoutGrid.Put(grid, LayoutGrid.Commands(unregister, cancel), 2, 0);
        CancelButton = cancel;
    }
}
