/*
 * Data contracts for reporting a client error with its device, player version, type, message and
 * call stack. The second contract declares no members.
 */
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.ServiceModel
{
    [DataContract]
    public class ErrorInfo
    {
        [DataMember]
        public string DeviceId { get; set; }

        [DataMember]
        public string PlayerVersion { get; set; }

        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string CallStack { get; set; }
    }

    [DataContract]
    public class FingerPrint2
    {
    }
}
