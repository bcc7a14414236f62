/*
 * Playlist item contracts: PlaylistItemResponse adds a count under "c" to the inherited array, and
 * each PlaylistItem nests a full Track along with its playlist id, item id, parent track id and
 * status.
 */
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.ServiceModel.Mobile
{
    [DataContract(Name = "r")]
    public class PlaylistItemResponse : WebResponse<PlaylistItem[]>
    {
        [DataMember(Name = "c")]
        public int Count;
    }

    [DataContract]
    public class PlaylistItem
    {
        [DataMember]
        public long PlaylistId { get; set; }

        [DataMember]
        public long PlaylistItemId { get; set; }

        [DataMember]
        public long ParentTrackId { get; set; }

        [DataMember]
        public int Status { get; set; }

        [DataMember]
        public Track Track { get; set; }
    }
}
