using System;
using System.IO;
using Enterprise.Diagnostics;
using Privelix.LocalStorage;
using Syvolio.HomeDJ.ServiceModel;

namespace Syvolio.Privelix.ServiceLib
{
    public partial class MainService
    {
        /// <summary>
        /// Artwork the library scan already extracted from the album's files (the library database's artwork
        /// references, files below the program folder), resized like the other artwork; null when there is none.
        /// </summary>
        MemoryStream GetStoredArtwork(string artist, string album, string name, bool thumb)
        {
            var albumHash = Track.GetAlbumHash(album);
            var references = new ArtworkReferenceRepository().Find(albumHash >= 0 ? albumHash : null, Track.GetAlbumName(album), artist, name);
            foreach (var reference in references)
            {
                var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, reference.Replace('\\', Path.DirectorySeparatorChar));
                if (!File.Exists(file))
                    continue;
                try
                {
                    return ResizeImage(new MemoryStream(File.ReadAllBytes(file)), thumb ? 64 : 600);
                }
                catch (Exception ex)
                {
                    Logging.LogWarn(string.Format("Stored artwork '{0}' could not be read: {1}", file, ex.Message));
                }
            }
            return null;
        }
    }
}
