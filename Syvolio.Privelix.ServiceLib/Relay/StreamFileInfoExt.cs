using System;
using Syvolio.HomeDJ.Client.Shared;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.Privelix.Client.Interfaces;

namespace Syvolio.Privelix.ServiceLib.Relay
{
    /// <summary>Tells the central server's upload controller where a track upload stands.</summary>
    public static class StreamFileInfoExt
    {
        /// <summary>Announces the upload; the reply holds the position to resume from and the TCP upload port.</summary>
        public static FileUploadResponse2 UploadStart(this StreamFileInfo fileInfo)
        {
            using (var api = new WebApiClient<IUploadController>())
            {
                var response = api.Api.UploadTrackStart(fileInfo);
                if (!string.IsNullOrEmpty(response.ErrorMessage))
                    throw new InvalidOperationException(response.ErrorMessage);
                return response;
            }
        }

        public static void UploadEnd(this StreamFileInfo fileInfo)
        {
            HSrvClient.UploadTrackEnd(fileInfo);
        }

        public static void UploadFailed(this StreamFileInfo fileInfo)
        {
            using (var api = new WebApiClient<IUploadController>())
            {
                api.Api.UploadTrackFailed(Guid.Parse(fileInfo.Token), fileInfo.OutFile, fileInfo.ErrorType, fileInfo.ErrorMessage);
            }
        }
    }
}
