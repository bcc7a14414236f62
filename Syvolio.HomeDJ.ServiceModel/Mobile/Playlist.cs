/*
 * PlaylistDetailRequest sends PlaylistDetail entries as its Value and adds the playlist id under
 * "pid"; each detail pairs an id with a track id and an int status.
 */
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.ServiceModel.Mobile
{
    [DataContract]
    public class PlaylistDetailRequest : PlaylistSyncRequest<PlaylistDetail[]>
    {
        [DataMember(Name="pid")]
        public long PlaylistId;
    }

    [DataContract]
    public class PlaylistDetail
    {
        [DataMember(Name = "id")]
        public long Id;

        [DataMember(Name = "t")]
        public long TrackId;

        [DataMember(Name = "s")]
        public int Status;
    }
}
