/*
 * Registration contract sending user name, password and email under "u", "p" and "e", plus the
 * InviteId Guid under "id".
 */
using System;
using System.Runtime.Serialization;
using System.Security.Policy;
using System.ServiceModel;

namespace Syvolio.HomeDJ.ServiceModel.Mobile
{
    [DataContract]
    [Serializable]
    public class FriendRegisterModel
    {
        [DataMember(Name = "u")]
        public string UserName { get; set; }
        [DataMember(Name = "p")]
        public string Password { get; set; }       
        [DataMember(Name = "e")]
        public string Email { get; set; }
        [DataMember(Name = "id")]
        public Guid InviteId { get; set; }
        
    }    
}
