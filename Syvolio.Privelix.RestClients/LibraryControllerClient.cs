/*
 * Serves library queries through explicit ILibraryController members, so they can only be called
 * through the interface, as UnityContainer.Get hands it out. Each member passes its arguments as
 * named URL parameters to the base Get, typed by the expected reply, and returns whatever the base
 * produces. The class keeps no state of its own beyond the base address that ControllerClientBase
 * builds. Most calls carry a Guid token; GetSongCount takes only one enc string.
 */
using System;
using Syvolio.Privelix.Client.Interfaces;
using Syvolio.HomeDJ.ServiceModel;
 
namespace Syvolio.Privelix.RestClients
{
    class LibraryControllerClient : ControllerClientBase<ILibraryController>,
        Syvolio.Privelix.Client.Interfaces.ILibraryController
    {

        /// <summary>
        /// GetTracks, GetTrackFiles and GetFilePath share the artist, albumHash and album
        /// parameters; GetTracks and GetFilePath also add name.
        /// </summary>
        WebResponse<Track[]> Syvolio.Privelix.Client.Interfaces.ILibraryController.GetTracks(Guid token, string artist, long albumHash, string album, string name)
        {
            return
                base.Get<WebResponse<Track[]>>(System.Reflection.MethodInfo.GetCurrentMethod(),
                    new UrlParameter("token", token),
                    new UrlParameter("artist", artist),
                    new UrlParameter("albumHash", albumHash),
                    new UrlParameter("album", album),
                    new UrlParameter("name", name));
        }

        /// <summary>
        /// offset and limit are passed on unchecked, so any range checking for the batch named by
        /// batchId happens outside this client.
        /// </summary>
        WebResponse<TrackInMemDb2> Syvolio.Privelix.Client.Interfaces.ILibraryController.GetTrackInMemDb(Guid token, string batchId, int offset, int limit)
        {
            return
                base.Get<WebResponse<TrackInMemDb2>>(System.Reflection.MethodInfo.GetCurrentMethod(),
                    new UrlParameter("token", token),
                    new UrlParameter("batchId", batchId),
                    new UrlParameter("offset", offset),
                    new UrlParameter("limit", limit));
        }

        /// <summary>
        /// Looks up a single item by its long trackId rather than by artist and album text.
        /// </summary>
        WebResponse<TrackInMemDbItem2> Syvolio.Privelix.Client.Interfaces.ILibraryController.GetTrackInMemDbItem(Guid token, long trackId)
        {
            return
                base.Get<WebResponse<TrackInMemDbItem2>>(System.Reflection.MethodInfo.GetCurrentMethod(),
                    new UrlParameter("token", token),
                    new UrlParameter("trackId", trackId));
        }

        /// <summary>
        /// Returns a bare long instead of a WebResponse wrapper, so this reply has no envelope
        /// around the count.
        /// </summary>
        long Syvolio.Privelix.Client.Interfaces.ILibraryController.GetSongCount(string enc)
        {
            return
                base.Get<long>(System.Reflection.MethodInfo.GetCurrentMethod(),
                    new UrlParameter("enc", enc));
        }

        /// <summary>
        /// Uses the same key as GetTracks minus name and returns a string array.
        /// </summary>
        WebResponse<string[]> Syvolio.Privelix.Client.Interfaces.ILibraryController.GetTrackFiles(Guid token, string artist, long albumHash, string album)
        {
            return
                base.Get<WebResponse<string[]>>(System.Reflection.MethodInfo.GetCurrentMethod(),
                    new UrlParameter("token", token),
                    new UrlParameter("artist", artist),
                    new UrlParameter("albumHash", albumHash),
                    new UrlParameter("album", album));
        }

        /// <summary>
        /// Takes the full GetTracks key but returns a single string wrapped in WebResponse.
        /// </summary>
        WebResponse<string> Syvolio.Privelix.Client.Interfaces.ILibraryController.GetFilePath(Guid token, string artist, long albumHash, string album, string name)
        {
            return
                base.Get<WebResponse<string>>(System.Reflection.MethodInfo.GetCurrentMethod(),
                    new UrlParameter("token", token),
                    new UrlParameter("artist", artist),
                    new UrlParameter("albumHash", albumHash),
                    new UrlParameter("album", album),
                    new UrlParameter("name", name));
        }
        
    }
}
