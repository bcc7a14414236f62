/*
 * Declares the playlist service contract that CoreWCF exposes over HTTP, and every operation in it
 * returns JSON. The first group takes a token and reads or writes playlist data, mostly through
 * GET query strings; save, rename and delete instead take a JSON string body. The mobile region
 * builds play queues and pages lists and items by offset and limit. The server-to-mobile region
 * takes one request object per POST as the bare body. Query variables in each UriTemplate bind to
 * the parameter of the same name, so renaming a parameter without also renaming its template
 * variable breaks the route.
 */
using System;
using System.ServiceModel;
using CoreWCF.Web;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.HomeDJ.ServiceModel.Mobile;
namespace Syvolio.HomeDJ.Interfaces
{
    [ServiceContract]
    public interface IPlaylistService
    {
        /// <summary>
        /// WebInvoke with Method GET behaves like WebGet. Wrapped body style places the result
        /// inside a JSON object member named after the operation, such as
        /// GetLastModifiedDateResult, rather than returning the bare value.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/GetLastModifiedDate?t={token}", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped, Method = "GET")]
        ServiceCallResult<long> GetLastModifiedDate(string token);

        [OperationContract]
        [WebInvoke(UriTemplate = "/GetCount?t={token}", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped, Method = "GET")]
        ServiceCallResult<int> GetCount(string token);

        /// <summary>
        /// Paging comes from the query string as offset and limit. Both are int, so a non-numeric
        /// value fails query-string conversion before the method is called.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/GetPlaylistList?t={token}&o={offset}&l={limit}", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped, Method = "GET")]
        ServiceCallResult<Playlist[]> GetPlaylistList(string token, int offset, int limit);

        /// <summary>
        /// All sixteen header fields travel as query variables over GET, so the whole header must
        /// fit in the URL and the name must be URL-encoded by the caller. Bool values bind from the
        /// text true or false, and the long and int values from their decimal text.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/SendPlaylistHead?t={token}&n={name}&tp={type}&is={isShuffled}&ig={isGapless}&sid={seedId}&st={seedType}&cd={createDate}&md={modifyDate}&pd={playDate}&pc={playCount}&ms={mixStyle}&mv={mixVariety}&mg={mixGenre}&mra={mixRepeatArtist}&tmp={isTemp}", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped, Method = "GET")]
        ServiceCallResult<int> SendPlaylistHead(string token, string name, int type, bool isShuffled, bool isGapless, long seedId, int seedType, long createDate, long modifyDate, long playDate,
                                                int playCount, int mixStyle, int mixVariety, bool mixGenre, int mixRepeatArtist, bool isTemp);

        /// <summary>
        /// With Wrapped request style and JSON request format, the POST body is a JSON object whose
        /// member named dto holds the string. Unlike the reads above, which return a
        /// ServiceCallResult, this operation returns a plain string.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/SavePlaylist", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, Method = "POST")]
        string SavePlaylist(string dto);

        /// <summary>
        /// The body has the same shape as SavePlaylist: a JSON object with a dto string member.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/RenamePlaylist", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, Method = "POST")]
        string RenamePlaylist(string dto);

        [OperationContract]
        [WebInvoke(UriTemplate = "/DeletePlaylist", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, Method = "POST")]
        string DeletePlaylist(string dto);

        #region Mobile Support

        /// <summary>
        /// WebGet accepts only GET. Here orderBy binds from the sort query text into an
        /// OrderByEnum, while the CreateQueueBy operations below take sort as a plain string.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/GetList?t={token}&type={type}&o={offset}&l={limit}&sort={orderBy}&s={search}&id={playlistId}&fav={favOnly}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        PlaylistResponse GetList(string token, int type, int offset, int limit, OrderByEnum orderBy, string search, long playlistId, bool favOnly);

        /// <summary>
        /// requestId must parse as a Guid, and deviceId is free text. Offset and limit page the
        /// returned items, and shuffle binds as a bool.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/GetQueue?t={token}&d={deviceId}&r={requestId}&o={offset}&l={limit}&s={shuffle}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        PlaylistItemResponse GetQueue(string token, string deviceId, Guid requestId, int offset, int limit, bool shuffle);

        [OperationContract]
        [WebGet(UriTemplate = "/GetItems?t={token}&id={playlistId}&o={offset}&l={limit}&fav={favOnly}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        PlaylistItemResponse GetItems(string token, long playlistId, int offset, int limit, bool favOnly);


        /// <summary>
        /// The album, artist, genre and folder variants share one shape. Each takes a token, a
        /// device id, an int id under the query name id, a Guid request id and a sort string, and
        /// each returns a plain string.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/CreateQueueByAlbum?t={token}&d={deviceId}&id={albumId}&r={requestId}&sort={orderBy}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        string CreateQueueByAlbum(string token, string deviceId, int albumId, Guid requestId, string orderBy);

        [OperationContract]
        [WebGet(UriTemplate = "/CreateQueueByArtist?t={token}&d={deviceId}&id={artistId}&r={requestId}&sort={orderBy}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        string CreateQueueByArtist(string token, string deviceId, int artistId, Guid requestId, string orderBy);

        [OperationContract]
        [WebGet(UriTemplate = "/CreateQueueByGenre?t={token}&d={deviceId}&id={genreId}&r={requestId}&sort={orderBy}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        string CreateQueueByGenre(string token, string deviceId, int genreId, Guid requestId, string orderBy);

        [OperationContract]
        [WebGet(UriTemplate = "/CreateQueueByFolder?t={token}&d={deviceId}&id={folderId}&r={requestId}&sort={orderBy}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        string CreateQueueByFolder(string token, string deviceId, int folderId, Guid requestId, string orderBy);

        /// <summary>
        /// Unlike the other CreateQueue routes, this one takes no id and no sort.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/CreateQueueAll?t={token}&d={deviceId}&r={requestId}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        string CreateQueueAll(string token, string deviceId, Guid requestId);

        [OperationContract]
        [WebGet(UriTemplate = "/UpdatePlayCount?t={token}&id={playlistId}&n={name}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        string UpdatePlayCount(string token, long playlistId, string name);

        #endregion

        #region server to mobile

        /// <summary>
        /// Bare body style makes the request object the entire POST body, not wrapped in a member,
        /// and WCF allows only one body parameter in this style. The reply is a plain string.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/PlaylistSyncStarted", Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        string PlaylistSyncStarted(PlaylistSyncStartRequest request);

        [OperationContract]
        [WebInvoke(UriTemplate = "/SavePlaylistHeader", Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        string SavePlaylistHeader(PlaylistHeaderRequest request);

        [OperationContract]
        [WebInvoke(UriTemplate = "/AddPlaylistDetails", Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        string AddPlaylistDetails(PlaylistDetailRequest request);

        /// <summary>
        /// CommitPlaylist, GetDates and GetHeader return typed response objects, while the other
        /// POSTs in this region return a string.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/CommitPlaylist", Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        CommitPlaylistResponse CommitPlaylist(CommitPlaylistRequest request);

        [OperationContract]
        [WebInvoke(UriTemplate = "/GetDates", Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        PlaylistDatesResponse GetDates(PlaylistDatesRequest request);

        [OperationContract]
        [WebInvoke(UriTemplate = "/GetHeader", Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        PlaylistHeaderResponse GetHeader(PlaylistRequest request);

        /// <summary>
        /// This operation takes the same PlaylistRequest type as GetHeader.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/DeleteServerPlaylist", Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        string DeleteServerPlaylist(PlaylistRequest request);

        [OperationContract]
        [WebInvoke(UriTemplate = "/UpdateStatus", Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        string UpdateStatus(PlaylistUpdateStatusRequest request);

        #endregion
    }
}
