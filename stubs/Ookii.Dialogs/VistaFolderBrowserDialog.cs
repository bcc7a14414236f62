// Stand-in for Ookii.Dialogs' VistaFolderBrowserDialog (Ookii.Dialogs is not served here): the folder picker,
// built on WinForms. Like the Vista dialog, a path can be typed (also a \\server\share path) or browsed for.
// Only the members the configurator calls.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Ookii.Dialogs
{
    /// <summary>
    /// Unlike the real dialog, which shows the Windows shell folder picker, this opens its own
    /// topmost form; OK stores the path box text trimmed, while Cancel or closing the form leaves
    /// SelectedPath unchanged.
    /// </summary>
    public class VistaFolderBrowserDialog
    {
        public string SelectedPath { get; set; }
        public string Description { get; set; }
        public bool UseDescriptionForTitle { get; set; }

        public DialogResult ShowDialog()
        {
            using (var form = new Form { Text = UseDescriptionForTitle && !string.IsNullOrEmpty(Description) ? Description : "Select Folder", Name = "VistaFolderBrowserDialog" })
            {
                var path = new TextBox { Name = "Path", Text = SelectedPath ?? "", Width = 360 };
                var browse = new Button { Text = "Browse…", AutoSize = true };
                browse.Click += (_, _) =>
                {
                    using (var dialog = new FolderBrowserDialog { SelectedPath = path.Text, Description = Description ?? "" })
                        if (dialog.ShowDialog(form) == DialogResult.OK)
                            path.Text = dialog.SelectedPath;
                };
                var result = Dialogs.Show(form, Description, null, new Control[] { path, browse });
                if (result == DialogResult.OK)
                    SelectedPath = path.Text.Trim();
                return result;
            }
        }
    }

    // The layout both dialogs share: texts, the fields, then OK and Cancel.
    internal static class Dialogs
    {
        internal static DialogResult Show(Form form, string instruction, string content, Control[] fields)
        {
            var ok = new Button { Name = "OK", Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Name = "Cancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
            var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(12) };
            if (!string.IsNullOrEmpty(instruction))
                layout.Controls.Add(new Label { Text = instruction, AutoSize = true, MaximumSize = new Size(360, 0), Font = new Font(form.Font, FontStyle.Bold) });
            if (!string.IsNullOrEmpty(content))
                layout.Controls.Add(new Label { Text = content, AutoSize = true, MaximumSize = new Size(360, 0) });
            layout.Controls.AddRange(fields);
            var buttons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Anchor = AnchorStyles.Right };
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            layout.Controls.Add(buttons);
            form.Controls.Add(layout);
            form.AutoSize = true;
            form.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.MinimizeBox = form.MaximizeBox = form.ShowInTaskbar = false;
            form.TopMost = true;
            form.AcceptButton = ok;
            form.CancelButton = cancel;
            return form.ShowDialog();
        }
    }
}
