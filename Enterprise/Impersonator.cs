namespace Enterprise
{
    using System;
    using System.ComponentModel;
    using System.Net;

    /// <summary>
    /// Gives the current process access to a UNC path under a saved credential while it is in use
    /// (a network connection to the path's share, released on Dispose). Without a credential, or for a
    /// local path, it does nothing and the current identity is used.
    /// </summary>
    public sealed class Impersonator : IDisposable
    {
        private string _share;

        public Impersonator(string label, NetworkCredential credential, string path)
        {
            if (credential == null || path == null || !path.StartsWith(@"\\"))
                return;
            var share = Utilities.GetUNCShare(path);
            var rc = Win32.Connect(share, credential);
            if (rc == 0)
                _share = share;
            else if (rc != Win32.ERROR_ALREADY_ASSIGNED && rc != Win32.ERROR_SESSION_CREDENTIAL_CONFLICT)
                throw new Win32Exception(rc, string.Format("{0}: unable to log on to {1} as {2}", label, share, credential.UserName));
        }

        public void Dispose()
        {
            if (_share != null)
                Win32.Disconnect(_share);
            _share = null;
        }
    }
}
