/*
 * Stream lookup contracts: StreamInfoRequest identifies a track by token, id, names, hash and
 * numbers, along with flags and extra pairs, and StreamInfoResponse returns a track id with file
 * path, start and duration strings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Policy;
using System.ServiceModel;

namespace Syvolio.HomeDJ.ServiceModel.Mobile
{
    [DataContract]
    [Serializable]
    public class StreamInfoResponse
    {
        [DataMember(Name = "id")]
        public long TrackId { get; set; }

        [DataMember(Name = "f")]
        public string FilePath { get; set; }

        [DataMember(Name = "s")]
        public string Start {get; set;}

        [DataMember(Name = "d")]
        public string Duration { get; set; }
    }

    [DataContract]
    [Serializable]
    public class StreamInfoRequest
    {
        /// <summary>
        /// DataContractSerializer does not run constructors when deserializing, so Extra is null,
        /// not empty, if a payload omits "e".
        /// </summary>
        public StreamInfoRequest()
        {
            Extra = new Dictionary<String, String>();
        }

        /// <summary>
        /// Key "f" is ForArtwork here but FilePath in StreamInfoResponse; "s" and "d" also differ
        /// between the two contracts.
        /// </summary>
        [DataMember(Name = "f")]
        public bool ForArtwork { get; set; }

        [DataMember(Name = "t")]
        public Guid Token { get; set; }

        [DataMember(Name = "id")]
        public long TrackId { get; set; }

        [DataMember(Name = "p")]
        public string ArtistName { get; set; }

        [DataMember(Name = "a")]
        public string AlbumName { get; set; }

        [DataMember(Name = "h")]
        public long AlbumHash { get; set; }

        [DataMember(Name = "s")]
        public string SongTitle { get; set; }

        [DataMember(Name = "n")]
        public int TrackNumber { get; set; }

        [DataMember(Name = "d")]
        public int DiskNumber { get; set; }

        [DataMember(Name = "rg")]
        public bool NoReplayGain { get; set; }

        [DataMember(Name = "e")]
        public Dictionary<String, String> Extra { get; set; }
    }
}
