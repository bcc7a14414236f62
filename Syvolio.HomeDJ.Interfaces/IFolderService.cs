/*
 * Declares folder browsing as HTTP GET operations, with JSON results wrapped under the operation
 * name. GetList and SearchStartWith page through offset and limit, take an OrderByEnum sort and
 * can limit results to favourites. GetLetters returns a LetterResponse for a startsWith value, and
 * GetTrackFolders returns folder ids as longs for one track.
 */
using System.ServiceModel;
using CoreWCF.Web;
using Syvolio.HomeDJ.ServiceModel.Mobile;

namespace Syvolio.HomeDJ.Interfaces;

[ServiceContract]
public interface IFolderService
{
    /// <summary>
    /// orderBy binds to an OrderByEnum, which the query converter parses from a member name or
    /// numeric value. An unknown name fails the request before the method runs.
    /// </summary>
    [OperationContract]
    [WebGet(UriTemplate = "/GetList?t={token}&id={id}&s={searchText}&f={foldersOnly}&o={offset}&l={limit}&sort={orderBy}&fav={favOnly}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    FolderResponse GetList(string token, long id, string searchText, bool foldersOnly, int offset, int limit, OrderByEnum orderBy, bool favOnly);

    [OperationContract]
    [WebGet(UriTemplate = "/Get?t={token}&id={id}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    FolderResponse Get(string token, long id);

    [OperationContract]
    [WebGet(UriTemplate = "/GetRandomSongs?t={token}&f={folderId}&c={count}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    RandomTrackInfo[] GetRandomSongs(string token, long folderId, int count);

    [OperationContract]
    [WebGet(UriTemplate = "/SearchStartWith?t={token}&id={id}&s={searchText}&o={offset}&l={limit}&sort={orderBy}&fav={favOnly}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    FolderResponse SearchStartWith(string token, long id, string searchText, int offset, int limit, OrderByEnum orderBy, bool favOnly);

    /// <summary>
    /// id is an int here although the other folder ids in this contract are long, so callers cannot
    /// pass ids beyond the int range.
    /// </summary>
    [OperationContract]
    [WebGet(UriTemplate = "/GetLetters?t={token}&s={startsWith}&id={id}&fav={favOnly}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    LetterResponse GetLetters(string token, string startsWith, int id, bool favOnly);


    [OperationContract]
    [WebGet(UriTemplate = "/GetTrackFolders?t={token}&id={trackId}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    long[] GetTrackFolders(string token, long trackId);
}
