/*
 * Declares a call that returns a track's artwork as an in-memory stream, located by token, artist,
 * album and name.
 */
using System;
using System.IO;

namespace Syvolio.Privelix.Client.Interfaces
{
    public interface IArtworkController
    {
        MemoryStream GetArtworkCreative(Guid token, string artist, string album, string name);
    }
}
