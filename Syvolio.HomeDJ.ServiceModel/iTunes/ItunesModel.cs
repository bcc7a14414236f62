/*
 * Public-field shapes for album search data. AlbumWrapper holds identifiers, names, links, artwork
 * links, rating fields, a track count, a release date and a genre. It also holds two double
 * similarity scores. iTunesAlbumSearchResult groups a result count, the album array and a Term
 * string. SaveAlbumSearch_Request pairs a Guid token with a data string.
 */
using System;

namespace Syvolio.HomeDJ.ServiceModel.iTunes
{
    public class AlbumWrapper
    {
        public string wrapperType;
        public string collectionType;
        public long artistId;

        public long collectionId;
        public long amgArtistId;
        public string artistName;

        public string collectionName;
        public string collectionCensoredName;
        public string artistViewUrl;

        public string collectionViewUrl;
        public string artworkUrl60;
        public string artworkUrl100;

        public string collectionExplicitness;
        public string contentAdvisoryRating;
        public int trackCount;

        public string country;
        public DateTime releaseDate;
        public string primaryGenreName;

        public double AlbumSimilarity;
        public double ArtistSimilarity;
    }

    public class iTunesAlbumSearchResult
    {
        public int resultCount;
        public AlbumWrapper[] results;
        public string Term;
    }

    public class SaveAlbumSearch_Request
    {
        public Guid Token;
        public String Data;
    }
}
