/*
 * Track detail contracts: FullTrackInfoResponse only inherits its FullTrackInfo array from
 * WebResponse, and FullTrackInfo serializes every field under its own name because no DataMember
 * sets a Name.
 */
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.ServiceModel.Mobile
{
    [DataContract]
    public class FullTrackInfoResponse : WebResponse<FullTrackInfo[]>
    {
     }

    [DataContract]
    public class FullTrackInfo
    {
        [DataMember]
        public long TrackId;

        [DataMember]
        public string Title;

        [DataMember]
        public int TrackNumber;

        [DataMember]
        public int Duration;

        [DataMember]
        public int Bitrate;
       
        [DataMember]
        public string Type;

        /// <summary>
        /// Guid is carried as a string, not as System.Guid, so no parsing happens during
        /// deserialization.
        /// </summary>
        [DataMember]
        public string Guid;

        /// <summary>
        /// Dates are plain long values; this contract does not define how they convert to a date.
        /// </summary>
        [DataMember]
        public long AddedDate;

        [DataMember]
        public long ModifiedDate;

        [DataMember]
        public int PlayCount;

        [DataMember]
        public long LastPlayedDated;

        [DataMember]
        public long LastUsedDate;

        [DataMember]
        public int AlbumId;

        [DataMember]
        public int ArtistId;

        [DataMember]
        public string AlbumName;

        [DataMember]
        public long AlbumHash;

        [DataMember]
        public int Year;

        [DataMember]
        public string ArtistName;

        [DataMember]
        public int GenreId;

        [DataMember]
        public string Genre;

    }
}
