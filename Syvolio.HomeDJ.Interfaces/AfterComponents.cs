/*
 * Makes legacy code page encodings available once the assembly loads, then declares the service
 * contracts: one authentication operation and two REST-style contracts for albums and artists.
 * Each album and artist operation is an HTTP GET whose UriTemplate binds short query keys to
 * method parameters by name. On most calls t carries the token, o and l the paging window and sort
 * the ordering. Responses are JSON, and all but one operation use the wrapped body style, so the
 * result arrives inside an object keyed by the operation's result name.
 */
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Text;
using CoreWCF.Web;
using Syvolio.HomeDJ.ServiceModel.Mobile;

namespace Privelix.FrameworkCompatibility
{
    /// <summary>
    /// Registers the code pages encoding provider when the module loads, so that
    /// legacy code page encodings can be obtained through <c>Encoding.GetEncoding</c>.
    /// </summary>
    internal static class LegacyEncodings
    {
        /// <summary>
        /// The runtime calls this once when the module is loaded, before other code in it runs, so
        /// it must stay static, parameterless and void-returning.
        /// </summary>
        [ModuleInitializer]
        internal static void Initialize()
        {
            // Without this registration, asking for a Windows code page such as 1252 by number
            // throws, because .NET only builds in a few Unicode-family encodings.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }
    }
}

namespace Syvolio.HomeDJ.Auth
{
    /// <summary>
    /// Has no WebGet attribute, so unlike the album and artist contracts it exposes no URI template
    /// and takes the credentials as ordinary operation parameters.
    /// </summary>
    [ServiceContract()]
    public interface ILastFmServices
    {
        [OperationContract]
        void Authenticate(string userName, string password);
    }
}

namespace Syvolio.HomeDJ.Interfaces
{
    /// <summary>
    /// Template placeholders are matched to parameter names, so renaming a parameter without
    /// updating its placeholder breaks the binding. Query text is converted to the parameter's int,
    /// long, bool, Guid or enum type.
    /// </summary>
    [ServiceContract()]
    public interface IAlbumService
    {
        /// <summary>
        /// Example: GetList?t=abc&amp;o=0&amp;l=50&amp;a=3&amp;g=0&amp;s=rock&amp;fav=true binds
        /// artistId 3, genreId 0, search "rock" and favOnly true.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/GetList?t={token}&o={offset}&l={limit}&sort={orderBy}&a={artistId}&g={genreId}&s={search}&fav={favOnly}",
                BodyStyle = WebMessageBodyStyle.Wrapped,
                ResponseFormat = WebMessageFormat.Json)]
        AlbumResponse GetList(string token, int offset, int limit, OrderByEnum orderBy, int artistId, int genreId, string search, bool favOnly);

        /// <summary>
        /// The genre group id is a long read from ggid, unlike the int genre ids used elsewhere.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/GetListByGenreGroup?t={token}&o={offset}&l={limit}&sort={orderBy}&ggid={genreGroupId}&s={searchText}",
                BodyStyle = WebMessageBodyStyle.Wrapped,
                ResponseFormat = WebMessageFormat.Json)]
        AlbumResponse GetListByGenreGroup(string token, int offset, int limit, OrderByEnum orderBy, long genreGroupId, string searchText);

        /// <summary>
        /// The keys are listed in a different order than in GetList, but their order in the request
        /// does not affect binding.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/GetListByArtist?t={token}&o={offset}&l={limit}&a={artistId}&sort={orderBy}&fav={favOnly}",
                BodyStyle = WebMessageBodyStyle.Wrapped,
                ResponseFormat = WebMessageFormat.Json)]
        AlbumResponse GetListByArtist(string token, int offset, int limit, int artistId, OrderByEnum orderBy, bool favOnly);

        /// <summary>
        /// Here s is the search text. In the artist contract's Search3 and Search4, s is a
        /// starts-with prefix.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/Search?t={token}&o={offset}&l={limit}&s={search}&sort={orderBy}&fav={favOnly}",
                BodyStyle = WebMessageBodyStyle.Wrapped,
                ResponseFormat = WebMessageFormat.Json)]
        AlbumResponse Search(string token, int offset, int limit, string search, OrderByEnum orderBy, bool favOnly);

        [OperationContract]
        [WebGet(UriTemplate = "/Get?t={token}&id={id}",
                BodyStyle = WebMessageBodyStyle.Wrapped,
                ResponseFormat = WebMessageFormat.Json)]
        AlbumResponse Get(string token, int id);

        /// <summary>
        /// This is the only operation whose token is typed as a Guid, so a t value that does not
        /// parse as a Guid fails conversion before the method runs. items is passed through as raw
        /// text.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/GetTheWall?t={token}&items={items}&size={size}&fav={favOnly}",
                BodyStyle = WebMessageBodyStyle.Wrapped,
                ResponseFormat = WebMessageFormat.Json)]
        TheWallResponse GetTheWall(System.Guid token, string items, int size, bool favOnly);

        [OperationContract]
        [WebGet(UriTemplate = "/GetLetters?t={token}&s={startsWith}&a={artistId}&g={genreId}&fav={favOnly}",
                BodyStyle = WebMessageBodyStyle.Wrapped,
                ResponseFormat = WebMessageFormat.Json)]
        LetterResponse GetLetters(string token, string startsWith, int artistId, int genreId, bool favOnly);

        /// <summary>
        /// Reads the group id from ggid, whereas the artist contract's counterpart reads it from g.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/GetLettersByGenreGroup?t={token}&s={startsWith}&ggid={genreGroupId}",
                BodyStyle = WebMessageBodyStyle.Wrapped,
                ResponseFormat = WebMessageFormat.Json)]
        LetterResponse GetLettersByGenreGroup(string token, string startsWith, long genreGroupId);

        /// <summary>
        /// Here id binds to albumId, while the artist contract binds the same key to artistId. c is
        /// the count.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/GetRandomSongs?t={token}&id={albumId}&c={count}",
                BodyStyle = WebMessageBodyStyle.Wrapped,
                ResponseFormat = WebMessageFormat.Json)]
        RandomTrackInfo[] GetRandomSongs(string token, int albumId, int count);

        /// <summary>
        /// This is the only bare operation: the int array is the whole JSON body, for example
        /// [1,2], with no enclosing object, so clients parse it differently from every other call.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/GetDisks?t={token}&id={albumId}",
                BodyStyle = WebMessageBodyStyle.Bare,
                ResponseFormat = WebMessageFormat.Json)]
        int[] GetDisks(string token, int albumId);
    }

    /// <summary>
    /// Most operations add aa, bound to albumArtistOnly, to the paging, sort and fav keys.
    /// </summary>
    [ServiceContract()]
    public interface IArtistService
    {
        [OperationContract]
        [WebGet(UriTemplate = "/GetList?t={token}&o={offset}&l={limit}&sort={orderBy}&fav={favOnly}&aa={albumArtistOnly}",
                BodyStyle = WebMessageBodyStyle.Wrapped,
                ResponseFormat = WebMessageFormat.Json)]
        ArtistResponse GetList(string token, int offset, int limit, OrderByEnum orderBy, bool favOnly, bool albumArtistOnly);

        /// <summary>
        /// g binds to a parameter named byGenreId, and the placeholder must keep that name.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/GetListByGenre?t={token}&o={offset}&l={limit}&g={byGenreId}&sort={orderBy}&fav={favOnly}&aa={albumArtistOnly}",
                BodyStyle = WebMessageBodyStyle.Wrapped,
                ResponseFormat = WebMessageFormat.Json)]
        ArtistResponse GetListByGenre(string token, int offset, int limit, int byGenreId, OrderByEnum orderBy, bool favOnly, bool albumArtistOnly);

        /// <summary>
        /// There is no fav key, so this operation cannot receive favOnly.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/GetListByGenreGroup?t={token}&ggid={genreGroupId}&s={searchText}&o={offset}&l={limit}&sort={orderBy}&aa={albumArtistOnly}",
                BodyStyle = WebMessageBodyStyle.Wrapped,
                ResponseFormat = WebMessageFormat.Json)]
        ArtistResponse GetListByGenreGroup(string token, long genreGroupId, string searchText, int offset, int limit, OrderByEnum orderBy, bool albumArtistOnly);

        [OperationContract]
        [WebGet(UriTemplate = "/Search?t={token}&o={offset}&l={limit}&s={search}&sort={orderBy}&fav={favOnly}&aa={albumArtistOnly}",
                BodyStyle = WebMessageBodyStyle.Wrapped,
                ResponseFormat = WebMessageFormat.Json)]
        ArtistResponse Search(string token, int offset, int limit, string search, OrderByEnum orderBy, bool favOnly, bool albumArtistOnly);

        [OperationContract]
        [WebGet(UriTemplate = "/Search2?t={token}&o={offset}&l={limit}&s={search}&g={genreId}&sort={orderBy}&fav={favOnly}&aa={albumArtistOnly}",
                BodyStyle = WebMessageBodyStyle.Wrapped,
                ResponseFormat = WebMessageFormat.Json)]
        ArtistResponse Search2(string token, int offset, int limit, string search, int genreId, OrderByEnum orderBy, bool favOnly, bool albumArtistOnly);

        /// <summary>
        /// s binds startsWith and search binds search, which reverses the meaning s has in Search
        /// and Search2.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/Search3?t={token}&o={offset}&l={limit}&s={startsWith}&sort={orderBy}&fav={favOnly}&search={search}&aa={albumArtistOnly}",
                BodyStyle = WebMessageBodyStyle.Wrapped,
                ResponseFormat = WebMessageFormat.Json)]
        ArtistResponse Search3(string token, int offset, int limit, string startsWith, OrderByEnum orderBy, bool favOnly, string search, bool albumArtistOnly);

        [OperationContract]
        [WebGet(UriTemplate = "/Search4?t={token}&o={offset}&l={limit}&s={startsWith}&g={genreId}&sort={orderBy}&fav={favOnly}&search={search}&aa={albumArtistOnly}",
                BodyStyle = WebMessageBodyStyle.Wrapped,
                ResponseFormat = WebMessageFormat.Json)]
        ArtistResponse Search4(string token, int offset, int limit, string startsWith, int genreId, OrderByEnum orderBy, bool favOnly, string search, bool albumArtistOnly);

        [OperationContract]
        [WebGet(UriTemplate = "/Get?t={token}&id={id}",
                BodyStyle = WebMessageBodyStyle.Wrapped,
                ResponseFormat = WebMessageFormat.Json)]
        ArtistResponse Get(string token, int id);

        /// <summary>
        /// The name travels in the query string, so clients must URL-encode spaces and characters
        /// such as &amp;.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/GetByName?t={token}&n={name}",
                BodyStyle = WebMessageBodyStyle.Wrapped,
                ResponseFormat = WebMessageFormat.Json)]
        ArtistResponse GetByName(string token, string name);

        [OperationContract]
        [WebGet(UriTemplate = "/GetLetters?t={token}&s={startsWith}&g={genreId}&fav={favOnly}&search={search}&aa={albumArtistOnly}",
            BodyStyle = WebMessageBodyStyle.Wrapped,
            ResponseFormat = WebMessageFormat.Json)]
        LetterResponse GetLetters(string token, string startsWith, int genreId, bool favOnly, string search, bool albumArtistOnly);

        /// <summary>
        /// Here g carries a long genre group id, not the int genre id it carries elsewhere in this
        /// contract.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/GetLettersByGenreGroup?t={token}&s={startsWith}&g={genreGroupId}&aa={albumArtistOnly}",
            BodyStyle = WebMessageBodyStyle.Wrapped,
            ResponseFormat = WebMessageFormat.Json)]
        LetterResponse GetLettersByGenreGroup(string token, string startsWith, long genreGroupId, bool albumArtistOnly);

        /// <summary>
        /// Returns a single long rather than track details, still nested under the wrapped result
        /// key.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/GetRandomSong?t={token}&id={id}",
                BodyStyle = WebMessageBodyStyle.Wrapped,
                ResponseFormat = WebMessageFormat.Json)]
        long GetRandomSong(string token, int id);

        [OperationContract]
        [WebGet(UriTemplate = "/GetRandomSongs?t={token}&id={artistId}&c={count}",
                BodyStyle = WebMessageBodyStyle.Wrapped,
                ResponseFormat = WebMessageFormat.Json)]
        RandomTrackInfo[] GetRandomSongs(string token, int artistId, int count);

        [OperationContract]
        [WebGet(UriTemplate = "/GetSimilar?t={token}&id={artistId}",
                BodyStyle = WebMessageBodyStyle.Wrapped,
                ResponseFormat = WebMessageFormat.Json)]
        ArtistResponse GetSimilar(string token, int artistId);
    }
}
