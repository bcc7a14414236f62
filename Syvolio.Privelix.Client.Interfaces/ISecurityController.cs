/*
 * Declares account and session calls: starting a session from an EncRequest, registering,
 * unregistering, uninstalling a server, and listing, updating or deleting users under a Guid
 * token. All of them return strings.
 */
using System;

namespace Syvolio.Privelix.Client.Interfaces
{
    public interface ISecurityController
    {
        string StartSession3(Syvolio.HomeDJ.ServiceModel.EncRequest loginInfo);
        string UninstallServer(string loginInfo);
        string UnRegister(string loginInfo, string why);
        string Register(string email, string str);

        string GetUsers(Guid token);
        string UpdateUser(Guid token, string enc);

        string DeleteUser(Guid token, string enc);


    }
}
