/*
 * Dialog showing one user's name and full-download flag; SetUser must be called before it is
 * shown. Save copies the check box into the given FriendModel and closes with OK. Delete User
 * closes with Abort for the caller to act on, and Cancel leaves the user untouched.
 */
using Syvolio.HomeDJ.Model.Security;

namespace Syvolio.HomeDJ.Configurator;

/// <summary>Edits one user's permission: OK saves it into the user, Abort asks to delete the user.</summary>
public class EditUserForm : Form
{
    private readonly Label _userName = new() { Name = "_userName", AutoSize = true };
    private readonly CheckBox _download = new() { Name = "_download", Text = "Allow full downloads", AutoSize = true };
    private FriendModel _user;

    public EditUserForm()
    {
        var save = new Button { Name = "_save", Text = "Save", DialogResult = DialogResult.OK };
        var delete = new Button { Name = "_delete", Text = "Delete User", AutoSize = true, DialogResult = DialogResult.Abort };
        var cancel = new Button { Name = "_cancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
        // Runs before the dialog closes with OK, so the caller sees the updated flag on the same
        // object.
        save.Click += (_, _) => _user.IsFullDownload = _download.Checked;
        var grid = LayoutGrid.Dialog(this, "Edit User");
        LayoutGrid.Put(grid, _userName, 0, 0);
        LayoutGrid.Put(grid, _download, 1, 0);
        LayoutGrid.Put(grid, LayoutGrid.Commands(save, delete, cancel), 2, 0);
        AcceptButton = save;
        CancelButton = cancel;
    }

    public void SetUser(FriendModel user)
    {
        _user = user;
        _userName.Text = "User: " + user.UserName;
        _download.Checked = user.IsFullDownload;
    }
}
