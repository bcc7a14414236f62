/*
 * Artist list contracts: ArtistResponse adds a count to the inherited Artist array, and Artist
 * maps each property to a short key.
 */
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.ServiceModel.Mobile
{
    [DataContract(Name = "r")]
    public class ArtistResponse : WebResponse<Artist[]>
    {
        [DataMember(Name = "c")]
        public int Count;
    }

    [DataContract(Name = "a")]
    public class Artist
    {
        [DataMember(Name = "n")]
        public string Name { get; set; }

        [DataMember(Name = "id")]
        public int ArtistId { get; set; }

        [DataMember(Name = "ac")]
        public int AlbumCount { get; set; }

        [DataMember(Name = "sc")]
        public int SongCount { get; set; }

        [DataMember(Name = "g")]
        public string Genres { get; set; }

        [DataMember(Name = "d")]
        public int Duration { get; set; }

        [DataMember(Name = "aid")]
        public int AlbumId { get; set; }

        [DataMember(Name = "an")]
        public string AlbumName { get; set; }

        /// <summary>
        /// Serialized as "ah", while Album sends its hash under "h", so the same kind of value has
        /// different keys in the two contracts.
        /// </summary>
        [DataMember(Name = "ah")]
        public long AlbumHash { get; set; }
    }
}
