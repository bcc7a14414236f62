using System;
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.ServiceModel
{
    /// <summary>
    /// Contains information about version lock and information about new update availability
    /// </summary>
    [DataContract]
    public class CheckVersionStatus
    {
        /// <summary>
        /// If server version is out of compatibility range, this message describes how to update; otherwise empty string
        /// </summary>
        [DataMember]
        public string VersionLockMessage { get; set; }

        /// <summary>
        /// Newer server version that is available for upgrade (if any available)
        /// </summary>
        [DataMember]
        public string Version { get; set; }

        /// <summary>
        /// Specifies that newer version is available for upgrade
        /// </summary>
        [DataMember]
        public bool NeedUpgrade { get; set; }
    }
}
