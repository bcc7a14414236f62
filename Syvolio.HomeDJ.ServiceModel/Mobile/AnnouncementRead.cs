/*
 * Pairs an announcement Id with a DeviceID; both members serialize under their property names.
 */
using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.ServiceModel.Mobile
{
    [DataContract]
    public class AnnouncementRead
    {
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public string DeviceID { get; set; }
      }
}
