/*
 * Builds cache file names for transcoded tracks by hashing artist, album and title text with
 * Crypto.HashToFileName, so equal inputs always map to the same name. Conversion names take the
 * form quality_algorithm_hash.codec. The gain overload mixes the gain into the hashed text, so
 * each gain gets its own file.
 */
using System.Text;
using Syvolio.HomeDJ.ServiceModel.RelayContracts;
using Enterprise.Diagnostics;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.HomeDJ.ServiceModel.Utils;

namespace Syvolio.HomeDJ.Configuration
{
    public static class StreamFileRequestExt
    {
        public static string GetConversionFileName(this StreamFileRequest instance, string artistName, string albumName, string songTitle, QualityParser quality)
        {
            string newFileName = string.Format("{0}{1}{2}", artistName, Track.GetAlbumName(albumName), songTitle);
            string fileName = string.Format("{0}_{1}_{2}.{3}", quality.CalculatedQuality, quality.Algorithm.GetString(), Crypto.HashToFileName(newFileName), quality.Codec.GetString());
            return fileName;
        }

        // NewGain - New mechanism for file transcoding naming conventions
        public static string GetConversionFileName(this StreamFileRequest instance, string artistName, string albumName, string songTitle, QualityParser quality, int gain)
        {
            string newFileName = string.Format("{0}{1}{2}{3}", artistName, Track.GetAlbumName(albumName), songTitle, gain);
            string fileName = string.Format("{0}_{1}_{2}.{3}", quality.CalculatedQuality, quality.Algorithm.GetString(), Crypto.HashToFileName(newFileName), quality.Codec.GetString());
            return fileName;
        }

        /// <summary>
        /// Quality 10 or above is reduced by 10, so 13 and 3 give the same prefix. The hashed text
        /// uses the raw album rather than Track.GetAlbumName, the algorithm part is always vbr, and
        /// the name ends with a dot and no extension.
        /// </summary>
        public static string GetHashedFileName(this StreamFileRequest instance)
        {
            int qual = instance.Quality;
            if (qual >= 10)
                qual = qual - 10;
            return string.Format("{0}_{1}_{2}.", qual, "vbr", Crypto.HashToFileName(string.Format("{0}{1}{2}", instance.Artist, instance.Album, instance.Title)));
        }
    }
}
