/*
 * Data contract for a relayed call: a Guid token, a command name and an opaque byte payload.
 */
using System;
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.ServiceModel
{
    [DataContract]
    public class RelayRequest
    {
        [DataMember]
        public Guid Token { get; set; }
        [DataMember]
        public string Command { get; set; }
        [DataMember]
        public byte[] Data { get; set; }

    }
}
