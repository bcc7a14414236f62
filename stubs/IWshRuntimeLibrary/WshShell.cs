// Stand-in for the Windows Script Host COM library (IWshRuntimeLibrary), which does not exist here.
// Only the members the shortcuts tool calls; a shortcut is saved as a small text file naming its target.
namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string Description { get; set; }
        string IconLocation { get; set; }
        string TargetPath { get; set; }
        string WorkingDirectory { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string pathLink) => new Shortcut(pathLink);

        private sealed class Shortcut(string pathLink) : IWshShortcut
        {
            public string Description { get; set; }
            public string IconLocation { get; set; }
            public string TargetPath { get; set; }
            public string WorkingDirectory { get; set; }

            public void Save() => System.IO.File.WriteAllLines(pathLink, new[]
            {
                "[Shortcut]", "Description=" + Description, "Icon=" + IconLocation,
                "Target=" + TargetPath, "WorkingDirectory=" + WorkingDirectory
            });
        }
    }
}
