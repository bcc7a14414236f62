using System.Runtime.Serialization;
using Syvolio.HomeDJ.MIP;

namespace Syvolio.HomeDJ.ServiceModel
{
    /// <summary>
    /// Object containing state of the server, specifically state of the library and analyzer automatons
    /// </summary>
    [DataContract]
    public class ServerStateInfo
    {
        /// <summary>
        /// Library automaton state
        /// </summary>
        [DataMember]
        public ServerState Library { get; set; }

        /// <summary>
        /// Analyzer automaton state
        /// </summary>
        [DataMember]
        public ServerState Analyzer { get; set; }
    }
}
