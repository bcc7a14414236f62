/*
 * Declares the genre service over HTTP GET, with every result returned as JSON wrapped under the
 * operation name. It lists, searches and counts genres, draws random tracks from a genre or genre
 * group, and creates, renames and deletes genre groups. Calls for a single genre take an int id,
 * and the genre-group random-song calls take a long. The genre-group listing and management calls
 * take the token as a Guid rather than a string, so their t value must parse as one.
 */
using System.ServiceModel;
using CoreWCF.Web;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.HomeDJ.ServiceModel.Mobile;

namespace Syvolio.HomeDJ.Interfaces;

[ServiceContract]
public interface IGenreService
{
    [OperationContract]
    [WebGet(UriTemplate = "/GetList?t={token}&sort={orderBy}&fav={favOnly}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    GenreResponse GetList(string token, OrderByEnum orderBy, bool favOnly);

    [OperationContract]
    [WebGet(UriTemplate = "/Search?t={token}&s={search}&sort={orderBy}&fav={favOnly}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    GenreResponse Search(string token, string search, OrderByEnum orderBy, bool favOnly);

    [OperationContract]
    [WebGet(UriTemplate = "/GetListByTrackId?t={token}&tid={trackId}&sort={orderBy}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    GenreResponse GetListByTrackId(string token, long trackId, OrderByEnum orderBy);

    [OperationContract]
    [WebGet(UriTemplate = "/Get?t={token}&id={id}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    GenreResponse Get(string token, int id);


    /// <summary>
    /// GetCount returns a full GenreResponse, unlike the count operations of the auth service,
    /// which return a plain int.
    /// </summary>
    [OperationContract]
    [WebGet(UriTemplate = "/GetCount?t={token}&fav={favOnly}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    GenreResponse GetCount(string token, bool favOnly);


    [OperationContract]
    [WebGet(UriTemplate = "/GetLetters?t={token}&s={startsWith}&fav={favOnly}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    LetterResponse GetLetters(string token, string startsWith, bool favOnly);


    /// <summary>
    /// Returns a single long, while GetRandomSongs below returns an array of RandomTrackInfo sized
    /// by count.
    /// </summary>
    [OperationContract]
    [WebGet(UriTemplate = "/GetRandomSong?t={token}&id={id}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    long GetRandomSong(string token, int id);


    [OperationContract]
    [WebGet(UriTemplate = "/GetRandomSongByGenreGroup?t={token}&id={id}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    long GetRandomSongByGenreGroup(string token, long id);


    [OperationContract]
    [WebGet(UriTemplate = "/GetRandomSongs?t={token}&id={genreId}&c={count}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    RandomTrackInfo[] GetRandomSongs(string token, int genreId, int count);

    /// <summary>
    /// forceMixed must parse as a bool, so clients send true or false text, and genreId is a long,
    /// unlike the int genreId of GetRandomSongs.
    /// </summary>
    [OperationContract]
    [WebGet(UriTemplate = "/GetRandomSongsByGenreGroup?t={token}&id={genreId}&c={count}&m={forceMixed}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    RandomTrackInfo[] GetRandomSongsByGenreGroup(string token, long genreId, int count, bool forceMixed);


    [OperationContract]
    [WebGet(UriTemplate = "/GetGenreGroupList?t={token}&fav={favOnly}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    GenreResponse GetGenreGroupList(System.Guid token, bool favOnly);

    /// <summary>
    /// genreGroupId is an int here, while the random-song genre-group calls take a long id. Only
    /// those calls accept ids above the int range.
    /// </summary>
    [OperationContract]
    [WebGet(UriTemplate = "/GetGenreGroupContent?t={token}&id={genreGroupId}&sort={orderBy}&fav={favOnly}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    GenreResponse GetGenreGroupContent(System.Guid token, int genreGroupId, OrderByEnum orderBy, bool favOnly);

    /// <summary>
    /// ids carries its whole list in one string because a query template binds one value per
    /// variable, and the new group's int comes back inside the JSON wrapper.
    /// </summary>
    [OperationContract]
    [WebGet(UriTemplate = "/CreateGenreGroup?t={token}&n={name}&ids={ids}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    int CreateGenreGroup(System.Guid token, string name, string ids);

    [OperationContract]
    [WebGet(UriTemplate = "/DeleteGenreGroup?t={token}&id={id}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    bool DeleteGenreGroup(System.Guid token, int id);

    /// <summary>
    /// newName is the URL-decoded value of the name key, so a client must escape characters such as
    /// &amp; in the new name.
    /// </summary>
    [OperationContract]
    [WebGet(UriTemplate = "/RenameGenreGroup?t={token}&id={id}&name={newName}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
    bool RenameGenreGroup(System.Guid token, int id, string newName);
}
