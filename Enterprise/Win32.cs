namespace Enterprise
{
    using System;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>Windows network-share calls (mpr.dll). On a host without them they throw DllNotFoundException.</summary>
    public static class Win32
    {
        private const int RESOURCETYPE_DISK = 1;
        internal const int ERROR_ALREADY_ASSIGNED = 85;
        internal const int ERROR_SESSION_CREDENTIAL_CONFLICT = 1219;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class NetResource
        {
            public int Scope;
            public int Type;
            public int DisplayType;
            public int Usage;
            public string LocalName;
            public string RemoteName;
            public string Comment;
            public string Provider;
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetAddConnection2(NetResource netResource, string password, string username, int flags);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetCancelConnection2(string name, int flags, bool force);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetGetConnection(string localName, StringBuilder remoteName, ref int length);

        /// <summary>Logs on to the share with the credential; 0 when connected, else the Windows error code.</summary>
        internal static int Connect(string share, NetworkCredential credential)
        {
            var userName = string.IsNullOrEmpty(credential.Domain) ? credential.UserName : credential.Domain + "\\" + credential.UserName;
            return WNetAddConnection2(new NetResource { Type = RESOURCETYPE_DISK, RemoteName = share }, credential.Password, userName, 0);
        }

        internal static void Disconnect(string share)
        {
            WNetCancelConnection2(share, 0, false);
        }

        /// <summary>The UNC name of a mapped drive ("X:"), or null.</summary>
        internal static string GetConnection(string drive)
        {
            var length = 1024;
            var remote = new StringBuilder(length);
            return WNetGetConnection(drive, remote, ref length) == 0 ? remote.ToString() : null;
        }

        public static bool IsCredentialsValid(NetworkCredential credential, string share)
        {
            if (Connect(share, credential) != 0)
                return false;
            Disconnect(share);
            return true;
        }
    }
}
