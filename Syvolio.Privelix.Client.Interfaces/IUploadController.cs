/*
 * Declares track upload calls: start and end, each described by StreamFileInfo, plus a failure
 * report by token and file name. SaveChunk stores one ChunkFileUploadModel and returns a long.
 */
using System;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.Privelix.Client.Interfaces.Models;

namespace Syvolio.Privelix.Client.Interfaces
{
    public interface IUploadController
    {
        FileUploadResponse2 UploadTrackStart(StreamFileInfo fileInfo);

        string UploadTrackEnd(StreamFileInfo fileInfo);

        string UploadTrackFailed(Guid token, string fileName, string errorType, string errorMessage);

        long SaveChunk(ChunkFileUploadModel chunk);


    }
}
