namespace Enterprise
{
    using System;
    using System.IO;
    using System.Net;

    /// <summary>
    /// Reads library sources (local or on a UNC share) under the credential saved for their share.
    /// Inside a bound SourceReadSession the session's logon and counters are used.
    /// </summary>
    public static class SourceFile
    {
        public static T Read<T>(string path, NetworkCredential credential, Func<T> read)
        {
            return Run(path, credential, read, false);
        }

        public static Stream OpenRead(string path, NetworkCredential credential)
        {
            return Run<Stream>(path, credential, () => File.OpenRead(path), true);
        }

        public static byte[] ReadAllBytes(string path, NetworkCredential credential)
        {
            return Run(path, credential, () => File.ReadAllBytes(path), true);
        }

        public static string ReadAllText(string path, NetworkCredential credential)
        {
            return Run(path, credential, () => File.ReadAllText(path), true);
        }

        public static void CopyToLocal(string source, string destination, NetworkCredential credential)
        {
            Run(source, credential, () => { File.Copy(source, destination, true); return true; }, true);
        }

        private static T Run<T>(string path, NetworkCredential credential, Func<T> read, bool open)
        {
            var session = SourceReadSession.Current;
            if (session != null)
                return session.Run(path, credential, read, open);
            using (new Impersonator("SourceFile", credential, path))
                return read();
        }
    }
}
