/*
 * Serializable data contract naming a preview by Guid, with its file path and its start time and
 * duration held as strings.
 */
using System;
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.ServiceModel
{
    [Serializable]
    [DataContract]
    public class PreviewFileInfo
    {
        [DataMember]
        public Guid Guid { get; set; }
        [DataMember]
        public string FilePath { get; set; }
        [DataMember]
        public string StartTime { get; set; }
        [DataMember]
        public string Duration { get; set; }
    }
}
