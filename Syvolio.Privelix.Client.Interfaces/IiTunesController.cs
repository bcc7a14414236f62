/*
 * Declares an album search by artist under a Guid token and a call that saves an album search
 * request.
 */
using System;
using Syvolio.HomeDJ.ServiceModel.iTunes;

namespace Syvolio.Privelix.Client.Interfaces
{
    public interface IiTunesController
    {
        string SearchAlbums(Guid token, string artist);

        string SaveAlbumSearch(SaveAlbumSearch_Request request);


    }
}
