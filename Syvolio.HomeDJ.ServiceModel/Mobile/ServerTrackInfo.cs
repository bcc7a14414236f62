/*
 * Contract with a file path and an integer ReplayGain, both under their property names.
 */
using System;
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.ServiceModel.Mobile
{
    [DataContract]
    public class ServerTrackInfo
    {
        [DataMember]
        public String FilePath { get; set; }

        [DataMember]
        public int ReplayGain { get; set; }

    }
}
