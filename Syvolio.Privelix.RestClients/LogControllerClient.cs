/*
 * Sends log and error reports to the server. Structured reports (PortOpeningLogEntry, ErrorInfo,
 * UploadMessage) are handed whole to the base Post. LogUploadMessage instead sends six separate
 * fields as URL parameters. Every member returns the int the base produces.
 */
using System.Web;
using Syvolio.Privelix.Client.Interfaces;
using Syvolio.HomeDJ.ServiceModel;
namespace Syvolio.Privelix.RestClients
{
    class LogControllerClient : ControllerClientBase<ILogController>,
        Syvolio.Privelix.Client.Interfaces.ILogController
    {

        int Syvolio.Privelix.Client.Interfaces.ILogController.LogOpenPort(PortOpeningLogEntry entry)
        {
            return
                base.Post<int>(System.Reflection.MethodInfo.GetCurrentMethod(), entry);
        }

        int Syvolio.Privelix.Client.Interfaces.ILogController.ReportServerError(ErrorInfo errorInfo)
        {
            return
                base.Post<int>(System.Reflection.MethodInfo.GetCurrentMethod(), errorInfo);
        }

        /// <summary>
        /// start and duration are strings, so any formatting of them is up to the caller; failed
        /// goes out as a bool parameter.
        /// </summary>
        int Syvolio.Privelix.Client.Interfaces.ILogController.LogUploadMessage(string userName, string fileName, string start, string duration, string message, bool failed)
        {
            return
                base.Get<int>(System.Reflection.MethodInfo.GetCurrentMethod(),
                    new UrlParameter("userName", userName),
                    new UrlParameter("fileName", fileName),
                    new UrlParameter("start", start),
                    new UrlParameter("duration", duration),
                    new UrlParameter("message", message),
                    new UrlParameter("failed", failed));
        }

        /// <summary>
        /// Sends the same kind of report as one UploadMessage object through Post rather than as
        /// separate URL parameters.
        /// </summary>
        int Syvolio.Privelix.Client.Interfaces.ILogController.LogUploadMessage2(UploadMessage message)
        {
            return
                base.Post<int>(System.Reflection.MethodInfo.GetCurrentMethod(), message);
        }

    }
}
