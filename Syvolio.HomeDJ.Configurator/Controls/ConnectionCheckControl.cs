/*
 * Shows, in a one-row grid of caption, state, message and a Fix link, the outcome of
 * HomeServerServicesClient.CheckConnection. A result of 1 means direct connections, any other
 * result means the relay, and an exception means an error. The check blocks on the network, so it
 * is meant to run off the UI thread, and Display and Raise hand their work back through
 * BeginInvoke. Running is raised before the check and Complete after it, whatever the outcome; Fix
 * is raised when the link is clicked.
 */
using Syvolio.HomeDJ.Client.Shared;
using Syvolio.HomeDJ.Configuration;

namespace Syvolio.HomeDJ.Configurator.Controls;

/// <summary>Checks with the Privelix server how devices reach this computer (directly, through the relay) and shows it.
/// CheckConnection runs on a worker thread; the display is updated on the UI thread.</summary>
public class ConnectionCheckControl : UserControl
{
    private readonly Label _state = new() { Name = "_state", AutoSize = true, Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold) };
    private readonly Label _message = new() { Name = "_message", AutoSize = true, MaximumSize = new Size(300, 0) };
    private readonly LinkLabel _fix = new() { Name = "_fix", Text = "Fix…", AutoSize = true, Visible = false };

    public ConnectionCheckControl()
    {
        var grid = LayoutGrid.Create(LayoutGrid.Fill());
        LayoutGrid.Put(grid, new Label { Text = "Connection", AutoSize = true }, 0, 0);
        LayoutGrid.Put(grid, _state, 1, 0);
        LayoutGrid.Put(grid, _message, 2, 0);
        LayoutGrid.Put(grid, _fix, 3, 0, fill: false);
        Controls.Add(grid);
        // Wraps the message to the grid's width less 8 pixels, with a floor of 1 because a maximum
        // width of 0 would remove the limit.
        grid.SizeChanged += (_, _) => _message.MaximumSize = new Size(Math.Max(1, grid.ClientSize.Width - 8), 0);
        _fix.LinkClicked += (_, _) => Fix?.Invoke(this, EventArgs.Empty);
        Display(ConnectionIndicatorState.Working, "Not checked yet.");
    }

    public event EventHandler Fix;
    public event EventHandler Running;
    public event EventHandler Complete;

    /// <summary>
    /// Holds the last state shown. Only Display sets it, and only on the UI thread, so a read made
    /// right after CheckConnection returns on a worker may still see the previous state.
    /// </summary>
    internal ConnectionIndicatorState State { get; private set; }

    public void CheckConnection()
    {
        Display(ConnectionIndicatorState.Working, "Checking the connection with the Privelix server…");
        Raise(Running);
        try
        {
            if (HomeServerServicesClient.CheckConnection(false) == 1)
                Display(ConnectionIndicatorState.Connected, "Devices connect directly to this computer on port " + StreamerSettings.ServerPort + ".");
            else
                Display(ConnectionIndicatorState.Attention, "Devices connect through the Privelix relay. Direct connections to this computer are not available.");
        }
        catch (Exception ex)
        {
            Display(ConnectionIndicatorState.Error, "Unable to check the connection: " + ex.Message);
        }
        Raise(Complete);
    }

    private void Raise(EventHandler handler)
    {
        if (handler == null)
            return;
        // BeginInvoke queues the handler without waiting, so when called from a worker it can run
        // after CheckConnection has already returned.
        if (InvokeRequired)
            BeginInvoke(handler, this, EventArgs.Empty);
        else
            handler(this, EventArgs.Empty);
    }

    private void Display(ConnectionIndicatorState state, string message)
    {
        if (InvokeRequired)
        {
            BeginInvoke(new Action(() => Display(state, message)));
            return;
        }
        State = state;
        _state.Text = state == ConnectionIndicatorState.Connected ? "● Connected" : state == ConnectionIndicatorState.Attention ? "● Connected through the relay"
            : state == ConnectionIndicatorState.Error ? "● Not connected" : "● Checking…";
        // The relay and checking states share the accent colour.
        _state.ForeColor = state == ConnectionIndicatorState.Connected ? ConfiguratorTheme.Success : state == ConnectionIndicatorState.Error ? ConfiguratorTheme.Danger : ConfiguratorTheme.Accent;
        _message.Text = message;
        _fix.Visible = state == ConnectionIndicatorState.Attention || state == ConnectionIndicatorState.Error;
    }
}
