/*
 * Announcement contract serialized with default member names, since its DataMember attributes set
 * none, so renaming a property changes the wire key.
 */
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.ServiceModel.Mobile
{
    [DataContract]
    public class Announcement
    {
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public string Title { get; set; }
        [DataMember]
        public string Text { get; set; }
        [DataMember]
        public string Url { get; set; }
      }
}
