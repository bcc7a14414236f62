/*
 * Makes sure the library and scanner databases exist, then deletes legacy generated files and
 * folders beside the executable, each step at most once as tracked by flags in library settings.
 * The statistics files are removed first under their own flag. Folder and file cleanup runs only
 * after no configured source overlaps a managed folder and no folder in those trees is a reparse
 * point. Each flag is written only after its deletions, so an interrupted cleanup repeats on the
 * next call.
 */
namespace Privelix.LocalStorage;

/// <summary>
/// One-time replacement of dependent pre-normalized SQLite and generated library files.
/// </summary>
public static class LegacyStorageReset
{
    /// <summary>
    /// Initializes stores and removes old generated state without touching configured music folders.
    /// Irreversible cleanup happens once, after the new database exists.
    /// </summary>
    public static void Prepare(IEnumerable<string> configuredSources)
    {
        var library = LibraryStore.Current;
        // Opening and disposing both databases happens before anything irreversible is deleted.
        using (var _ = library.Open()) { }
        using (var _ = LocalDatabase.Open(
            LocalDatabase.ScannerPath, nameof(Prepare))) { }
        string root = Path.GetFullPath(AppContext.BaseDirectory);

        if (library.Setting("statistics_files_removed") != "1")
        {
            foreach (string name in new[]
            {
                "preview.txt", "replaygain.txt", "replaygain.err", "db.txt"
            })
            {
                File.Delete(Path.Combine(root, name));
            }
            library.SetSetting("statistics_files_removed", "1");
        }
        if (library.Setting("flat_storage_removed") == "1") return;

        string[] directories =
        {
            Path.Combine(root, "Libraries"),
            Path.Combine(root, "Analysis")
        };
        foreach (string source in configuredSources.Where(s => !string.IsNullOrWhiteSpace(s)))
        {
            // Adding a trailing separator keeps the prefix tests to whole folder names. C:\Music\
            // does not match C:\Music2\, but a source equal to the application root contains
            // Libraries and is refused.
            string candidate = Path.GetFullPath(source).TrimEnd(Path.DirectorySeparatorChar) +
                Path.DirectorySeparatorChar;
            foreach (string managed in directories)
            {
                string blocked = managed.TrimEnd(Path.DirectorySeparatorChar) +
                    Path.DirectorySeparatorChar;
                // Both directions are tested, so a source inside a managed folder and a managed
                // folder inside a source are both refused.
                if (blocked.StartsWith(candidate, StringComparison.OrdinalIgnoreCase) ||
                    candidate.StartsWith(blocked, StringComparison.OrdinalIgnoreCase))
                {
                    throw new IOException("A music source overlaps legacy generated storage; refusing cleanup: " + source);
                }
            }
        }
        foreach (string path in directories)
        {
            if (!path.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Invalid cleanup path.");
            }
            if (Directory.Exists(path))
            {
                // The recursive delete runs only if no folder in the tree is a reparse point.
                RejectLinks(new DirectoryInfo(path));
                Directory.Delete(path, true);
            }
        }
        foreach (string name in new[]
        {
            "newtracks.txt", "alltracks.json", "analysis-excluded.txt",
            "cnv.txt", "lastAFile.ctl", "libchange.txt", "libchange.running",
            "db.txt", "scan.txt"
        })
        {
            // File.Delete does nothing for files already gone, so this list is safe to run again.
            File.Delete(Path.Combine(root, name));
        }
        library.SetSetting("flat_storage_removed", "1");
    }

    private static void RejectLinks(DirectoryInfo directory)
    {
        if ((directory.Attributes & FileAttributes.ReparsePoint) != 0)
        {
            throw new IOException("Legacy cleanup refuses linked directories: " + directory.FullName);
        }
        foreach (var child in directory.GetDirectories())
        {
            RejectLinks(child);
        }
    }
}
