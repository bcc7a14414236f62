/*
 * Shows the library scan's state in one label, refreshed by a one-second timer that OnLoad starts.
 * Each Poll reads the live libscan subscription while it is connected, and the scan file
 * otherwise. It turns the phase and counts into text and raises StatusChanged only when that text
 * differs from the last one shown. Disposing stops the timer and the subscription.
 */
using Privelix.LocalStorage;
using Syvolio.HomeDJ.Client.Shared;

namespace Syvolio.HomeDJ.Configurator.Controls;

/// <summary>The library scan's state and progress: live from libscan's status channel, else from the scan request
/// stored in scanner.db and the libscan process. Raises StatusChanged when it changes.</summary>
public class SyncStatusControl : UserControl
{
    internal int _total;
    internal int _current;
    private readonly Label _status = new() { Name = "_status", AutoSize = true, Text = "Library scan is not running." };
    private readonly System.Windows.Forms.Timer _timer = new() { Interval = 1000 };
    private LiveWorkerSubscription _live;
    /// <summary>
    /// The last text shown; it starts null, so the first Poll always sets the label and raises
    /// StatusChanged.
    /// </summary>
    private string _shown;

    public SyncStatusControl()
    {
        var grid = LayoutGrid.Create(LayoutGrid.Fill());
        LayoutGrid.Put(grid, new Label { Text = "Library scan", AutoSize = true, Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold) }, 0, 0);
        LayoutGrid.Put(grid, _status, 1, 0);
        Controls.Add(grid);
        _timer.Tick += (_, _) => Poll();
    }

    public event EventHandler StatusChanged;

    public bool HasLiveStatus => _live?.IsConnected == true;
    public bool IsLiveScanRunning => _live?.Latest?.Running == true;

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        if (DesignMode)
            return;
        _live = new LiveWorkerSubscription("libscan");
        _timer.Start();
    }

    private void Poll()
    {
        string action;
        bool running;
        if (HasLiveStatus)
        {
            var progress = _live.Latest?.Progress;
            running = IsLiveScanRunning;
            action = progress?.Phase ?? "Scanning";
            // Missing progress counts become 0, which shows the phase without numbers.
            _total = progress?.Total ?? 0;
            _current = progress?.Current ?? 0;
        }
        else
        {
            running = ScanFile.IsRunning;
            ScanFile.GetProgressPct(out action, out _total, out _current);
        }
        _total = Math.Max(0, _total); // -2: total not known yet
        // For example, a running scan with action "Scanning" at 1200 of 5000 gives "Scanning:
        // 1,200 of 5,000", with the separator depending on culture. A total of 0 gives
        // "Scanning…".
        string text = !running ? "Library scan is not running."
            : _total > 0 ? $"{action}: {_current:N0} of {_total:N0}" : action + "…";
        if (text == _shown)
            return;
        _shown = _status.Text = text;
        StatusChanged?.Invoke(this, EventArgs.Empty);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _timer.Dispose();
            _live?.Dispose();
        }
        base.Dispose(disposing);
    }
}
