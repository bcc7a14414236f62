/*
 * Edits the proxy settings with three radio buttons and address, user and password boxes, writing
 * StreamerSettings on every change. OnLoad fills the controls while _loading blocks saving, then
 * clears the flag and reports. After that, each change runs Save, which stores all values and
 * calls Report. Report enables the manual boxes only in manual mode and raises Detected or
 * NotDetected depending on whether a proxy will be used.
 */
using System.Net;
using Syvolio.HomeDJ.Configuration;

namespace Syvolio.HomeDJ.Configurator.Controls;

/// <summary>The Internet proxy settings (StreamerSettings.ProxyMode 0 none, 1 system, 2 manual, address, user, password),
/// saved as they change. Raises Detected when a proxy is in use, else NotDetected.</summary>
public class ProxyControl : UserControl
{
    private readonly RadioButton _none = new() { Name = "_none", Text = "No proxy", AutoSize = true };
    private readonly RadioButton _system = new() { Name = "_system", Text = "Use the system proxy settings", AutoSize = true };
    private readonly RadioButton _manual = new() { Name = "_manual", Text = "Use this proxy:", AutoSize = true };
    private readonly TextBox _address = new() { Name = "_address" };
    private readonly TextBox _user = new() { Name = "_user" };
    private readonly TextBox _password = new() { Name = "_password", UseSystemPasswordChar = true };
    /// <summary>
    /// Starts true so the events raised by OnLoad's own assignments do not save half-filled values
    /// back.
    /// </summary>
    private bool _loading = true;

    public ProxyControl()
    {
        var grid = LayoutGrid.Create(LayoutGrid.Auto(), LayoutGrid.Fill());
        LayoutGrid.Put(grid, _none, 0, 0, 2);
        LayoutGrid.Put(grid, _system, 1, 0, 2);
        LayoutGrid.Put(grid, _manual, 2, 0, fill: false);
        LayoutGrid.Put(grid, _address, 2, 1);
        LayoutGrid.Put(grid, new Label { Text = "Proxy user:", AutoSize = true, Anchor = AnchorStyles.Left }, 3, 0, fill: false);
        LayoutGrid.Put(grid, _user, 3, 1);
        LayoutGrid.Put(grid, new Label { Text = "Proxy password:", AutoSize = true, Anchor = AnchorStyles.Left }, 4, 0, fill: false);
        LayoutGrid.Put(grid, _password, 4, 1);
        Controls.Add(grid);
        foreach (var radio in new[] { _none, _system, _manual })
            radio.CheckedChanged += (_, _) => { if (radio.Checked) Save(); };
        foreach (var text in new[] { _address, _user, _password })
            text.TextChanged += (_, _) => Save();
    }

    public event EventHandler Detected;
    public event EventHandler NotDetected;

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        if (DesignMode)
            return;
        Uri address = StreamerSettings.ProxyAddress;
        // A stored address forces manual mode whatever ProxyMode says, and any mode other than 0
        // and 2 shows as the system setting.
        int mode = address != null ? 2 : StreamerSettings.ProxyMode;
        (mode == 0 ? _none : mode == 2 ? _manual : _system).Checked = true;
        _address.Text = address?.ToString() ?? "";
        _user.Text = StreamerSettings.ProxyUserName ?? "";
        _password.Text = StreamerSettings.ProxyPassword;
        _loading = false;
        Report();
    }

    private void Save()
    {
        if (_loading)
            return;
        StreamerSettings.ProxyMode = _none.Checked ? 0 : _manual.Checked ? 2 : 1;
        // The address is kept only in manual mode and only when it parses as an absolute URI.
        // Otherwise it is null, so Report raises NotDetected even with manual checked.
        StreamerSettings.ProxyAddress = _manual.Checked && Uri.TryCreate(_address.Text.Trim(), UriKind.Absolute, out Uri uri) ? uri : null;
        StreamerSettings.ProxyUserName = _user.Text.Trim();
        StreamerSettings.ProxyPassword = _password.Text;
        Enterprise.Net.Proxy.reset();
        Report();
    }

    private void Report()
    {
        _address.Enabled = _user.Enabled = _password.Enabled = _manual.Checked;
        bool proxy = _manual.Checked ? StreamerSettings.ProxyAddress != null : _system.Checked && SystemProxy();
        (proxy ? Detected : NotDetected)?.Invoke(this, EventArgs.Empty);
    }

    private static bool SystemProxy()
    {
        try
        {
            var target = new Uri("http://www.google.com");
            var proxy = WebRequest.GetSystemWebProxy()?.GetProxy(target);
            // GetProxy returns the target itself when the request would bypass the proxy, so only
            // a different URI means a proxy is used. Any exception counts as no proxy.
            return proxy != null && !target.Equals(proxy);
        }
        catch
        {
            return false;
        }
    }
}
