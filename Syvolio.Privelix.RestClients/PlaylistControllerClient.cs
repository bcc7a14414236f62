/*
 * Publishes, uploads and reads playlists. PublishPlaylists, UploadPlaylists and
 * UploadiTunesPlaylists hand an argument object to the base Post and return a string.
 * GetPlaylistDetails and GetPlaylists use Get with named URL parameters.
 */
using System;
using Syvolio.Privelix.Client.Interfaces;
using Syvolio.HomeDJ.ServiceModel;

namespace Syvolio.Privelix.RestClients
{
    class PlaylistControllerClient : ControllerClientBase<IPlaylistController>,
        Syvolio.Privelix.Client.Interfaces.IPlaylistController
    {
        string Syvolio.Privelix.Client.Interfaces.IPlaylistController.PublishPlaylists(PublishPlaylistsArgs args)
        {
            return
                base.Post<string>(System.Reflection.MethodInfo.GetCurrentMethod(), args);
        }

        string Syvolio.Privelix.Client.Interfaces.IPlaylistController.UploadPlaylists(UploadPlaylistsArgs args)
        {
            return
                base.Post<string>(System.Reflection.MethodInfo.GetCurrentMethod(), args);
        }

        /// <summary>
        /// Takes the same UploadPlaylistsArgs as UploadPlaylists; the only difference in the
        /// request is the interface member passed to the base.
        /// </summary>
        string Syvolio.Privelix.Client.Interfaces.IPlaylistController.UploadiTunesPlaylists(UploadPlaylistsArgs args)
        {
            return
                base.Post<string>(System.Reflection.MethodInfo.GetCurrentMethod(), args);
        }

        /// <summary>
        /// Returns a typed PlaylistItem array, while GetPlaylists returns a raw string.
        /// </summary>
        PlaylistItem[] Syvolio.Privelix.Client.Interfaces.IPlaylistController.GetPlaylistDetails(string enc)
        {
            return
                base.Get<PlaylistItem[]>(System.Reflection.MethodInfo.GetCurrentMethod(),
                    new UrlParameter("enc", enc));
        }

        /// <summary>
        /// changed is a long passed as-is next to the token.
        /// </summary>
        string Syvolio.Privelix.Client.Interfaces.IPlaylistController.GetPlaylists(Guid token, long changed)
        {
            return
                base.Get<string>(System.Reflection.MethodInfo.GetCurrentMethod(),
                    new UrlParameter("token", token),
                    new UrlParameter("changed", changed));
        }

         
    }
}
