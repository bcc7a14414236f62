namespace Syvolio.HomeDJ.Client.Shared
{
    /// <summary>Track length that audio analysis accepts (the rule of Privelix.AudioAnalysis.SimilarityFormat).</summary>
    public static class AnalysisDuration
    {
        public static bool IsEligible(int seconds)
        {
            return seconds >= 30 && seconds <= 2700;
        }
    }
}
