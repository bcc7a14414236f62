namespace Enterprise
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Text;

    public static class Utilities
    {
        private const string ReservedChars = @"|\?*<"":>+[]/'";

        public static int GetNumberOfCPUCores()
        {
            return Environment.ProcessorCount;
        }

        /// <summary>A path on a mapped network drive as its UNC path (\\server\share\...); any other path unchanged.</summary>
        public static string GetUNCPath(string path)
        {
            if (path == null || path.Length < 2 || path[1] != ':' || Environment.OSVersion.Platform != PlatformID.Win32NT)
                return path;
            var remote = Win32.GetConnection(path.Substring(0, 2));
            return remote == null ? path : remote.TrimEnd('\\') + path.Substring(2);
        }

        /// <summary>The \\server\share a path lies on (the key of its saved credential), or null for a local path.</summary>
        public static string GetUNCShare(this string path)
        {
            path = GetUNCPath(path);
            if (path == null || !path.StartsWith(@"\\"))
                return null;
            var parts = path.Substring(2).Split('\\');
            if (parts.Length < 2 || parts[1].Length == 0)
                return null;
            return @"\\" + parts[0] + @"\" + parts[1];
        }

        public static string NormalizeToFileName(string str)
        {
            var sb = new StringBuilder(str.Length);
            foreach (var c in str)
                sb.Append(ReservedChars.IndexOf(c) < 0 ? c : '_');
            return sb.ToString();
        }

        /// <summary>This process's average CPU use since its start and its working set.</summary>
        public static void GetCpuAndMemoryUsage(ref string cpu, ref string memory)
        {
            using (var process = Process.GetCurrentProcess())
            {
                var elapsed = (DateTime.Now - process.StartTime).TotalMilliseconds;
                var percent = process.TotalProcessorTime.TotalMilliseconds * 100 / Math.Max(1, elapsed) / Environment.ProcessorCount;
                cpu = percent.ToString("0.#", CultureInfo.InvariantCulture) + "%";
                memory = (process.WorkingSet64 / (1024 * 1024)).ToString(CultureInfo.InvariantCulture) + " MB";
            }
        }
    }
}
