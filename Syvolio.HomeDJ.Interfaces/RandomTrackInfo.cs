/*
 * Data contract for one track returned by the album and artist GetRandomSongs operations. It
 * carries ids, display names, genre, track number and year under their property names.
 */
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.Interfaces
{
    [DataContract]
    public class RandomTrackInfo
    {
        [DataMember]
        public long TrackId { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string ArtistName { get; set; }

        [DataMember]
        public string AlbumName { get; set; }

        [DataMember]
        public long AlbumHash { get; set; }

        [DataMember]
        public string Genre { get; set; }

        [DataMember]
        public int TrackNum { get; set; }

        [DataMember]
        public int Year { get; set; }
    }
}
