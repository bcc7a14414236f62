/*
 * Playlist summary contracts: PlaylistResponse adds a count to the inherited PlaylistDTO array,
 * and PlaylistDTO carries settings, totals and display fields under short keys.
 */
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.ServiceModel.Mobile
{
    [DataContract(Name = "r")]
    public class PlaylistResponse : WebResponse<PlaylistDTO[]>
    {
        [DataMember(Name = "c")]
        public int Count;
    }

    [DataContract]
    public class PlaylistDTO
    {
        [DataMember(Name = "id")]
        public long Id { get; set; }

        [DataMember(Name = "n")]
        public string Name { get; set; }

        /// <summary>
        /// Key "sid" here is SeedId, but in PlaylistHeader "sid" is ServerId and the seed id is
        /// "sd", so the two contracts cannot share parsing code by key.
        /// </summary>
        [DataMember(Name = "sid")]
        public long SeedId { get; set; }

        [DataMember(Name = "st")]
        public int SeedType { get; set; }

        [DataMember(Name = "t")]
        public int Type { get; set; }

        /// <summary>
        /// The shuffle flag is "sf" here and "sh" in PlaylistHeader.
        /// </summary>
        [DataMember(Name = "sf")]
        public bool IsShuffled { get; set; }

        [DataMember(Name = "gp")]
        public bool IsGapless { get; set; }

        [DataMember(Name = "c")]
        public int SongCount { get; set; }

        [DataMember(Name = "s")]
        public int Seconds { get; set; }

        [DataMember(Name = "al")]
        public string AlbumName { get; set; }

        [DataMember(Name = "ar")]
        public string ArtistName { get; set; }

        [DataMember(Name = "g")]
        public string Genre { get; set; }

        [DataMember(Name = "song")]
        public string FirstSongName { get; set; }

        [DataMember(Name = "ah")]
        public long AlbumHash { get; set; }

        /// <summary>
        /// UID is a string, unlike the long Id.
        /// </summary>
        [DataMember(Name = "uid")]
        public string UID { get; set; }
    }
}
