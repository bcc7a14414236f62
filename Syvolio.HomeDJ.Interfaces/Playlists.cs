/*
 * Data shapes for renaming and synchronizing playlists. The header class uses one-letter JSON
 * member names to keep lists of playlist headers compact. The full sync record carries playback
 * state, mix settings, a seed and the item list under its property names. Dates travel as long
 * numbers, and some flags travel as ints rather than bools.
 */
using System;
using System.Runtime.Serialization;
using Syvolio.HomeDJ.ServiceModel;

namespace Syvolio.HomeDJ.Interfaces
{
    /// <summary>
    /// Adds only NewName to whatever PlaylistBase carries.
    /// </summary>
    public class RenamePlaylistDTO : PlaylistBase
    {
        public string NewName { get; set; }
    }

    [DataContract]
    public class PlaylistServerHeaderSyncInfo
    {
        /// <summary>
        /// Wire names are set explicitly, so renaming a property leaves the JSON unchanged, but
        /// editing a Name value changes what clients parse.
        /// </summary>
        [DataMember(Name = "id")]
        public Guid PlaylistID { get; set; }

        [DataMember(Name = "n")]
        public string Name { get; set; }

        [DataMember(Name = "t")]
        public int Type { get; set; }

        [DataMember(Name = "h")]
        public long HeaderChangedDate { get; set; }

        [DataMember(Name = "c")]
        public long ContentChangedDate { get; set; }

        /// <summary>
        /// Sent as an int under d rather than as a bool.
        /// </summary>
        [DataMember(Name = "d")]
        public int IsDeleted { get; set; }

        [DataMember(Name = "s")]
        public int Size { get; set; }
    }

    [DataContract]
    public class PlaylistSyncRecord
    {
        /// <summary>
        /// Allowed values for SeedType. As constants they are not serialized. Note that artist is 1
        /// and album is 2.
        /// </summary>
        public const int SEED_TYPE_TRACK = 0;
        public const int SEED_TYPE_ALBUM = 2;
        public const int SEED_TYPE_ARTIST = 1;

        [DataMember]
        public string Security { get; set; }

        [DataMember]
        public Guid PlaylistID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int Type { get; set; }

        [DataMember]
        public bool IsShuffled { get; set; }

        [DataMember]
        public bool IsGapless { get; set; }

        [DataMember]
        public long SeedId { get; set; }

        /// <summary>
        /// Holds one of the SEED_TYPE constants, which tells how SeedId is read.
        /// </summary>
        [DataMember]
        public int SeedType { get; set; }

        [DataMember]
        public long PlayDate { get; set; }

        [DataMember]
        public int PlayCount { get; set; }

        [DataMember]
        public int MixStyle { get; set; }

        [DataMember]
        public int MixVariety { get; set; }

        [DataMember]
        public bool MixGenre { get; set; }

        [DataMember]
        public int MixRepeatArtist { get; set; }

        [DataMember]
        public long LastTrackId { get; set; }

        [DataMember]
        public long Bookmark { get; set; }

        [DataMember]
        public long HeaderChangedDate { get; set; }

        [DataMember]
        public long ContentChangedDate { get; set; }

        [DataMember]
        public string[] Items { get; set; }
    }
}
