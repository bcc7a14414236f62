/*
 * Reports a library scan's progress and diagnostics to the server. Started, Folders, Saved, Ended
 * and Failed each send a userName plus one or two details as URL parameters. Log sends a user, a
 * message and a call stack the same way, while Heartbeat hands a whole LibscanHeartbeatModel to
 * the base Post. Every member returns the int the base produces, and the class itself keeps no
 * state between calls.
 */
using Syvolio.Privelix.Client.Interfaces;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.HomeDJ.ServiceModel.Log;
using Syvolio.HomeDJ.ServiceModel.Rg;

namespace Syvolio.Privelix.RestClients
{
    class LibscanControllerClient : ControllerClientBase<ILibscanController>,
        Syvolio.Privelix.Client.Interfaces.ILibscanController
    {


        /// <summary>
        /// The call stack travels as a URL parameter just like the message, so its full text goes
        /// out on the request.
        /// </summary>
        int Syvolio.Privelix.Client.Interfaces.ILibscanController.Log(string user, string message, string callStack)
        {
            return
                base.Get<int>(System.Reflection.MethodInfo.GetCurrentMethod(),
                    new UrlParameter("user", user),
                    new UrlParameter("message", message),
                    new UrlParameter("callStack", callStack));
        }

        /// <summary>
        /// Heartbeat is the only member here that uses Post, so the model is passed as one object
        /// rather than split into named URL parameters.
        /// </summary>
        int Syvolio.Privelix.Client.Interfaces.ILibscanController.Heartbeat(LibscanHeartbeatModel model)
        {
            return
                base.Post<int>(System.Reflection.MethodInfo.GetCurrentMethod(), model);
        }

        /// <summary>
        /// threads is sent as an int parameter next to the user name.
        /// </summary>
        int Syvolio.Privelix.Client.Interfaces.ILibscanController.Started(string userName, int threads)
        {
            return
                base.Get<int>(System.Reflection.MethodInfo.GetCurrentMethod(),
                    new UrlParameter("userName", userName),
                    new UrlParameter("threads", threads));
        }

        int Syvolio.Privelix.Client.Interfaces.ILibscanController.Ended(string userName, string reason)
        {
            return
                base.Get<int>(System.Reflection.MethodInfo.GetCurrentMethod(),
                    new UrlParameter("userName", userName),
                    new UrlParameter("reason", reason));
        }

        /// <summary>
        /// Unlike Ended, which carries a single reason string, Failed sends both an error message
        /// and its call stack.
        /// </summary>
        int Syvolio.Privelix.Client.Interfaces.ILibscanController.Failed(string userName, string errorMsg, string errorCallStack)
        {
            return
                base.Get<int>(System.Reflection.MethodInfo.GetCurrentMethod(),
                    new UrlParameter("userName", userName),
                    new UrlParameter("errorMsg", errorMsg),
                    new UrlParameter("errorCallStack", errorCallStack));
        }

        /// <summary>
        /// dbSize and, in Folders, the folder count are plain ints passed through unchanged.
        /// </summary>
        int Syvolio.Privelix.Client.Interfaces.ILibscanController.Saved(string userName, int dbSize)
        {
            return
                base.Get<int>(System.Reflection.MethodInfo.GetCurrentMethod(),
                    new UrlParameter("userName", userName),
                    new UrlParameter("dbSize", dbSize));
        }

        int Syvolio.Privelix.Client.Interfaces.ILibscanController.Folders(string userName, int folders)
        {
            return
                base.Get<int>(System.Reflection.MethodInfo.GetCurrentMethod(),
                    new UrlParameter("userName", userName),
                    new UrlParameter("folders", folders));
        }
    }
}
