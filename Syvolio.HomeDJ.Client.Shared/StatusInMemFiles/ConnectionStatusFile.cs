/*
 * Keeps one status number as a one-byte file in the application's base directory. UpdateStatus
 * overwrites it and GetStatus reads it back, both under the same static lock and both swallowing
 * any I/O error.
 */
using System;
using System.IO;

namespace Syvolio.HomeDJ.Client.Shared.StatusInMemFiles
{
	public class ConnectionStatusFile
	{
		static object _lock = new object();
		static string FILE_PATH = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"ConnStatus.txt");

        public static void UpdateStatus(int status)
        {
            try
            {
                lock (_lock)
                {
                    // Only the low 8 bits are stored, so 300 is written and later read back as 44.
                    File.WriteAllBytes(FILE_PATH, new byte[] { (byte)status });
                }
            }
            catch
            {
            }
        }
        public static int GetStatus()
        {
            try
            {
                lock (_lock)
                {
                    if (File.Exists(FILE_PATH))
                    {
						byte[] buffer = File.ReadAllBytes(FILE_PATH);
						if (buffer.Length > 0)
							return buffer[0];

					}
				}
            }
            catch 
            {
            }
			// Returned when the file is missing, empty or unreadable; a stored byte always reads
			// back as 0 to 255.
			return -1;
		}
	}
}
