/*
 * Drives track uploads. UploadTrackStart and UploadTrackEnd hand a StreamFileInfo to the base
 * Post, and SaveChunk posts a ChunkFileUploadModel. UploadTrackFailed reports an error type and
 * message as URL parameters along with the token and file name.
 */
using System;
using Syvolio.Privelix.Client.Interfaces;
using Syvolio.Privelix.Client.Interfaces.Models;
using Syvolio.HomeDJ.ServiceModel;
 
namespace Syvolio.Privelix.RestClients
{
    class UploadControllerClient : ControllerClientBase<IUploadController>,
        Syvolio.Privelix.Client.Interfaces.IUploadController
    {
        /// <summary>
        /// Only the start call returns a structured FileUploadResponse2; the end call returns a
        /// plain string.
        /// </summary>
        FileUploadResponse2 Syvolio.Privelix.Client.Interfaces.IUploadController.UploadTrackStart(StreamFileInfo fileInfo)
        {
            return
                base.Post<FileUploadResponse2>(System.Reflection.MethodInfo.GetCurrentMethod(), fileInfo);
        }

        string Syvolio.Privelix.Client.Interfaces.IUploadController.UploadTrackEnd(StreamFileInfo fileInfo)
        {
            return
                base.Post<string>(System.Reflection.MethodInfo.GetCurrentMethod(), fileInfo);
        }

        /// <summary>
        /// The error type and message both go out as URL parameters, so their full text travels on
        /// the request.
        /// </summary>
        string Syvolio.Privelix.Client.Interfaces.IUploadController.UploadTrackFailed(Guid token, string fileName, string errorType, string errorMessage)
        {
            return
                base.Get<string>(System.Reflection.MethodInfo.GetCurrentMethod(),
                    new UrlParameter("token", token),
                    new UrlParameter("fileName", fileName),
                    new UrlParameter("errorType", errorType),
                    new UrlParameter("errorMessage", errorMessage));
        }

        /// <summary>
        /// Returns the long that the base deserializes from the reply.
        /// </summary>
        long Syvolio.Privelix.Client.Interfaces.IUploadController.SaveChunk(ChunkFileUploadModel chunk)
        {
            return base.Post<long>(System.Reflection.MethodInfo.GetCurrentMethod(), chunk);
        }

    }
}
