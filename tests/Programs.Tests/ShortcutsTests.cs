/*
 * Runs the shortcuts program with HOME set to a temp folder. It must write a desktop link whose
 * text names the configurator beside the test binaries as Target=, and a second run with
 * /uninstall must delete that link.
 */
namespace Programs.Tests;

public class ShortcutsTests
{
    [Fact]
    public void CreatesTheConfiguratorShortcutThenDeletesItWithOneArgument()
    {
        string home = Directory.CreateTempSubdirectory().FullName;
        try
        {
            string link = Path.Combine(home, "Desktop", "HomeDJ Configuration.lnk");
            Directory.CreateDirectory(Path.GetDirectoryName(link)!);

            Assert.Equal(0, Run.Program("shortcuts", home).Code);
            Assert.Contains("Target=" + Path.Combine(AppContext.BaseDirectory, "Syvolio.HomeDJ.Configurator.exe"), File.ReadAllText(link));

            Assert.Equal(0, Run.Program("shortcuts", home, "/uninstall").Code);
            Assert.False(File.Exists(link));
        }
        finally { Directory.Delete(home, true); }
    }
}
