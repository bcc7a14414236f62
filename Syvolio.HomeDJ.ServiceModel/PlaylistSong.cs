/*
 * Data contract for one playlist entry. It carries the song's artist, album and title, its length
 * in seconds, a numeric status, mix ids, timestamps and a play count.
 */
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.ServiceModel
{
    [DataContract]
    public class PlaylistSong
    {
        [DataMember]
        public string Artist { get; set; }
        [DataMember]
        public string Album { get; set; }
        [DataMember]
        public string SongTitle { get; set; }
        [DataMember]
        public int Seconds { get; set; }
        [DataMember]
        public int Status { get; set; }
        [DataMember]
        public string MixId { get; set; }
        [DataMember]
        public string ParentMixId { get; set; }
        [DataMember]
        public string PUID { get; set; }
        /// <summary>
        /// The create, modify and play dates are raw long values. No unit or conversion is applied
        /// here, so both sides of the contract must agree on it.
        /// </summary>
        [DataMember]
        public long CreateDate { get; set; }
        [DataMember]
        public long ModifyDate { get; set; }
        [DataMember]
        public long PlayDate { get; set; }
        [DataMember]
        public int PlayCount { get; set; }
    }
}
