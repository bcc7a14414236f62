/*
 * Request contract with a user name, a password and a download flag, marked both DataContract and
 * Serializable; the flag's wire key is "p_d", distinct from the password's "p".
 */
using System;
using System.Runtime.Serialization;
using System.Security.Policy;
using System.ServiceModel;

namespace Syvolio.HomeDJ.ServiceModel.Mobile
{
    [DataContract]
    [Serializable]
    public class CreateInviteRequest 
    {
        [DataMember(Name = "u")]
        public string UserName { get; set; }
        [DataMember(Name = "p")]
        public string Password { get; set; }
        [DataMember(Name = "p_d")]
        public bool AllowDownload { get; set; }
    }    
}
