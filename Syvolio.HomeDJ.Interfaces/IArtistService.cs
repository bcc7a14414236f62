/*
 * Declares the artist operations of a CoreWCF web service, each bound to an HTTP GET route whose
 * query variables fill the parameters of the same name, with JSON results. The dispatcher invokers
 * cast the service instance to this interface and pass inputs by position, so parameter order and
 * types must match their casts and registered signature strings.
 */
using System.ServiceModel;
using CoreWCF.Web;
using Syvolio.HomeDJ.ServiceModel.Mobile;

namespace Syvolio.HomeDJ.Interfaces;

[ServiceContract]
public interface IArtistService
{
    [OperationContract]
    [WebInvoke(Method = "GET", UriTemplate = "/random?username={username}&knownVersion={knownVersion}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    long GetRandomSong(string username, int knownVersion);

    /// <summary>
    /// A null maxReturned input reaches the invoker as 0, not 25; the C# default applies only to
    /// direct calls.
    /// </summary>
    [OperationContract]
    [WebInvoke(Method = "GET", UriTemplate = "/randomList?username={username}&knownVersion={knownVersion}&maxReturned={maxReturned}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    RandomTrackInfo[] GetRandomSongs(string username, int knownVersion, int maxReturned = 25);

    [OperationContract]
    [WebInvoke(Method = "GET", UriTemplate = "/similar?username={username}&genreId={genreId}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    ArtistResponse GetSimilar(string username, int genreId);

    [OperationContract]
    [WebInvoke(UriTemplate = "/byLetterAndGenreGroup?username={username}&group={group}&letter={letter}&unknownFlag={unknownFlag}", Method = "GET", ResponseFormat = WebMessageFormat.Json,
        RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    LetterResponse GetLettersByGenreGroup(string username, string group, long letter, bool unknownFlag);
}
