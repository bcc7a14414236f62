/*
 * A request contract extending GenericRequest with title, album, artist, start position, quality
 * and an optional gain. GetGain returns Gain as is, so it gives null when no gain was sent.
 * WebResponseActions has one value, CommandReply, numbered 0.
 */
using System;
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.ServiceModel.RelayContracts
{
    [DataContract]
    public class StreamFileRequest : GenericRequest
    {
        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string Album { get; set; }

        [DataMember]
        public string Artist { get; set; }

        [DataMember]
        public int StartPos { get; set; }

        [DataMember]
        public int Quality { get; set; }

        [DataMember]
        public int? Gain { get; set; }

        public int? GetGain()
        {
            return Gain;
        }
    }

    public enum WebResponseActions
    {
        CommandReply
    }
}
