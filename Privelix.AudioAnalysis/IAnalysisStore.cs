/*
 * Declares a three-value saved-analysis state and the storage contract for finding, saving,
 * listing, counting and failure-marking analyzed tracks by input; none of it has behavior here.
 */
using System;
using System.Collections.Generic;

namespace Privelix.AudioAnalysis;

public enum SavedAnalysisState { MissingOrOutdated, Current, Rejected }

/// <summary>Local persistence used to reuse analysis across otherwise identical paths.</summary>
public interface IAnalysisStore
{
    AnalyzedTrack? Find(TrackInput input, bool requireCurrentSimilarity = true);
    void Save(AnalyzedTrack track);
    void RecordFailure(TrackInput input, Exception error);
    bool IsRejected(TrackInput input);
    List<AnalyzedTrack> ReadCatalog(bool includeFingerprints = false);
    IEnumerable<AnalyzedTrack> ReadFingerprints();
    AnalysisCounts Counts();
}
