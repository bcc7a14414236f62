using Enterprise;

namespace Syvolio.HomeDJ.Client.Shared.iTunes;

/// <summary>Finds an iTunes library file (the XML export iTunes keeps beside its library).</summary>
public static class iTunesLibraryImporter
{
    private static readonly string[] Names = { "iTunes Music Library.xml", "iTunes Library.xml" };

    /// <summary>The library file itself, or the one in the folder; null when there is none.</summary>
    public static string Find(string folderOrFile)
    {
        if (File.Exists(folderOrFile) && Path.GetExtension(folderOrFile).Equals(".xml", StringComparison.OrdinalIgnoreCase))
            return folderOrFile;
        if (!Directory.Exists(folderOrFile))
            return null;
        return Names.Select(name => Path.Combine(folderOrFile, name)).FirstOrDefault(File.Exists);
    }
}

/// <summary>Reads an iTunes library file behind a progress box and collects the network shares its tracks are on.</summary>
public class iTunesProcessStatus
{
    public IEnumerable<string> Shares { get; private set; } = Array.Empty<string>();

    public DialogResult Start(IWin32Window owner, string xmlFile)
    {
        using var form = new Form { Text = "iTunes", ClientSize = new Size(340, 90), FormBorderStyle = FormBorderStyle.FixedDialog, ControlBox = false, StartPosition = FormStartPosition.CenterParent, ShowInTaskbar = false };
        form.Controls.Add(new Label { Text = "Reading " + Path.GetFileName(xmlFile) + "…", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
        form.Shown += async (_, _) =>
        {
            try
            {
                Shares = await Task.Run(() => ReadShares(xmlFile));
                form.DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                MessageBox.Show(form, "Unable to read the iTunes library: " + ex.Message, "iTunes", MessageBoxButtons.OK, MessageBoxIcon.Error);
                form.DialogResult = DialogResult.Abort;
            }
        };
        return form.ShowDialog(owner);
    }

    private static List<string> ReadShares(string xmlFile)
    {
        var shares = new List<string>();
        foreach (string path in iTunesLibraryReader.Locations(xmlFile))
        {
            string share = path.GetUNCShare();
            if (share != null && !shares.Contains(share, StringComparer.OrdinalIgnoreCase))
                shares.Add(share);
        }
        return shares;
    }
}
