/*
 * Edits the stored login name and password in two text boxes, whose values are mirrored into
 * fields as they are typed. OnLoad fills the boxes through Discard, and Save writes the fields
 * back to StreamerSettings. Each user edit sets IsChanged and raises Changed, while filling the
 * boxes does neither.
 */
using Syvolio.HomeDJ.Configuration;

namespace Syvolio.HomeDJ.Configurator.Controls;

/// <summary>The Privelix user name and password (clear text; callers encrypt), stored in StreamerSettings by Save.</summary>
public class LoginInfoControl : UserControl
{
    private readonly TextBox _userName = new() { Name = "_userName" };
    private readonly TextBox _password = new() { Name = "_password", UseSystemPasswordChar = true };
    private string _user = "";
    private string _pwd = "";
    /// <summary>
    /// Set only while Discard fills the boxes, so the TextChanged events it causes update the
    /// fields but do not count as user edits.
    /// </summary>
    private bool _loading;

    public LoginInfoControl()
    {
        var grid = LayoutGrid.Create(LayoutGrid.Auto(), LayoutGrid.Fill());
        LayoutGrid.Put(grid, new Label { Text = "Username:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0, fill: false);
        LayoutGrid.Put(grid, _userName, 0, 1);
        LayoutGrid.Put(grid, new Label { Text = "Password:", AutoSize = true, Anchor = AnchorStyles.Left }, 1, 0, fill: false);
        LayoutGrid.Put(grid, _password, 1, 1);
        Controls.Add(grid);
        _userName.TextChanged += OnTextChanged;
        _password.TextChanged += OnTextChanged;
    }

    public event EventHandler Changed;
    public bool IsChanged { get; set; }
    // Kept in fields: the wizard saves from its worker thread.
    public string UserName => _user;
    public string Password => _pwd;

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        if (!DesignMode)
            Discard();
    }

    public void Save()
    {
        StreamerSettings.UserName = _user;
        StreamerSettings.Password = _pwd;
        IsChanged = false;
    }

    public void Discard()
    {
        _loading = true;
        _userName.Text = StreamerSettings.UserName ?? "";
        // A stored password is shown only when a stored name is present; with no name the password
        // box is cleared.
        _password.Text = _userName.Text.Length == 0 ? "" : StreamerSettings.Password;
        _loading = false;
        IsChanged = false;
    }

    private void OnTextChanged(object sender, EventArgs e)
    {
        // The fields are refreshed even while loading, so after Discard they already match the
        // stored values. The name is trimmed and the password is kept exactly as typed.
        _user = _userName.Text.Trim();
        _pwd = _password.Text;
        if (_loading)
            return;
        IsChanged = true;
        Changed?.Invoke(this, EventArgs.Empty);
    }
}
