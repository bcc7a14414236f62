using System.IO;
using Privelix.LocalStorage;

namespace Syvolio.HomeDJ.Client.Shared
{
    public static class PathConstants
    {
        /// <summary>Folder that the track paths of the library export sent to the central server start with.</summary>
        public const string UPLOAD_LIBRARY_PREFIX = "Library";

        /// <summary>
        /// The path the central server knows for an analyzed track, given its catalog key or file path:
        /// the analysis export's form, prefix\folder\name_final.mp3.
        /// </summary>
        public static string LegacyAnalyzedFilePath(string path)
        {
            var key = LocalDatabase.Key(path);
            return Path.Combine(UPLOAD_LIBRARY_PREFIX, key.Substring(0, key.Length - "_toprocess".Length) + "_final.mp3");
        }
    }
}
