/*
 * Opens the local LSA policy with full access on construction and closes it on Dispose.
 * AddPrivileges grants a named right to an account through that handle. Check turns every non-zero
 * NTSTATUS from the open or the grant into a Win32Exception.
 */
using System.Runtime.InteropServices;

namespace Syvolio.HomeDJ.Configurator;

/// <summary>Grants an account a privilege through the Local Security Authority (advapi32; Windows only).</summary>
internal sealed class LsaWrapper : IDisposable
{
    [StructLayout(LayoutKind.Sequential)]
    private struct LsaUnicodeString { public ushort Length; public ushort MaximumLength; [MarshalAs(UnmanagedType.LPWStr)] public string Buffer; }

    [StructLayout(LayoutKind.Sequential)]
    private struct LsaObjectAttributes { public int Length; public IntPtr RootDirectory, ObjectName; public int Attributes; public IntPtr SecurityDescriptor, SecurityQualityOfService; }

    [DllImport("advapi32.dll")]
    private static extern uint LsaOpenPolicy(IntPtr systemName, ref LsaObjectAttributes attributes, int access, out IntPtr handle);
    [DllImport("advapi32.dll")]
    private static extern uint LsaAddAccountRights(IntPtr handle, byte[] sid, LsaUnicodeString[] rights, int count);
    [DllImport("advapi32.dll")]
    private static extern uint LsaClose(IntPtr handle);
    [DllImport("advapi32.dll")]
    private static extern int LsaNtStatusToWinError(uint status);

    private const int POLICY_ALL_ACCESS = 0xF0FFF;
    private readonly IntPtr _policy;

    public LsaWrapper()
    {
        // Only Length is set; LsaOpenPolicy expects the other object-attribute members to be zero.
        var attributes = new LsaObjectAttributes { Length = Marshal.SizeOf(typeof(LsaObjectAttributes)) };
        Check(LsaOpenPolicy(IntPtr.Zero, ref attributes, POLICY_ALL_ACCESS, out _policy));
    }

    public void AddPrivileges(string account, string privilege)
    {
        // Resolves the account name to its SID, so an unknown name makes Translate throw before
        // LSA is called.
        var sid = (System.Security.Principal.SecurityIdentifier)new System.Security.Principal.NTAccount(account).Translate(typeof(System.Security.Principal.SecurityIdentifier));
        var bytes = new byte[sid.BinaryLength];
        sid.GetBinaryForm(bytes, 0);
        // Lengths are in bytes, and MaximumLength adds the two-byte terminator. For example, a
        // 19-character right gives Length 38 and MaximumLength 40.
        var right = new LsaUnicodeString { Buffer = privilege, Length = (ushort)(privilege.Length * 2), MaximumLength = (ushort)(privilege.Length * 2 + 2) };
        Check(LsaAddAccountRights(_policy, bytes, new[] { right }, 1));
    }

    public void Dispose()
    {
        if (_policy != IntPtr.Zero)
            LsaClose(_policy);
    }

    private static void Check(uint status)
    {
        if (status != 0)
            throw new System.ComponentModel.Win32Exception(LsaNtStatusToWinError(status));
    }
}
