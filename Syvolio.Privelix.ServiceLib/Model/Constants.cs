/*
 * Data-contract types that serialize a server file name as a single string value.
 */
using System.Runtime.Serialization;

namespace Syvolio.Privelix.ServiceLib.Model
{
    [DataContract]
    public class MethodParameter
    {
        protected MethodParameter() { }
    }

    [DataContract]
    public class ServerFileName : MethodParameter
    {
        [DataMember]
        public string Value;
    }
}
