/*
 * Builds a full-song similarity signature in stages. Strong analysis analyzes an initial decode,
 * then decodes further windows at the running analyzed offset until one comes back short, a
 * segment is used up or a window is unavailable. Each step appends time-shifted chord and acoustic
 * sections and adds features weighted by each audible window's seconds. The averaged features gain
 * key correlations. An optional pass re-decodes the analyzed span at 48 kHz in 10-second chunks
 * and averages model scores and embeddings. The result copies the first signature with merged
 * sections, features, key and chord summaries, and style.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Privelix.LocalStorage;

namespace Privelix.AudioAnalysis;

/// <summary>Decodes one normalized source into feature-neutral Music and Key samples.</summary>
public sealed class TrackAnalyzer(FfmpegDecoder decoder, IMusicSemanticAnalyzer? semantics = null, AnalysisStrength strength = AnalysisStrength.Strong)
{
    private const double SectionSeconds = 30;
    private const int SemanticRate = 48_000;
    private const int SemanticSamples = SemanticRate * 10;

    public AudioSignature Analyze(TrackInput input, System.Threading.CancellationToken cancellation = default,
        string? decodedSourcePath = null, bool segmentAlreadyExtracted = false, AudioSignature? existingFingerprint = null,
        Func<string?>? prepareDecodedSource = null)
    {
        cancellation.ThrowIfCancellationRequested();
        if (strength == AnalysisStrength.None) throw new InvalidOperationException("Audio analysis is disabled; existing mixable songs are preserved.");
        var declaredSeconds = SimilarityFormat.Duration(input);
        // The declared length is checked only when known; decoded lengths are checked again below.
        if (declaredSeconds > 0) SimilarityFormat.EnsureEligibleDuration(declaredSeconds);
        // A stored signature already current for this strength is returned before any decoding.
        if (AnalysisFormat.IsCurrentAnalysis(existingFingerprint, strength)) return existingFingerprint!;
        if (strength == AnalysisStrength.Normal)
            return NormalTrackAnalyzer.Analyze(decoder, semantics, input, cancellation, decodedSourcePath, segmentAlreadyExtracted, prepareDecodedSource);
        // The callback runs only on the Strong path, and its result replaces any passed
        // decodedSourcePath.
        if (prepareDecodedSource is not null) decodedSourcePath = prepareDecodedSource();
        var wholePcm = decoder.Decode(input, cancellation, decodedSourcePath, segmentAlreadyExtracted);
        SimilarityFormat.EnsureEligibleDuration(wholePcm.Length / (double)AnalysisFormat.SampleRate);
        var fingerprint = AcousticAnalyzer.Analyze(wholePcm, cancellation, false, true);
        // Without a segment, DurationSeconds is zeroed, so seconds becomes 0 and the loop runs
        // until the decoder stops. With a segment, its length bounds the loop.
        var firstInput = input.SegmentSeconds > 0 ? input : input with { DurationSeconds = 0 };
        var seconds = SimilarityFormat.Duration(firstInput);
        var analyzedSeconds = fingerprint.AnalyzedSeconds;
        SimilarityFormat.EnsureEligibleDuration(analyzedSeconds);
        var sections = fingerprint.ChordSections.ToList();
        var acousticSections = fingerprint.AcousticSections.ToList();
        var sectionStarts = new List<double> { 0 };
        var featureSeconds = analyzedSeconds;
        // Features are kept as sums weighted by seconds, so windows of different lengths average
        // correctly. For example, 30 s at 0.2 plus 10 s at 0.6 averages to 0.3.
        var features = fingerprint.Features.Select(f => f * analyzedSeconds).ToArray();
        const double Overlap = 4096d / AnalysisFormat.SampleRate;
        var maxSeconds = Math.Min(SimilarityFormat.Duration(input) > 0 ? SimilarityFormat.Duration(input) : AnalysisFormat.MaximumSeconds, AnalysisFormat.MaximumSeconds);
        // If the first analysis already stopped short of the cap, the source counts as exhausted
        // and no windows are decoded.
        var reachedEnd = analyzedSeconds < maxSeconds - 0.1;
        while (!reachedEnd && (seconds <= 0 || analyzedSeconds + Overlap <= seconds))
        {
            cancellation.ThrowIfCancellationRequested();
            // Each window is at most 30 s, no longer than the room left under 45 minutes plus
            // overlap, and never longer than what remains of a segment.
            var length = Math.Min(SectionSeconds, 45d * 60d - analyzedSeconds + Overlap);
            if (seconds > 0) length = Math.Min(length, seconds - analyzedSeconds);
            float[] pcm;
            try { pcm = decoder.DecodeWindow(firstInput, analyzedSeconds, length, cancellation, decodedSourcePath, segmentAlreadyExtracted); }
            catch (AudioWindowUnavailableException) { break; }
            // The running total must stay eligible, so sources longer than 45 minutes throw here.
            SimilarityFormat.EnsureEligibleDuration(analyzedSeconds + pcm.Length / (double)AnalysisFormat.SampleRate);
            var section = AcousticAnalyzer.Analyze(pcm, cancellation, true, true);
            // Window timings are relative to the window, so they are shifted by the current
            // offset.
            sections.AddRange(section.ChordSections.Select(part => part with { StartSeconds = part.StartSeconds + analyzedSeconds }));
            acousticSections.AddRange(section.AcousticSections.Select(part => part with { StartSeconds = part.StartSeconds + analyzedSeconds }));
            // Windows with no energy above 3e-5 still add sections and advance the offset, but add
            // nothing to the feature average.
            if (section.AcousticSections.Any(part => part.Energy.Any(level => level > 3e-5)))
            {
                for (var index = 0; index < features.Length; index++) features[index] += section.Features[index] * section.AnalyzedSeconds;
                featureSeconds += section.AnalyzedSeconds;
            }
            sectionStarts.Add(analyzedSeconds);
            analyzedSeconds += section.AnalyzedSeconds;
            // A window more than 0.1 s shorter than requested marks the end of the audio.
            reachedEnd = section.AnalyzedSeconds < length - 0.1;
        }
        // featureSeconds already includes the eligible first span of at least 30 s, so the
        // division is never by zero.
        var mixFeatures = features.Select(value => (float)(value / featureSeconds)).ToArray();
        TonalFeatures.Keys(mixFeatures);
        SemanticScores? semanticScores = null;
        double semanticSeconds = 0, semanticEnergy = 0;
        if (semantics is not null)
        {
            var meanScores = new double[StyleAnalysis.SemanticCount];
            var meanEmbedding = new double[StyleAnalysis.EmbeddingCount];
            // Windows start every 30 s across the analyzed span and are decoded at 48 kHz; a
            // remainder of 0.1 s or less is skipped.
            for (double start = 0; start + 0.1 < analyzedSeconds; start += SectionSeconds)
            {
                cancellation.ThrowIfCancellationRequested();
                float[] pcm;
                try { pcm = decoder.DecodeWindow(firstInput, start, Math.Min(SectionSeconds, analyzedSeconds - start), cancellation, decodedSourcePath, segmentAlreadyExtracted, SemanticRate); }
                catch (AudioWindowUnavailableException) { break; }
                // Each window splits into 10-second chunks, so a 25 s window gives 10, 10 and 5 s.
                // Chunks under 0.1 s or with RMS at or below 3e-5 are skipped.
                for (var offset = 0; offset < pcm.Length; offset += SemanticSamples)
                {
                    cancellation.ThrowIfCancellationRequested();
                    var count = Math.Min(SemanticSamples, pcm.Length - offset);
                    if (count < SemanticRate / 10) continue;
                    double power = 0; for (var i = offset; i < offset + count; i++) power += pcm[i] * (double)pcm[i];
                    if (Math.Sqrt(power / count) <= 3e-5) continue;
                    var window = new float[count]; Array.Copy(pcm, offset, window, 0, count);
                    var scores = semantics.Analyze(window, cancellation);
                    // Every chunk must give the expected sizes, scores in [0, 1], a unit embedding
                    // within 0.01 and a model name. It must also match the model and labels of
                    // earlier chunks; any mismatch fails the whole analysis.
                    if (scores.Scores.Length != meanScores.Length || scores.Scores.Any(v => !float.IsFinite(v) || v < 0f || v > 1f) ||
                        scores.Embedding.Length != meanEmbedding.Length || scores.Embedding.Any(v => !float.IsFinite(v)) ||
                        Math.Abs(scores.Embedding.Sum(v => (double)v * v) - 1) > .01 ||
                        scores.Labels.Length != meanScores.Length || string.IsNullOrWhiteSpace(scores.Model) ||
                        semanticScores is not null && (semanticScores.Model != scores.Model || !semanticScores.Labels.SequenceEqual(scores.Labels, StringComparer.Ordinal)))
                        throw new InvalidDataException("Invalid or inconsistent full-song semantic profile.");
                    // Weighting by chunk seconds makes a 5 s tail count half as much as a full
                    // chunk.
                    var windowSeconds = count / (double)SemanticRate;
                    for (var i = 0; i < meanScores.Length; i++) meanScores[i] += scores.Scores[i] * windowSeconds;
                    for (var i = 0; i < meanEmbedding.Length; i++) meanEmbedding[i] += scores.Embedding[i] * windowSeconds;
                    semanticSeconds += windowSeconds;
                    semanticScores = scores;
                }
            }
            if (semanticScores is null || semanticSeconds <= 0) throw new InvalidDataException("No audible audio windows were available for semantic analysis.");
            // The summed embedding is renormalized to unit length. Its norm divided by total
            // seconds, at most 1 for unit inputs, reaches 1 only when all chunks point the same
            // way, and is kept as semanticEnergy.
            var norm = Math.Sqrt(meanEmbedding.Sum(value => value * value));
            if (!double.IsFinite(norm) || norm < 1e-12) throw new InvalidDataException("The full-song audio embedding is empty.");
            semanticEnergy = Math.Clamp(norm / semanticSeconds, 0d, 1d);
            semanticScores = semanticScores with
            {
                Scores = meanScores.Select(value => (float)(value / semanticSeconds)).ToArray(),
                Embedding = meanEmbedding.Select(value => (float)(value / norm)).ToArray()
            };
            // The first 16 averaged scores overwrite features 176–191 of the returned feature
            // vector.
            Array.Copy(semanticScores.Scores, 0, mixFeatures, 176, 16);
        }
        var (key, keyConfidence) = TonalFeatures.Summary(mixFeatures, 128);
        // Chord summary reads the averaged 24 values at 152–175.
        var (chord, chordConfidence) = TonalFeatures.Summary(mixFeatures, 152);
        var style = StyleAnalysis.Describe(semanticScores, sections.ToArray(), acousticSections.ToArray(), semanticSeconds, semanticEnergy);
        var result = fingerprint with
        {
            Features = mixFeatures,
            SimilarityVersion = SimilarityFormat.Version,
            SimilarityAnalyzedSeconds = analyzedSeconds,
            SimilarityStartsSeconds = sectionStarts.ToArray(),
            ChordSections = sections.ToArray(),
            AcousticSections = acousticSections.ToArray(),
            Music = new(key, keyConfidence, chord, chordConfidence, semanticScores?.Model ?? "", semanticScores?.Labels ?? [], semanticScores?.Scores ?? []) { Style = style }
        };
        // With a semantic analyzer, the assembled result must pass the Strong current-analysis
        // check; without one, it is returned unchecked.
        return semantics is null || AnalysisFormat.IsCurrentAnalysis(result, AnalysisStrength.Strong)
            ? result
            : throw new InvalidDataException("The full-song analysis profile failed validation.");
    }
}
