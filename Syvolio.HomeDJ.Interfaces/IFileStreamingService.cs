/*
 * Declares file transfer operations that take a FileUploadRequest and, unlike the web contracts
 * beside it, have no URI templates. GetLastError and GetLength look up results by a Guid request
 * id.
 */
using System.ServiceModel;
using Syvolio.HomeDJ.ServiceModel.FileUploadContracts;

namespace Syvolio.HomeDJ.Interfaces;

[ServiceContract]
public interface IFileStreamingService
{
    [OperationContract]
    void StreamSong(FileUploadRequest request);

    [OperationContract]
    void UploadFile(FileUploadRequest request);

    [OperationContract]
    void UploadArtwork(FileUploadRequest request);

    [OperationContract]
    FileUploadResponse GetLastError(System.Guid requestId);

    [OperationContract]
    void Test(FileUploadRequest request);

    [OperationContract]
    long GetLength(System.Guid requestId);
}
