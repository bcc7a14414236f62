/*
 * Implements the fingerprint controller interface by forwarding each call to the base class's Get
 * or Post helper, along with the reflected current method, the call's argument and the expected
 * WebResponse type. GetAnalysis wraps its string in a UrlParameter named enc, while the other two
 * calls pass their argument object to Post.
 */
using System.Net;
namespace Syvolio.Privelix.RestClients
{
	using Syvolio.HomeDJ.ServiceModel; using System.Reflection;
	internal class FingerprintControllerClient : ControllerClientBase<Syvolio.Privelix.Client.Interfaces.IFingerprintController>, Syvolio.Privelix.Client.Interfaces.IFingerprintController
	{
		Syvolio.HomeDJ.ServiceModel.WebResponse<Syvolio.HomeDJ.ServiceModel.FingerPrint2> Syvolio.Privelix.Client.Interfaces.IFingerprintController.GetAnalysis(string enc)
		{
			// In an explicit interface implementation, GetCurrentMethod returns a method whose
			// name carries the full interface prefix, so renaming or moving this method changes
			// what the base receives.
			return Get<WebResponse<FingerPrint2>>(MethodBase.GetCurrentMethod(), new UrlParameter("enc", enc));
		}
		Syvolio.HomeDJ.ServiceModel.WebResponse<string> Syvolio.Privelix.Client.Interfaces.IFingerprintController.SaveAnalysis(Syvolio.HomeDJ.ServiceModel.SaveAnalysisModel analysis)
		{
			return Post<WebResponse<string>>(MethodBase.GetCurrentMethod(), analysis);
		}
		Syvolio.HomeDJ.ServiceModel.WebResponse<Syvolio.HomeDJ.ServiceModel.FingerPrintResponse[]> Syvolio.Privelix.Client.Interfaces.IFingerprintController.GetBatchAnalysisByFullTags(Syvolio.HomeDJ.ServiceModel.EncodedRequest enc)
		{
			// The EncodedRequest goes to Post whole, unlike GetAnalysis, whose string is wrapped
			// in a UrlParameter.
			return Post<WebResponse<FingerPrintResponse[]>>(MethodBase.GetCurrentMethod(), enc);
		}
	}
}
