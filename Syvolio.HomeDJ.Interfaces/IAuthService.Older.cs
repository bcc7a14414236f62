/*
 * Declares the account, library-count, search, mix and connection operations of a CoreWCF web
 * service. Operations with a UriTemplate take the named path or query variables from the URL, and
 * other parameters come from the request body; WebInvoke without Method means POST. Each invoker
 * casts the service instance to this interface, fills parameters by position, and is registered
 * under a signature string that must match the method's declared types.
 */
using System;
using System.IO;
using System.ServiceModel;
using CoreWCF.Web;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.HomeDJ.ServiceModel.Mobile;

namespace Syvolio.HomeDJ.Interfaces;

[ServiceContract]
public interface IAuthService
{
    /// <summary>
    /// Only HammerTime is in the query; Step, the one remaining parameter, is read as the bare
    /// request body.
    /// </summary>
    [OperationContract]
    [WebInvoke(UriTemplate = "/dbUploadTest?HammerTime={HammerTime}", BodyStyle = WebMessageBodyStyle.Bare)]
    string TestDbUpload(int Step, bool HammerTime);


    [OperationContract]
    [WebInvoke(UriTemplate = "/connectionTest")]
    string TestConnection();

    /// <summary>
    /// With no UriTemplate the route defaults to the operation name, here DownloadUpdate.
    /// </summary>
    [OperationContract]
    [WebInvoke]
    Stream DownloadUpdate(string thumbList, string platformName);

    [OperationContract]
    [WebInvoke(UriTemplate = "/register", Method = "POST")]
    string Register(string username, string name);

    /// <summary>
    /// A key absent from the request arrives as Guid.Empty, since the invoker replaces a null input
    /// with default(Guid).
    /// </summary>
    [OperationContract]
    [WebInvoke(UriTemplate = "/download")]
    Stream Download(Guid streamKey);

    [OperationContract]
    [WebInvoke]
    Stream Confirm(Guid confirmKey);

    [OperationContract]
    [WebInvoke]
    Stream GetSyncData(string thumbList, int knownVersion);

    /// <summary>
    /// username arrives as the bare request body and the int result is written unwrapped.
    /// </summary>
    [OperationContract]
    [WebInvoke(BodyStyle = WebMessageBodyStyle.Bare)]
    int GetTrackCount(string username);

    [OperationContract]
    [WebInvoke(BodyStyle = WebMessageBodyStyle.Bare)]
    int GetGenreCount(string username);

    [OperationContract]
    [WebInvoke(BodyStyle = WebMessageBodyStyle.Bare)]
    int GetAlbumCount(string username);

    [OperationContract]
    [WebInvoke(BodyStyle = WebMessageBodyStyle.Bare)]
    int GetArtistCount(string username);

    /// <summary>
    /// pattern is a path segment, so it must stay a string; username is not in the template and
    /// comes from the body.
    /// </summary>
    [OperationContract]
    [WebInvoke(UriTemplate = "/search/{pattern}", BodyStyle = WebMessageBodyStyle.Bare)]
    SearchCountsItem[] SearchCounts(string username, string pattern);

    [OperationContract]
    [WebInvoke(UriTemplate = "/autocomplete/{query}", BodyStyle = WebMessageBodyStyle.Bare)]
    AutoCompleteItem[] SearchAutoComplete(string username, string query);

    [OperationContract]
    [WebInvoke]
    string GetCacheID(string username);

    /// <summary>
    /// Seven query values map by name to these parameters; the invoker turns a missing int or bool
    /// into 0 or false.
    /// </summary>
    [OperationContract]
    [WebInvoke(Method = "GET", UriTemplate = "/mixRequest?username={username}&key={key}&seedID={seedID}&count={count}&invertMatch={invertMatch}&genreCount={genreCount}&artistCount={artistCount}", ResponseFormat = WebMessageFormat.Json,
        RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    MixResponse CreateMix(string username, string key, int seedID, int count, bool invertMatch,
        int genreCount, int artistCount);

    [OperationContract]
    [WebInvoke]
    string UpdateLastUsed(string username, long token, string clientName);

    [OperationContract]
    [WebInvoke]
    string UpdatePlayCount(string username, long trackServiceID, string deviceName, string userAgent);

    /// <summary>
    /// This two-argument GetRandomSongs is registered under its own signature string, separate from
    /// the artist contract's three-argument version.
    /// </summary>
    [OperationContract]
    [WebInvoke(Method = "GET", UriTemplate = "/random?username={username}&numTracks={numTracks}")]
    RandomTrackInfo[] GetRandomSongs(string username, int numTracks);

    [OperationContract]
    [WebInvoke(UriTemplate = "/baseUri", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    ServiceCallResult<string> GetBaseUri(string deviceId, string deviceName, string appVersion, int runFlags);

    [OperationContract]
    [WebInvoke(UriTemplate = "/validateUrl", ResponseFormat = WebMessageFormat.Json,
        RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    bool ValidateUrl(string deviceId, string deviceName);

    [OperationContract]
    [WebInvoke(UriTemplate = "/clientHeartbeat/{username}")]
    bool ClientHeartbeat(string username);

    /// <summary>
    /// The -1 default for serverVersion does not reach the invoker; a null third input becomes 0
    /// there.
    /// </summary>
    [OperationContract]
    [WebInvoke(Method = "GET", UriTemplate = "/checkConnection?username={username}&cacheID={cacheID}&serverVersion={serverVersion}", ResponseFormat = WebMessageFormat.Json,
        RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    ServiceCallResult<int> CheckConnection(string username, string cacheID, int serverVersion = -1);

    [OperationContract]
    [WebInvoke(Method = "GET", UriTemplate = "/login/{username}", ResponseFormat = WebMessageFormat.Json,
        RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    Token Login(string username);

    /// <summary>
    /// Takes no parameters, so its invoker allocates an empty input array.
    /// </summary>
    [OperationContract]
    [WebInvoke(Method = "GET", UriTemplate = "/IP")]
    string IP();

    [OperationContract]
    [WebInvoke(Method = "GET", UriTemplate = "/checkUserName?username={username}", ResponseFormat = WebMessageFormat.Json,
        RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    int CheckUserName(string username);
}
