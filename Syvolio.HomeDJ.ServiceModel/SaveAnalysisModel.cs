namespace Syvolio.HomeDJ.ServiceModel
{
    /// <summary>
    /// Input model for SaveAnalysis api method
    /// </summary>
    public class SaveAnalysisModel
    {
        /// <summary>
        /// User name
        /// </summary>
        public string UserName;

        /// <summary>
        /// Collection of fingerprints
        /// </summary>
        public FingerPrint2[] Analysis;
    }
}
