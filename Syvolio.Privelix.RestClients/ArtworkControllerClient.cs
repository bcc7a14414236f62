/*
 * Fetches artwork as an in-memory stream: the request goes through the shared controller-client
 * base, and the response is copied into a MemoryStream so the caller gets a seekable stream
 * starting at position zero.
 */
using System;
using System.IO;
using Syvolio.Privelix.Client.Interfaces;

namespace Syvolio.Privelix.RestClients
{
    class ArtworkControllerClient : ControllerClientBase<IArtworkController>,
        Syvolio.Privelix.Client.Interfaces.IArtworkController
    {
        MemoryStream Syvolio.Privelix.Client.Interfaces.IArtworkController.GetArtworkCreative(Guid token, string artist, string album, string name)
        {
            // Any exception is swallowed, so callers get null both when no stream comes back and
            // when the request fails.
            try
            {
                Stream stream = GetStream(System.Reflection.MethodInfo.GetCurrentMethod(), new UrlParameter("token", token), new UrlParameter("artist", artist), new UrlParameter("album", album), new UrlParameter("name", name));
                if (stream != null)
                {
                    MemoryStream memoryStream = new MemoryStream();
                    stream.CopyTo(memoryStream);
                    // Without rewinding, the caller would start reading at the end and get no
                    // bytes.
                    memoryStream.Position = 0;
                    return memoryStream;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
