/*
 * Searches the iTunes store for albums matching a term, sending the request through the shared
 * proxy and parsing the reply as an album search result.
 */
using Enterprise.Net;
using Enterprise.ServiceModel;
using System;
using System.Web;
using Syvolio.HomeDJ.ServiceModel.iTunes;

namespace Syvolio.Privelix.ServiceLib
{
    public class iTunesArtwork
    {
        public static String SEARCH_URL = "https://itunes.apple.com/search?entity=album&limit=200&term={0}";
        public static iTunesAlbumSearchResult SearchAlbums(string term)
        {
            // URL-encoding keeps spaces or ampersands in the term from breaking the query string.
            return new Uri(String.Format(SEARCH_URL, HttpUtility.UrlEncode(term))).GetData<iTunesAlbumSearchResult>(Proxy.Instance);
            
        }
    }
}
