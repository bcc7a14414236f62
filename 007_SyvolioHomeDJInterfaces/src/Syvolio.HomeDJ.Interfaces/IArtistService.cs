using System.ServiceModel;
using CoreWCF.Web;
using Syvolio.HomeDJ.ServiceModel.Mobile;

namespace Syvolio.HomeDJ.Interfaces;

[ServiceContract]
public interface IArtistService
{
    [OperationContract]
    [WebInvoke(Method = "GET", UriTemplate = "/random", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    long GetRandomSong(string username, int knownVersion);

    [OperationContract]
    [WebInvoke(Method = "GET", UriTemplate = "/randomList", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    RandomTrackInfo[] GetRandomSongs(string username, int knownVersion, int maxReturned = 25);

    [OperationContract]
    [WebInvoke(Method = "GET", UriTemplate = "/similar", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    ArtistResponse GetSimilar(string username, int genreId);

    [OperationContract]
    [WebInvoke(UriTemplate = "/byLetterAndGenreGroup", Method = "GET", ResponseFormat = WebMessageFormat.Json,
        RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    LetterResponse GetLettersByGenreGroup(string username, string group, long letter, bool unknownFlag);
}
