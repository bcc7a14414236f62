/*
 * Request whose long Value is joined by a track id under "tid" and a status under "s".
 */
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.ServiceModel.Mobile
{
    public class PlaylistUpdateStatusRequest : PostRequest<long>
    {
        [DataMember(Name="tid")]
        public long TrackId;

        [DataMember(Name="s")]
        public int Status;
    }

}
