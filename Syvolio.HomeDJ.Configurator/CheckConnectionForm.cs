using Syvolio.HomeDJ.Configurator.Controls;

namespace Syvolio.HomeDJ.Configurator;

/// <summary>Runs the connection check in a window of its own.</summary>
public class CheckConnectionForm : Form
{
    public CheckConnectionForm()
    {
        Text = "Connection Check";
        ClientSize = new Size(360, 160);
        StartPosition = FormStartPosition.CenterParent;
        var check = new ConnectionCheckControl { Dock = DockStyle.Fill };
        Controls.Add(check);
        Shown += (_, _) => Task.Run(check.CheckConnection);
    }
}
