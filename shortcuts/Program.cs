/*
 * Creates or removes Windows shortcut files for the configurator executable. Main picks the mode
 * from the argument count and calls exactly one of the two helpers. Creation writes one shortcut
 * on the desktop and one in a subfolder of the Programs menu. Removal deletes those two, plus
 * matching names under the Start Menu folder and an Instructions shortcut.
 */
using IWshRuntimeLibrary;
using System;
using System.IO;

namespace shortcuts
{
    class Program
    {
        static void Main(string[] args)
        {
            // Any single argument selects removal, and its text is never read; no arguments, or
            // two or more, fall through to creation.
            if (args != null && args.Length == 1)
            {
                DeleteShortcuts();
                // Returning here stops a removal run from recreating the shortcuts.
                return;
            }

            CreateShortcut();
        }

        private static void DeleteShortcuts()
        {
            // Each path is checked before deletion, so missing shortcuts are skipped without
            // error.
            string link = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "HomeDJ Configuration.lnk");

            if (System.IO.File.Exists(link))
            {
                System.IO.File.Delete(link);
            }

            // The Start Menu root and its Programs subfolder are separate locations, so both are
            // cleared; the emptied folders themselves are left in place.
            link = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "HomeDJ", "HomeDJ Configuration.lnk");

            if (System.IO.File.Exists(link))
            {
                System.IO.File.Delete(link);
            }

            link = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "HomeDJ", "Instructions.lnk");

            if (System.IO.File.Exists(link))
            {
                System.IO.File.Delete(link);
            }

            link = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "HomeDJ", "HomeDJ Configuration.lnk");

            if (System.IO.File.Exists(link))
            {
                System.IO.File.Delete(link);
            }

            link = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "HomeDJ", "Instructions.lnk");

            if (System.IO.File.Exists(link))
            {
                System.IO.File.Delete(link);
            }
        }

        private static void CreateShortcut()
        {
            // CreateShortcut only builds an in-memory object, and nothing is written until Save.
            WshShell shell = new WshShell();
            string link = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "HomeDJ Configuration.lnk");

            IWshShortcut shortcutDesktop = (IWshShortcut)shell.CreateShortcut(link);
            shortcutDesktop.Description = "HomeDJ Configurator";
            // Paths resolve against this program's base directory, so with a base of C:\App\ the
            // shortcut targets C:\App\Syvolio.HomeDJ.Configurator.exe.
            shortcutDesktop.IconLocation = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "homeDJ.ico");
            shortcutDesktop.TargetPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Syvolio.HomeDJ.Configurator.exe");
            shortcutDesktop.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            shortcutDesktop.Save();

            link = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "HomeDJ", "HomeDJ Configuration.lnk");

            // Stripping the file name leaves the menu subfolder, which must exist before Save can
            // write into it.
            string programsFolder = Path.GetDirectoryName(link);

            if (!Directory.Exists(programsFolder))
            {
                Directory.CreateDirectory(programsFolder);
            }

            IWshShortcut shortcutStartMenu = (IWshShortcut)shell.CreateShortcut(link);
            shortcutStartMenu.Description = "HomeDJ Configurator";
            shortcutStartMenu.IconLocation = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "homeDJ.ico");
            shortcutStartMenu.TargetPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Syvolio.HomeDJ.Configurator.exe");
            shortcutStartMenu.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            shortcutStartMenu.Save();
        }
    }
}
