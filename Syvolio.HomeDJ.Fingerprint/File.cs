/*
 * Helpers that delete a file even when it is read-only, and that return the root of the system
 * directory's path.
 */
using System.IO;

namespace Syvolio.HomeDJ.Fingerprint
{
	public class FileUtils
	{		
		public static void Delete(string filePath)
		{
			if (File.Exists(filePath))
			{
				// Resetting the attributes first keeps File.Delete from failing on read-only
				// files.
				File.SetAttributes(filePath, FileAttributes.Normal);
				File.Delete(filePath);
			}
		}

		public static string SystemDriveLetter
		{
			get
			{
				return Path.GetPathRoot(System.Environment.SystemDirectory);
			}
		}

	}
}
