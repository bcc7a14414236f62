using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Privelix.LocalStorage;

// Access to the settings database and the files and pipes that carry its data: only the account the worker runs under.
internal static class ConfigurationAccess
{
    // The settings database is created and migrated before the first read (a read-only open needs the file).
    public static void EnsureReady()
    {
        using (LocalDatabase.Open(LocalDatabase.SettingsPath)) { }
    }

    public static void ProtectBackup(string path)
    {
        var security = new FileSecurity();
        security.SetAccessRuleProtection(true, false);
        security.AddAccessRule(new FileSystemAccessRule(WindowsIdentity.GetCurrent().User!, FileSystemRights.FullControl, AccessControlType.Allow));
        new FileInfo(path).SetAccessControl(security);
    }

    public static PipeSecurity StatusPipeSecurity()
    {
        var security = new PipeSecurity();
        security.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().User!, PipeAccessRights.FullControl, AccessControlType.Allow));
        return security;
    }
}
