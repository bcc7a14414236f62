/*
 * Declares the HTTP GET surface of the authentication service. CoreWCF's web behavior matches each
 * request path against a UriTemplate and converts the named query values to the parameter types.
 * It then serializes the return value as JSON, or writes Stream results as raw bytes. Wrapped
 * operations put the result inside a JSON object whose member is the operation name followed by
 * Result, while Bare operations send the value alone, so clients must read each shape differently.
 * Most calls carry a token in the t parameter, as a string in most operations and a Guid in a few.
 */
using System.IO;
using System.ServiceModel;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.HomeDJ.ServiceModel.Mobile;
using CoreWCF.Web;

namespace Syvolio.HomeDJ.Interfaces;

[ServiceContract]
public interface IAuthService
{
    /// <summary>
    /// Bare with JSON sends the boolean as plain true or false rather than inside a wrapper object,
    /// and enc arrives as the URL-decoded query value.
    /// </summary>
    [OperationContract]
    [WebGet(UriTemplate = "/ClientHeartbeat?s={enc}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
    bool ClientHeartbeat(string enc);

    /// <summary>
    /// Unlike most templates here this one has no leading slash. port binds to an int, so
    /// non-numeric text fails conversion before the implementation runs.
    /// </summary>
    [OperationContract]
    [WebGet(UriTemplate = "CheckConnection?t={token}&ip={ip}&port={port}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    ServiceCallResult<int> CheckConnection(string token, string ip, int port);

    /// <summary>
    /// clientId must parse as an int and db as bool text such as true or false, or the request is
    /// rejected during query conversion.
    /// </summary>
    [OperationContract]
    [WebGet(UriTemplate = "/TestDbUpload?id={clientId}&db={db}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    string TestDbUpload(int clientId, bool db);

    [OperationContract]
    [WebGet(UriTemplate = "/TC", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    string TestConnection();

    /// <summary>
    /// No ResponseFormat is set because a Stream result is written to the body as raw bytes, and
    /// WCF closes the stream once it has been sent.
    /// </summary>
    [OperationContract]
    [WebGet(UriTemplate = "/DownloadUpdate?ip={ip}&version={version}", BodyStyle = WebMessageBodyStyle.Bare)]
    Stream DownloadUpdate(string ip, string version);

    /// <summary>
    /// Login takes one opaque t value rather than separate credential fields and returns a Token
    /// object inside the JSON wrapper.
    /// </summary>
    [OperationContract]
    [WebGet(UriTemplate = "/Login?t={str}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    Token Login(string str);

    [OperationContract]
    [WebGet(UriTemplate = "/Register?e={email}&s={str}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    string Register(string email, string str);

    [OperationContract]
    [WebGet(UriTemplate = "/CheckUserName?s={str}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    int CheckUserName(string str);

    /// <summary>
    /// reg must parse as a Guid, and a malformed value fails in query conversion so the method is
    /// never called. Download and Confirm both answer with raw streams, not JSON.
    /// </summary>
    [OperationContract]
    [WebGet(UriTemplate = "/Download?reg={reg}", BodyStyle = WebMessageBodyStyle.Bare)]
    Stream Download(System.Guid reg);

    [OperationContract]
    [WebGet(UriTemplate = "/Confirm?reg={reg}", BodyStyle = WebMessageBodyStyle.Bare)]
    Stream Confirm(System.Guid reg);

    /// <summary>
    /// startPos must parse as an int, and the data comes back as a raw stream rather than a JSON
    /// object.
    /// </summary>
    [OperationContract]
    [WebGet(UriTemplate = "/GetSyncData?t={token}&s={startPos}", BodyStyle = WebMessageBodyStyle.Bare)]
    Stream GetSyncData(string token, int startPos);

    /// <summary>
    /// The four count operations share one shape: a string token in, an int out inside the JSON
    /// wrapper.
    /// </summary>
    [OperationContract]
    [WebGet(UriTemplate = "/GetTrackCount?t={token}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    int GetTrackCount(string token);

    [OperationContract]
    [WebGet(UriTemplate = "/GetGenreCount?t={token}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    int GetGenreCount(string token);

    [OperationContract]
    [WebGet(UriTemplate = "/GetAlbumCount?t={token}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    int GetAlbumCount(string token);

    [OperationContract]
    [WebGet(UriTemplate = "/GetArtistCount?t={token}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    int GetArtistCount(string token);


    /// <summary>
    /// searchPattern is the URL-decoded value of s, so clients must escape characters such as &amp;
    /// or # that would otherwise end the value early.
    /// </summary>
    [OperationContract]
    [WebGet(UriTemplate = "/SearchCounts?t={token}&s={searchPattern}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    SearchCountsItem[] SearchCounts(string token, string searchPattern);

    [OperationContract]
    [WebGet(UriTemplate = "/SearchAutoComplete?t={token}&s={searchPattern}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    AutoCompleteItem[] SearchAutoComplete(string token, string searchPattern);


    [OperationContract]
    [WebGet(UriTemplate = "/GetCacheID?t={token}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    string GetCacheID(string token);

    /// <summary>
    /// The track list travels as one string, trackIds, because a query template binds one value per
    /// variable. style, variety, size and rejectsize must parse as ints and mixGenre as a bool, and
    /// any malformed value rejects the whole request.
    /// </summary>
    [OperationContract]
    [WebGet(UriTemplate = "/CreateMix?t={token}&id={trackIds}&s={style}&v={variety}&g={mixGenre}&size={size}&rs={rejectsize}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    MixResponse CreateMix(string token, string trackIds, int style, int variety, bool mixGenre, int size, int rejectsize);

    /// <summary>
    /// id binds to a long, so values beyond the int range are accepted, while entity stays a free
    /// string.
    /// </summary>
    [OperationContract]
    [WebGet(UriTemplate = "/UpdateLastUsed?t={token}&id={id}&e={entity}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    string UpdateLastUsed(string token, long id, string entity);

    [OperationContract]
    [WebGet(UriTemplate = "/UpdatePlayCount?t={token}&id={id}&e={entity}&d={deviceId}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    string UpdatePlayCount(string token, long id, string entity, string deviceId);

    [OperationContract]
    [WebGet(UriTemplate = "/GetRandomSongs?t={token}&c={count}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    RandomTrackInfo[] GetRandomSongs(string token, int count);


    /// <summary>
    /// The default of 0 for version applies only to C# code calling through this interface. An HTTP
    /// caller's value comes from the version query parameter.
    /// </summary>
    [OperationContract]
    [WebGet(UriTemplate = "/GetBaseUri?t={token}&gip={gatewayIp}&ip={deviceIp}&version={version}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    ServiceCallResult<string> GetBaseUri(string token, string gatewayIp, string deviceIp, int version = 0);

    [OperationContract]
    [WebGet(UriTemplate = "/ValidateUrl?t={token}&url={url}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    bool ValidateUrl(string token, string url);

    /// <summary>
    /// Unlike its neighbours this operation answers in XML, so the wrapped string arrives inside
    /// XML elements rather than a JSON object.
    /// </summary>
    [OperationContract]
    [WebGet(UriTemplate = "/IP", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
    string IP();

    [OperationContract]
    [WebGet(UriTemplate = "/CE?t={str}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    int CheckEvaluationPeriod(string str);

    /// <summary>
    /// token is a Guid here, while most operations above take it as a string, and the Bare JSON
    /// result is a plain number.
    /// </summary>
    [OperationContract]
    [WebGet(UriTemplate = "/GetApiLevel?t={token}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
    int GetApiLevel(System.Guid token);

    [OperationContract]
    [WebGet(UriTemplate = "/DevPrefs?d={deviceId}&o={os}&m={model}&s={str}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
    string DevPrefs(string deviceId, string os, string model, string str);

    [OperationContract]
    [WebGet(UriTemplate = "/GetAnnouncement?d={deviceId}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
    Announcement GetAnnouncement(string deviceId);

    [OperationContract]
    [WebGet(UriTemplate = "/AnnouncementRead?a={enc}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
    bool AnnouncementRead(string enc);

    [OperationContract]
    [WebGet(UriTemplate = "GetSettingValue?key={key}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    string GetSettingValue(string key);

    /// <summary>
    /// gas is matched as a literal path with no query values, and, like GetSettingValue above, it
    /// has no leading slash.
    /// </summary>
    [OperationContract]
    [WebGet(UriTemplate = "gas", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    string GetAllSettings();

    /// <summary>
    /// CreateInvite pairs a Guid token with an opaque enc string, while RegisterInvite takes only
    /// an enc value under the t key.
    /// </summary>
    [OperationContract]
    [WebGet(UriTemplate = "/CreateInvite?t={token}&s={enc}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    string CreateInvite(System.Guid token, string enc);

    [OperationContract]
    [WebGet(UriTemplate = "/RegisterInvite?t={enc}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    string RegisterInvite(string enc);

    [OperationContract]
    [WebGet(UriTemplate = "/Test404", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    string Test404();

    [OperationContract]
    [WebGet(UriTemplate = "/Test403", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    string Test403();

    [OperationContract]
    [WebGet(UriTemplate = "/CheckServerVersion?t={token}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    string CheckServerVersion(System.Guid token);


    /// <summary>
    /// Question, answer and password values travel as GET query parameters, so the client must
    /// URL-escape each one.
    /// </summary>
    [OperationContract]
    [WebGet(UriTemplate = "SetQuestion?t={token}&u={user}&q={question}&a={answer}&e={enc}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    string SetQuestion(string token, string user, string question, string answer, string enc);


    [OperationContract]
    [WebGet(UriTemplate = "ChangePassword?t={token}&u={user}&o={old}&n={newP}&e={enc}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    string ChangePassword(string token, string user, string old, string newP, string enc);


    /// <summary>
    /// RecoverPassword, GetQuestion and ValidateUserAndGenToken take no token parameter, so a
    /// caller can reach them without one.
    /// </summary>
    [OperationContract]
    [WebGet(UriTemplate = "RecoverPassword?u={user}&q={question}&a={answer}&e={enc}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    string RecoverPassword(string user, string question, string answer, string enc);


    [OperationContract]
    [WebGet(UriTemplate = "HasQuestion?t={token}&u={user}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    bool HasQuestion(string token, string user);


    [OperationContract]
    [WebGet(UriTemplate = "GetQuestion?u={user}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    string GetQuestion(string user);


    [OperationContract]
    [WebGet(UriTemplate = "ValidateUserAndGenToken?u={user}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    string ValidateUserAndGenToken(string user);
}
