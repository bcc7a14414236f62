/*
 * Declares the HTTP contract of a music library service: every operation is a CoreWCF GET endpoint
 * whose query-string values bind by name to method parameters and whose result is serialized as
 * JSON. Each call carries a token in the "t" query value, as a Guid in some operations and as a
 * raw string in others. Paged list operations take offset "o" and limit "l"; several filter to
 * favourites with "fav" and order with "sort". Synchronous and Task-returning operations sit side
 * by side in the same contract.
 */
using CoreWCF.Web;
using System.ServiceModel;
using System;
using System.Threading.Tasks;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.HomeDJ.ServiceModel.Mobile;

namespace Syvolio.HomeDJ.Interfaces
{
    /// <summary>
    /// Clients reach these operations by path under the service's base address; since UriTemplate
    /// binds query variables by name, a parameter's position in a signature need not match its
    /// position in the template.
    /// </summary>
    [ServiceContract]
    public interface ITrackService
    {
        /// <summary>
        /// When the implementation is invoked directly from C#, cutoffDays falls back to 7 if
        /// omitted; the sort value is converted from the query string to OrderByEnum before the
        /// call.
        /// </summary>
        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetList?t={token}&o={offset}&l={limit}&sort={orderBy}&fav={favOnly}&d={cutoffDays}")]
        Task<TrackResponse> GetListAsync(Guid token, int offset, int limit, OrderByEnum orderBy, bool favOnly, int cutoffDays = 7);

        /// <summary>
        /// Combines an artist filter with free-text search "s" in one paged query, unlike
        /// SearchAsync, which searches the whole library.
        /// </summary>
        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetListByArtist?t={token}&o={offset}&l={limit}&a={artistId}&s={searchText}&sort={orderBy}&fav={favOnly}")]
        Task<TrackResponse> GetListByArtistAsync(Guid token, int offset, int limit, int artistId, string searchText, OrderByEnum orderBy, bool favOnly);

        /// <summary>
        /// Returns an album's tracks without offset or limit; "dn" narrows the result to one disc
        /// number.
        /// </summary>
        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetListByAlbum?t={token}&a={albumId}&sort={orderBy}&fav={favOnly}&dn={diskNum}")]
        Task<TrackResponse> GetListByAlbumAsync(Guid token, int albumId, OrderByEnum orderBy, bool favOnly, int diskNum);

        /// <summary>
        /// Paged counterpart of GetListByAlbumAsync: albumId is declared before offset and limit
        /// here, yet binding still works because values are matched by name, e.g.
        /// "/GetListByAlbum2?...&amp;o=20&amp;l=10&amp;a=5" sets albumId to 5, offset to 20 and
        /// limit to 10.
        /// </summary>
        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetListByAlbum2?t={token}&o={offset}&l={limit}&a={albumId}&sort={orderBy}&fav={favOnly}&dn={diskNum}")]
        Task<TrackResponse> GetListByAlbum2Async(Guid token, int albumId, int offset, int limit, OrderByEnum orderBy, bool favOnly, int diskNum);

        /// <summary>
        /// Takes the token as a string rather than a Guid, so any text reaches the implementation
        /// without Guid parsing at binding time.
        /// </summary>
        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetListByGenre?t={token}&o={offset}&l={limit}&g={genreId}&sort={orderBy}&fav={favOnly}")]
        TrackResponse GetListByGenre(string token, int genreId, int offset, int limit, OrderByEnum orderBy, bool favOnly);

        /// <summary>
        /// Genre groups are keyed by a long id, while single genres use an int id.
        /// </summary>
        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetListByGenreGroup?t={token}&o={offset}&l={limit}&g={genreGroupId}&s={searchText}&sort={orderBy}")]
        TrackResponse GetListByGenreGroup(string token, long genreGroupId, int offset, int limit, string searchText, OrderByEnum orderBy);

        /// <summary>
        /// Full-text track search with the same paging, sort and favourites options as the list
        /// operations.
        /// </summary>
        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/Search?t={token}&o={offset}&l={limit}&s={search}&sort={orderBy}&fav={favOnly}")]
        Task<TrackResponse> SearchAsync(Guid token, int offset, int limit, string search, OrderByEnum orderBy, bool favOnly);

        /// <summary>
        /// Single-track lookup by its long id; GetFullInfo returns a FullTrackInfoResponse for the
        /// same id.
        /// </summary>
        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/Get?t={token}&id={id}")]
        TrackResponse Get(string token, long id);

        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetFullInfo?t={token}&id={id}")]
        FullTrackInfoResponse GetFullInfo(string token, long id);

        /// <summary>
        /// Returns an array of count items for a search pattern, while SearchAutoComplete returns
        /// suggestion items for the same inputs.
        /// </summary>
        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/SearchCounts?t={token}&s={searchPattern}&fav={favOnly}")]
        SearchCountsItem[] SearchCounts(string token, string searchPattern, bool favOnly);

        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/SearchAutoComplete?t={token}&s={searchPattern}&fav={favOnly}")]
        AutoCompleteItem[] SearchAutoComplete(string token, string searchPattern, bool favOnly);

        /// <summary>
        /// Track ids arrive as a single string in "id"; style, variety, size and rejectsize are
        /// passed through as integers to the implementation.
        /// </summary>
        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/CreateMix?t={token}&id={trackIds}&s={style}&v={variety}&g={mixGenre}&size={size}&rs={rejectsize}")]
        TrackResponse CreateMix(string token, string trackIds, int style, int variety, bool mixGenre, int size, int rejectsize);

        /// <summary>
        /// Extends CreateMix with a genre group id "ggid"; direct C# callers that omit it pass 0.
        /// </summary>
        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/CreateMix2?t={token}&id={trackIds}&s={style}&v={variety}&g={mixGenre}&size={size}&rs={rejectsize}&ggid={genreGroupId}")]
        Task<TrackResponse> CreateMix2(string token, string trackIds, int style, int variety, bool mixGenre, int size, int rejectsize, long genreGroupId = 0);

        /// <summary>
        /// Resolves a track id from artist, album and title strings and returns it as a bare long
        /// inside the wrapped JSON body.
        /// </summary>
        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetTrackIdByName?t={token}&ar={artist}&al={album}&n={title}")]
        long GetTrackIdByName(string token, string artist, string album, string title);

        /// <summary>
        /// Sort is a free string here, not OrderByEnum, so its value reaches the implementation
        /// unconverted.
        /// </summary>
        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetListByFolder?t={token}&o={offset}&l={limit}&f={folderId}&fav={favOnly}&s={sort}")]
        Task<TrackResponse> GetListByFolderAsync(Guid token, int offset, int limit, long folderId, bool favOnly, string sort);

        /// <summary>
        /// Paged folder listing with no favourites or sort options, unlike GetListByFolderAsync.
        /// </summary>
        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetListByFolderInAlbumOrder?t={token}&o={offset}&l={limit}&f={folderId}")]
        Task<TrackResponse> GetListByFolderInAlbumOrderAsync(Guid token, int offset, int limit, long folderId);

        /// <summary>
        /// Returns only a count for the same folder and favourites filter used by
        /// GetListByFolderAsync.
        /// </summary>
        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetFolderSongCount?t={token}&f={folderId}&fav={favOnly}")]
        Task<int> GetFolderSongCountAsync(Guid token, long folderId, bool favOnly);

        /// <summary>
        /// Shuffle operations take a "likes" flag instead of "fav"; this one pages through an
        /// artist's tracks.
        /// </summary>
        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/ShuffleByArtist?t={token}&o={offset}&l={limit}&a={artistId}&likes={likes}")]
        TrackResponse ShuffleByArtist(string token, int offset, int limit, int artistId, bool likes);

        /// <summary>
        /// Has no "likes" flag, unlike ShuffleByArtist.
        /// </summary>
        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/ShuffleByArtistAlbumOrder?t={token}&o={offset}&l={limit}&a={artistId}")]
        TrackResponse ShuffleByArtistAlbumOrder(string token, int offset, int limit, int artistId);

        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/ShuffleByGenre?t={token}&o={offset}&l={limit}&g={genreId}&likes={likes}")]
        TrackResponse ShuffleByGenre(string token, int offset, int limit, int genreId, bool likes);

        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/ShuffleByGenreGroup?t={token}&o={offset}&l={limit}&g={groupId}")]
        TrackResponse ShuffleByGenreGroup(string token, int offset, int limit, long groupId);

        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/ShuffleByFolder?t={token}&o={offset}&l={limit}&f={folderId}&likes={likes}")]
        TrackResponse ShuffleByFolder(string token, int offset, int limit, int folderId, bool likes);

        /// <summary>
        /// Returns a long value built from a search text rather than a track list;
        /// GenerateShuffleBySearchAlbum returns an int for the same inputs.
        /// </summary>
        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GenerateShuffleBySearchFolder?t={token}&s={searchText}&likes={likes}")]
        long GenerateShuffleBySearchFolder(string token, string searchText, bool likes);

        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GenerateShuffleBySearchAlbum?t={token}&s={searchText}&likes={likes}")]
        int GenerateShuffleBySearchAlbum(string token, string searchText, bool likes);

        /// <summary>
        /// The type "y" is a plain string and the seed "s" a long id, so the caller picks the
        /// shuffle kind by text.
        /// </summary>
        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetShuffleList?t={token}&o={offset}&l={limit}&y={type}&s={seedId}")]
        TrackResponse GetShuffleList(string token, int offset, int limit, string type, long seedId);

        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/ShuffleAll?t={token}&o={offset}&l={limit}&likes={likes}")]
        TrackResponse ShuffleAll(string token, int offset, int limit, bool likes);

        /// <summary>
        /// Entity type and id select which set of items the letters are drawn from, with "s" as the
        /// leading text and "fav" restricting to favourites.
        /// </summary>
        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetLetters?t={token}&s={startsWith}&et={entityType}&eid={entityId}&fav={favOnly}")]
        LetterResponse GetLetters(string token, string startsWith, int entityType, long entityId, bool favOnly);

        /// <summary>
        /// Rating returns a string result; RateSongs applies one rate value "v" to several ids
        /// passed as a single string.
        /// </summary>
        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/RateSong?t={token}&id={trackId}&v={rate}")]
        string RateSong(string token, long trackId, int rate);

        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/RateSongs?t={token}&ids={trackIds}&v={rate}")]
        string RateSongs(string token, string trackIds, int rate);

        /// <summary>
        /// Uses a Guid token and Task result, whereas the other favourites operations below take
        /// string tokens and return synchronously.
        /// </summary>
        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetFav?t={token}&o={offset}&l={limit}")]
        Task<TrackResponse> GetFav(Guid token, int offset, int limit);
 
        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetFavByGenre?t={token}&o={offset}&l={limit}&g={genreId}")]
        TrackResponse GetFavByGenre(string token, int offset, int limit, int genreId);

        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetFavByArtist?t={token}&o={offset}&l={limit}&a={artistId}")]
        TrackResponse GetFavByArtist(string token, int offset, int limit, int artistId);

        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetFavByAlbum?t={token}&a={albumId}")]
        TrackResponse GetFavByAlbum(string token, int albumId);

        /// <summary>
        /// Builds a share URL asynchronously from a key passed in "id".
        /// </summary>
        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/CreateShareUrl?t={token}&id={key}")]
        Task<string> CreateShareUrl(string token, string key);

        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetReplayGain?t={token}&id={id}")]
        ReplayGain GetReplayGain(string token, long id);

        /// <summary>
        /// Takes only the token and reports the outcome as a bool.
        /// </summary>
        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/ClearCache?t={token}")]
        bool ClearCache(string token);

        /// <summary>
        /// The only Bare operation: its string result is written as a JSON value without the
        /// wrapper object the other operations' results receive.
        /// </summary>
        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetStreamInfo?t={token}&r={request}")]
        string GetStreamInfo(Guid token, string request);

        /// <summary>
        /// Loads tracks by a string key "k"; a token that does not parse as a Guid fails conversion
        /// before the implementation runs.
        /// </summary>
        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/GetTracks?t={token}&k={key}")]
        Task<TrackResponse> GetTracksAsync(Guid token, string key);

        /// <summary>
        /// Returns server-side details for one track, with the track id taken from the "id" query
        /// value.
        /// </summary>
        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetServerTrackInfo?t={token}&id={trackId}")]
        ServerTrackInfo GetServerTrackInfo(Guid token, long trackId);
    }
}
