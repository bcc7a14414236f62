/*
 * Declares the upload and track-streaming contract, in which every route is a POST. Operations
 * that take a Stream use Bare body style, so the raw request body reaches the method unparsed, and
 * WCF requires that Stream to be the only parameter. UploadTrackStart, its numbered variants,
 * UploadTrackEnd and UploadTrackFailed instead receive parsed arguments in wrapped JSON. GetTracks
 * returns a Stream that is written straight out as the response body.
 */
using System;
using System.ServiceModel;
using CoreWCF.Web;
using Syvolio.HomeDJ.ServiceModel;
using System.IO;

namespace Syvolio.HomeDJ.Interfaces
{
    [ServiceContract]
    public interface IStreamingService
    {
        [OperationContract]
        [WebInvoke(UriTemplate = "/UNTI", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare, Method = "POST")]
        string UploadNewTrackInfo(System.IO.Stream stream);

        [OperationContract]
        [WebInvoke(UriTemplate = "/UTI2", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare, Method = "POST")]
        string UploadTrackInfo2(System.IO.Stream stream);

        [OperationContract]
        [WebInvoke(UriTemplate = "/UTI", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare, Method = "POST")]
        string UploadTrackInfo(System.IO.Stream stream);

        [OperationContract]
        [WebInvoke(UriTemplate = "/UA", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare, Method = "POST")]
        string UploadArtwork(System.IO.Stream stream);

        [OperationContract]
        [WebInvoke(UriTemplate = "/UTD", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare, Method = "POST")]
        FileUploadResponse UploadTrack(Stream stream);

        [OperationContract]
        [WebInvoke(UriTemplate = "/UPF", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare, Method = "POST")]
        FileUploadResponse UploadFile(Stream stream);

        /// <summary>
        /// There are three start routes, /UTS, /UTS2 and /UTS3, and all of them take a
        /// StreamFileInfo. The first returns FileUploadResponse, and the other two return
        /// FileUploadResponse2.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/UTS", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped, Method = "POST")]
        FileUploadResponse UploadTrackStart(StreamFileInfo fileInfo);

        [OperationContract]
        [WebInvoke(UriTemplate = "/UTS2", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped, Method = "POST")]
        FileUploadResponse2 UploadTrackStart2(StreamFileInfo fileInfo);

        [OperationContract]
        [WebInvoke(UriTemplate = "/UTE", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped, Method = "POST")]
        string UploadTrackEnd(StreamFileInfo fileInfo);

        /// <summary>
        /// Wrapped JSON request style means the body is a single object whose members are token,
        /// fileName, errorType and errorMessage.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/UTF", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped, Method = "POST")]
        string UploadTrackFailed(string token, string fileName, string errorType, string errorMessage);

        [OperationContract]
        [WebInvoke(UriTemplate = "/UTS3", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped, Method = "POST")]
        FileUploadResponse2 UploadTrackStart3(StreamFileInfo fileInfo);



        /// <summary>
        /// This route sets no ResponseFormat, and returning a Stream sends its bytes as the raw
        /// response. Under Bare style, the userName string is the entire request body.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/G", BodyStyle = WebMessageBodyStyle.Bare, Method = "POST")]
        System.IO.Stream GetTracks(string userName);
    }
}
