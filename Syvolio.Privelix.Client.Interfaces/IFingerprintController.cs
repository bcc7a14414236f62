/*
 * Declares fingerprint analysis calls: a batch lookup from an encoded request, a single lookup
 * from an encoded string, and a save. Each result comes wrapped in WebResponse.
 */
using Syvolio.HomeDJ.ServiceModel;

namespace Syvolio.Privelix.Client.Interfaces
{
    public interface IFingerprintController
    {
        WebResponse<FingerPrintResponse[]> GetBatchAnalysisByFullTags(EncodedRequest enc);
        
        WebResponse<FingerPrint2> GetAnalysis(string enc);
        WebResponse<string> SaveAnalysis(SaveAnalysisModel analysis);


    }
}
