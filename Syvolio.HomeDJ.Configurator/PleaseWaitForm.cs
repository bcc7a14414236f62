/*
 * Fixed, top-most wait box with a message, a marquee bar and a Cancel button. ShowAsDialog sets
 * the message and blocks until the caller closes the form, and ShowMessage changes the text while
 * the form is shown.
 */
namespace Syvolio.HomeDJ.Configurator;

/// <summary>The modal "please wait" box shown while a worker runs; its Cancel button raises Canceled.</summary>
public class PleaseWaitForm : Form
{
    private readonly Label _message = new() { Name = "_message", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };
    private readonly Button _cancel = new() { Name = "_cancel", Text = "Cancel", Dock = DockStyle.Right };

    public PleaseWaitForm()
    {
        Text = "Privelix";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        ControlBox = false;
        ShowInTaskbar = false;
        TopMost = true;
        StartPosition = FormStartPosition.CenterScreen;
        ClientSize = new Size(380, 110);
        Padding = new Padding(12);
        var buttons = new Panel { Dock = DockStyle.Bottom, Height = 28 };
        buttons.Controls.Add(_cancel);
        Controls.Add(_message);
        Controls.Add(new ProgressBar { Style = ProgressBarStyle.Marquee, Dock = DockStyle.Bottom, Height = 16 });
        // Added last so it docks first, at the very bottom; the bar docks above it and the message
        // fills the rest.
        Controls.Add(buttons);
        _cancel.Click += (_, _) =>
        {
            // Disabled so a second click cannot raise Canceled again; the form stays open until
            // the caller closes it.
            _cancel.Enabled = false;
            Canceled?.Invoke(this, EventArgs.Empty);
        };
    }

    public event EventHandler Canceled;

    public void ShowAsDialog(string message)
    {
        _message.Text = message;
        ShowDialog();
    }

    public void ShowMessage(string message) => _message.Text = message;
}
