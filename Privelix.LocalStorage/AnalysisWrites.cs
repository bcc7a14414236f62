/*
 * Declares analysis strength levels and a repository contract that reads analysis records, writes
 * them one at a time or in batches with tracks, and counts them by version.
 */
namespace Privelix.LocalStorage;

public enum AnalysisStrength { None = 0, Normal = 1, Strong = 2 }

public interface IAnalysisRepository
{
    IEnumerable<AnalysisRecord> Read(bool fingerprints, string? lookup = null);
    void Write(string libraryPath, string sourcePath, AnalysisRecord entry, string state, int similarityVersion, string fingerprint);
    void WriteBatch(IEnumerable<AnalysisWrite> entries, IEnumerable<TrackWrite> tracks);
    AnalysisStatistics Counts(int analyzerVersion, int similarityVersion);
}
