/*
 * Handles session start, server registration and user management. StartSession3 hands an
 * EncRequest to the base Post. Every other member uses Get with named URL parameters. All members
 * return the string the base produces, and the class keeps no state between calls.
 */
using System;
using Syvolio.Privelix.Client.Interfaces;
using Syvolio.HomeDJ.ServiceModel;
 

namespace Syvolio.Privelix.RestClients
{
    class SecurityControllerClient : ControllerClientBase<ISecurityController>,
        Syvolio.Privelix.Client.Interfaces.ISecurityController
    {

        string Syvolio.Privelix.Client.Interfaces.ISecurityController.StartSession3(EncRequest loginInfo)
        {
            return
                base.Post<string>(System.Reflection.MethodInfo.GetCurrentMethod(), loginInfo);
        }

        /// <summary>
        /// Here loginInfo is a plain string sent as a URL parameter, unlike the EncRequest object
        /// that StartSession3 posts.
        /// </summary>
        string Syvolio.Privelix.Client.Interfaces.ISecurityController.UninstallServer(string loginInfo)
        {
            return
                base.Get<string>(System.Reflection.MethodInfo.GetCurrentMethod(),
                    new UrlParameter("loginInfo", loginInfo));
        }

        /// <summary>
        /// Adds a why parameter to the same loginInfo string that UninstallServer sends.
        /// </summary>
        string Syvolio.Privelix.Client.Interfaces.ISecurityController.UnRegister(string loginInfo, string why)
        {
            return
                base.Get<string>(System.Reflection.MethodInfo.GetCurrentMethod(),
                    new UrlParameter("loginInfo", loginInfo),
                    new UrlParameter("why", why));
        }

        /// <summary>
        /// Register is the only member that takes an email, and it sends no token.
        /// </summary>
        string Syvolio.Privelix.Client.Interfaces.ISecurityController.Register(string email, string str)
        {
            return
                base.Get<string>(System.Reflection.MethodInfo.GetCurrentMethod(),
                    new UrlParameter("email", email),
                    new UrlParameter("str", str));
        }

        /// <summary>
        /// GetUsers, UpdateUser and DeleteUser all send the Guid token; UpdateUser and DeleteUser
        /// then add one enc string.
        /// </summary>
        string Syvolio.Privelix.Client.Interfaces.ISecurityController.GetUsers(Guid token)
        {
            return
                base.Get<string>(System.Reflection.MethodInfo.GetCurrentMethod(),
                    new UrlParameter("token", token));
        }

        string Syvolio.Privelix.Client.Interfaces.ISecurityController.UpdateUser(Guid token, string enc)
        {
            return
                base.Get<string>(System.Reflection.MethodInfo.GetCurrentMethod(),
                    new UrlParameter("token", token),
                    new UrlParameter("enc", enc));
        }

        /// <summary>
        /// Sends the same parameter names as UpdateUser, so the only thing telling the two requests
        /// apart is the interface member passed to the base.
        /// </summary>
        string Syvolio.Privelix.Client.Interfaces.ISecurityController.DeleteUser(Guid token, string enc)
        {
            return
                base.Get<string>(System.Reflection.MethodInfo.GetCurrentMethod(),
                    new UrlParameter("token", token),
                    new UrlParameter("enc", enc));
        }
    }
}
