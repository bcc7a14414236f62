/*
 * Accepts error reports as a JSON POST to /Error, where Wrapped body style expects the ErrorInfo
 * inside a member named errorInfo.
 */
using System.ServiceModel;
using CoreWCF.Web;
using Syvolio.HomeDJ.ServiceModel;

namespace Syvolio.HomeDJ.Interfaces;

[ServiceContract]
public interface IErrorReporter
{
    [OperationContract]
    [WebInvoke(RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "/Error", Method = "POST")]
    string ReportError(ErrorInfo errorInfo);
}
