/*
 * Request and response contracts for playlist sync, all built on PostRequest, which sends a token
 * under "t" and a typed Value under "v"; PlaylistSyncRequest adds the device id under "d", and
 * each derived class fixes what Value holds: a header, a playlist id or a string.
 */
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.ServiceModel.Mobile
{
    [DataContract]
    public class PlaylistSyncRequest<T> : PostRequest<T> 
    {
        [DataMember(Name="d")]
        public string DeviceID;
    }

    [DataContract]
    public class PlaylistSyncStartRequest : PostRequest<string> 
    {
    }

    [DataContract]
    public class PlaylistHeaderRequest : PlaylistSyncRequest<PlaylistHeader> 
    {
    }

    [DataContract]
    public class CommitPlaylistRequest : PlaylistSyncRequest<long> 
    {
    }

    [DataContract]
    public class PlaylistRequest : PostRequest<long>
    {

    }

    [DataContract]
    public class PlaylistDatesRequest : PostRequest<string>
    {
        [DataMember(Name="o")]
        public int offset;
        [DataMember(Name="l")]
        public int limit;
    }

    [DataContract]
    public class PlaylistDatesResponse
    {
        /// <summary>
        /// Dates arrive under "v", the same key PostRequest uses for Value, though this type does
        /// not derive from it.
        /// </summary>
        [DataMember(Name="v")]
        public PlaylistDates[] Dates;
    }

    [DataContract]
    public class PlaylistDates
    {
        [DataMember(Name="id")]
        public long PlaylistId;
        [DataMember(Name="n")]
        public string PlaylistName;
        [DataMember(Name="t")]
        public int PlaylistType;
        [DataMember(Name="h")]
        public long HeaderChangedDate;
        [DataMember(Name="c")]
        public long ContentChangedDate;
    }

    /// <summary>
    /// No DataMember here sets a Name, so these fields travel under their full names, unlike the
    /// short keys elsewhere in this file.
    /// </summary>
    [DataContract]
    public class CommitPlaylistResponse
    {
        [DataMember]
        public long PlaylistId;
        [DataMember]
        public bool GetHeader;
        [DataMember]
        public bool GetDetails;
    }

    [DataContract]
    public class PlaylistHeaderResponse : WebResponse<PlaylistHeader>
    {
    }

}
