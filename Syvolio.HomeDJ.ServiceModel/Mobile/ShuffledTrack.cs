/*
 * ShuffleResponse wraps ShuffledTrack entries, each a Track with an added position and status, and
 * adds a count under "c".
 */
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.ServiceModel.Mobile
{
    [DataContract(Name = "r")]
    public class ShuffleResponse : WebResponse<ShuffledTrack[]>
    {
        [DataMember(Name = "c")]
        public int Count;
    }

    public class ShuffledTrack : Track
    {
        [DataMember]
        public int Pos;

        [DataMember]
        public int Status;
    }
}
