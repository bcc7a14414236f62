/*
 * Serializable data contract for one port-opening log record: the user, a numeric status, the
 * local and gateway IP addresses, the port and a free-text message.
 */
using System;
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.ServiceModel
{
    [Serializable]
    [DataContract]
    public class PortOpeningLogEntry
    {
        [DataMember]
        public string UserName { get; set; }
        [DataMember]
        public int Status { get; set; }
        [DataMember]
        public string LocalIp { get; set; }
        [DataMember]
        public string GatewayIp { get; set; }
        [DataMember]
        public int Port { get; set; }
        [DataMember]
        public string Message { get; set; }
    }

}
