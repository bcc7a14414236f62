using System.Runtime.Serialization;

namespace Syvolio.HomeDJ.Model.Security;

/// <summary>A user of this server as the Privelix server lists it (security/getusers, updateuser, deleteuser).</summary>
[DataContract]
public class FriendModel
{
    [DataMember] public string UserName { get; set; }
    [DataMember] public DateTime Created { get; set; }
    [DataMember] public bool IsFullDownload { get; set; }
    [DataMember] public DateTime LastSignIn { get; set; }
    [DataMember] public bool IsOnline { get; set; }
}
