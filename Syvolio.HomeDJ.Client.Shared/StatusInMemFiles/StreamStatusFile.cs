/*
 * Writes a stream status text, cut to at most 63 characters, to a file in the application's base
 * directory, and reports that file's last write time; both methods swallow any I/O error.
 */
using System;
using System.IO;

namespace Syvolio.HomeDJ.Client.Shared.StatusInMemFiles
{
	public class StreamStatusFile
    {
        static string FILE_PATH = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"StreamStatus.txt");

        public static void UpdateStatus(string status)
        {
            try
            {
                // A status of 64 or more characters keeps its first 63; a null status throws
                // inside the try and nothing is written.
                if (status.Length >= 64)
                    status = status.Substring(0, 63);
                File.WriteAllText(FILE_PATH, status);
            }
            catch
            {
            }
        }

        public static DateTime GetLastUpdated()
        {
            try
            {
                if (File.Exists(FILE_PATH))
                    return File.GetLastWriteTime(FILE_PATH);
            }
            catch
            {
            }

            // Means the file does not exist or its time could not be read.
            return DateTime.MinValue;
        }
    }
}
