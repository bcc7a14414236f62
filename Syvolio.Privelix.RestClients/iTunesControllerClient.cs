/*
 * Handles album searches: SearchAlbums sends token and artist as URL parameters, and
 * SaveAlbumSearch hands a SaveAlbumSearch_Request to the base Post; both return the raw string.
 */
using System;
using Syvolio.Privelix.Client.Interfaces;
using Syvolio.HomeDJ.ServiceModel.iTunes;
 
namespace Syvolio.Privelix.RestClients
{
    class iTunesControllerClient : ControllerClientBase<IiTunesController>,
        Syvolio.Privelix.Client.Interfaces.IiTunesController
    {
         
        string Syvolio.Privelix.Client.Interfaces.IiTunesController.SearchAlbums(Guid token, string artist)
        {
            return
                base.Get<string>(System.Reflection.MethodInfo.GetCurrentMethod(),
                    new UrlParameter("token", token),
                    new UrlParameter("artist", artist));
        }

        /// <summary>
        /// The whole request object is posted, not split into URL parameters.
        /// </summary>
        string Syvolio.Privelix.Client.Interfaces.IiTunesController.SaveAlbumSearch(SaveAlbumSearch_Request request)
        {
            return
                base.Post<string>(System.Reflection.MethodInfo.GetCurrentMethod(), request);
        }
    }
}
