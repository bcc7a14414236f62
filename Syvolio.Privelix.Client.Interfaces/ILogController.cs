/*
 * Declares logging calls for port openings, server errors and upload outcomes. LogUploadMessage
 * takes its fields as separate arguments, while LogUploadMessage2 takes a single UploadMessage
 * object.
 */
using Syvolio.HomeDJ.ServiceModel.Log;
using Syvolio.HomeDJ.ServiceModel;

namespace Syvolio.Privelix.Client.Interfaces
{
    public interface ILogController
    {
        int LogOpenPort(PortOpeningLogEntry entry);
        int ReportServerError(ErrorInfo errorInfo);
        int LogUploadMessage(string userName, string fileName, string start, string duration, string message, bool failed);
        int LogUploadMessage2(UploadMessage message);
    }
}
