using System;
using Privelix.LocalStorage;
using Syvolio.HomeDJ.MIP;

namespace Syvolio.HomeDJ.Client.UnEncrypted.Analysis
{
    /// <summary>Library and analyzer state read from the local library database.</summary>
    public static class LocalAnalysis
    {
        const string ExcludedSetting = "analysis_excluded_songs";
        // Versions of the analysis the mix server uses (analyzer 1, similarity 5).
        const int AnalyzerVersion = 1, SimilarityVersion = 5;

        /// <summary>Songs the last full library export found ineligible for analysis.</summary>
        public static void RecordExcludedSongCount(int count)
        {
            LibraryStore.Current.SetSetting(ExcludedSetting, count.ToString());
        }

        /// <summary>Library state: songs, mixable songs, and songs still to analyze less the excluded ones.</summary>
        public static ServerState State()
        {
            var status = Read();
            int.TryParse(LibraryStore.Current.Setting(ExcludedSetting), out int excluded);
            return new ServerState
            {
                TrackCount = status.Total,
                MixableSongs = status.Ready,
                SongsToValidate = Math.Max(0, status.Total - status.Ready - excluded)
            };
        }

        /// <summary>Analyzer state: songs, mixable songs, and songs the analyzer has not finished.</summary>
        public static ServerState AnalyzerState()
        {
            var status = Read();
            return new ServerState
            {
                TrackCount = status.Total,
                MixableSongs = status.Ready,
                SongsToValidate = status.Remaining
            };
        }

        static LibraryStatusSnapshot Read()
        {
            return new LibraryStatusRepository(LibraryStore.Current).Read(AnalyzerVersion, SimilarityVersion);
        }
    }
}
