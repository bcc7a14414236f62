/*
 * Turns per-section chord events, acoustic sections and semantic classifier scores into one
 * StyleCharacteristics profile, checks such a profile against fixed shapes and ranges, and scores
 * how far apart two profiles are. Describe merges touching equal chords across sections, weights
 * tempo and rhythm by beat confidence, builds a harmonic-rhythm histogram and a table of
 * three-chord motifs, and reads dynamic range from energy percentiles. Distance's motif comparison
 * walks both progressions together, so it needs them in ascending pattern order, which Describe
 * produces and IsValid requires.
 */
using System.IO;

namespace Privelix.AudioAnalysis;

public static class StyleAnalysis {
	/// <summary>
	/// Describe reads the voice block at offset 16 and the instrument block at offset 20 of the
	/// semantic scores; 16 + 4 + 24 = 44.
	/// </summary>
	public const int BaseSemanticCount = 16, VoiceCount = 4, InstrumentCount = 24, SemanticCount = 44, EmbeddingCount = 512, HarmonicRhythmCount = 16;

	public static bool IsValid(StyleCharacteristics style) {
		bool Estimate(DescriptorEstimate? value, int count) => value is not null && !string.IsNullOrWhiteSpace(value.Label) && double.IsFinite(value.Confidence) && value.Confidence is >= 0 and <= 1 &&
			value.Scores is { Length: var length } && length == count && value.Scores.All(score => float.IsFinite(score) && score is >= 0 and <= 1);
		bool Vector(float[]? values, int count) => values is { Length: var length } && length == count && values.All(v => float.IsFinite(v) && v is >= 0 and <= 1);
		// The embedding's squared norm must lie within 0.01 of 1, so Distance can treat the dot
		// product as cosine similarity.
		return style is not null && Estimate(style.Vocals, VoiceCount) && Estimate(style.LeadInstrument, InstrumentCount) &&
			style.AudioEmbedding is { Length: EmbeddingCount } && style.AudioEmbedding.All(float.IsFinite) &&
			Math.Abs(style.AudioEmbedding.Sum(v => (double)v * v) - 1) <= .01 && Vector(style.Rhythm, TemporalFeatures.RhythmCount) && Vector(style.EnergyEnvelope, TemporalFeatures.EnvelopeCount) && Vector(style.OnsetEnvelope, TemporalFeatures.EnvelopeCount) && Vector(style.HarmonicRhythm, HarmonicRhythmCount) &&
			double.IsFinite(style.Tempo) && style.Tempo is >= 0 and <= 300 && double.IsFinite(style.BeatConfidence) &&
			style.BeatConfidence is >= 0 and <= 1 && double.IsFinite(style.DynamicRangeDb) && style.DynamicRangeDb is >= 0 and <= 120 &&
			double.IsFinite(style.AnalyzedSeconds) && style.AnalyzedSeconds > 0 && double.IsFinite(style.SemanticSeconds) && style.SemanticSeconds > 0 && style.SemanticSeconds <= style.AnalyzedSeconds + .5 && double.IsFinite(style.SemanticConsistency) && style.SemanticConsistency is >= 0 and <= 1 && double.IsFinite(style.ProgressionConfidence) && style.ProgressionConfidence is >= 0 and <= 1 &&
			style.Progression is { Length: <= 64 } && style.Progression.All(motif => motif.Pattern is >= 0 and < 2048 && float.IsFinite(motif.Weight) && motif.Weight is >= 0 and <= 1) &&
			style.Progression.Zip(style.Progression.Skip(1)).All(pair => pair.First.Pattern < pair.Second.Pattern);
	}

	public static StyleCharacteristics Describe(SemanticScores? semantic, ChordSection[] sections, AcousticSection[] acoustic, double semanticSeconds, double semanticConsistency) {
		// Slices one block of scores; the label counts only when the top score is at least .55 and
		// leads the runner-up by .15.
		DescriptorEstimate Estimate(int offset, int count) {
			// Without semantic scores the descriptor is "uncertain" with zero confidence and
			// all-zero scores.
			if (semantic is null) return new("uncertain", 0, new float[count]);
			float[] scores = semantic.Scores.Skip(offset).Take(count).ToArray();
			if (scores.Length != count || scores.Any(v => !float.IsFinite(v)))
				throw new InvalidDataException("Incomplete style semantic estimates.");
			int[] top = Enumerable.Range(0, count).OrderByDescending(i => scores[i]).Take(2).ToArray();
			double margin = scores[top[0]] - scores[top[1]];
			bool knownClass = scores[top[0]] >= .55 && margin >= .15;
			// Keeps the text after the first colon, or the whole label if it has none.
			string label = semantic.Labels[offset + top[0]].Split(':', 2)[^1];
			// Confidence is one minus normalized entropy: four scores of .25 give 1 +
			// ln(.25)/ln(4) = 0, while a one-hot block gives 1.
			double entropy = 1 + scores.Sum(value => value > 0 ? value * Math.Log(value) : 0) / Math.Log(count);
			return new(knownClass ? label : "uncertain", Math.Clamp(entropy, 0, 1), scores);
		}

		var semanticStyle = Estimate(BaseSemanticCount, VoiceCount);
		// A second base score of at least .7 forces "instrumental", with confidence equal to that
		// score minus the first.
		if (semantic is not null && semantic.Scores[1] >= .7)
			semanticStyle = new("instrumental", semantic.Scores[1] - semantic.Scores[0], [0, 0, 0, 1]);
		var motifTotals = new Dictionary<int, double>();
		var harmonicRhythm = new float[HarmonicRhythmCount];
		var flattened = new List<ChordEvent>();
		// Events become absolute times; an event continuing the same chord within 10 ms extends
		// the previous one with duration-weighted confidence, so 2 s at .8 plus 1 s at .5 becomes
		// 3 s at .7.
		foreach (var section in sections.OrderBy(s => s.StartSeconds))
			foreach (var raw in section.Events) {
				var stamped = raw with { StartSeconds = raw.StartSeconds + section.StartSeconds };
				if (flattened.Count > 0 && flattened[^1].Chord == stamped.Chord && Math.Abs(flattened[^1].StartSeconds + flattened[^1].DurationSeconds - stamped.StartSeconds) < .01) {
					var previous = flattened[^1];
					flattened[^1] = previous with {
						DurationSeconds = previous.DurationSeconds + stamped.DurationSeconds,
						Confidence = (previous.Confidence * previous.DurationSeconds + stamped.Confidence * stamped.DurationSeconds) / (previous.DurationSeconds + stamped.DurationSeconds)
					};
					continue;
				}
				flattened.Add(stamped);
			}
		// Sections weigh by duration times beat confidence: 10 s at 120 BPM (1.0) and 10 s at 90
		// BPM (.5) give covered 15 and tempo (1200 + 450) / 15 = 110.
		var tempoSections = acoustic.Where(s => s.Tempo > 0).ToArray();
		double coveredSeconds = tempoSections.Sum(s => s.DurationSeconds * s.BeatConfidence);
		double tempo = coveredSeconds > 0 ? tempoSections.Sum(s => s.Tempo * s.DurationSeconds * s.BeatConfidence) / coveredSeconds : 0;
		double chordSeconds = 0, analyzedSeconds = 0;
		// AnalyzedSeconds sums chord sections, not acoustic ones; events with negative Chord add
		// nothing to chordSeconds.
		foreach (var section in sections) {
			analyzedSeconds += section.DurationSeconds;
			foreach (var item in section.Events)
				if (item.Chord >= 0) chordSeconds += item.DurationSeconds * item.Confidence;
		}
		foreach (var candidate in flattened.Where(c => c.Chord >= 0)) {
			// Bins chord length in beats (100 BPM if tempo is unknown) by half octaves from 1/8
			// beat: 2 s at 120 BPM is 4 beats, (2 + 3) * 2 = bin 10; longer than about 22 beats
			// lands in bin 15.
			int log = Math.Clamp((int)Math.Round((Math.Log2(Math.Max(candidate.DurationSeconds * (tempo > 0 ? tempo : 100) / 60, .125)) + 3) * 2), 0, HarmonicRhythmCount - 1);
			harmonicRhythm[log] += (float)(candidate.DurationSeconds * candidate.Confidence);
		}
		// Normalizes the histogram to sum 1 when any chord mass exists.
		double beatMass = harmonicRhythm.Sum(v => (double)v);
		if (beatMass > 0)
			for (int i = 0; i < harmonicRhythm.Length; i++) harmonicRhythm[i] /= (float)beatMass;
		for (int index = 2; index < flattened.Count; index++) {
			var a = flattened[index - 2]; var b = flattened[index - 1]; var c = flattened[index];
			// Only three chords that all have Chord ≥ 0 and follow each other within 10 ms form a
			// motif.
			if (a.Chord < 0 || b.Chord < 0 || c.Chord < 0 || b.StartSeconds - a.StartSeconds - a.DurationSeconds > .01 || c.StartSeconds - b.StartSeconds - b.DurationSeconds > .01)
				continue;
			int firstMotion = ((b.Chord % 12 - a.Chord % 12) + 12) % 12;
			int secondMotion = ((c.Chord % 12 - b.Chord % 12) + 12) % 12;
			// Motions are root intervals mod 12, so transposed progressions match; chords 0, 5, 7
			// give 5 << 3 | 2 << 7 = 296.
			int pattern = a.Chord / 12 | (b.Chord / 12) << 1 | (c.Chord / 12) << 2 | firstMotion << 3 | secondMotion << 7;
			double weight = Math.Min(a.Confidence, Math.Min(b.Confidence, c.Confidence));
			motifTotals[pattern] = motifTotals.GetValueOrDefault(pattern) + weight;
		}
		// Keeps the 64 heaviest motifs, ties broken by pattern, then rescales weights to sum 1 and
		// sorts by pattern.
		var ranked = motifTotals.OrderByDescending(p => p.Value).ThenBy(p => p.Key).Take(64).ToArray();
		double total = ranked.Sum(p => p.Value);
		var motifs = ranked.OrderBy(p => p.Key).Select(p => new ChordMotif(p.Key, (float)(p.Value / Math.Max(total, 1e-12)))).ToArray();
		var rhythm = new float[TemporalFeatures.RhythmCount];
		// Rhythm uses the same beat-confidence weights as tempo and stays zero when no section has
		// a tempo.
		if (coveredSeconds > 0)
			for (int i = 0; i < rhythm.Length; i++)
				rhythm[i] = (float)Math.Clamp(tempoSections.Sum(s => s.Rhythm[i] * s.DurationSeconds * s.BeatConfidence) / coveredSeconds, 0, 1);
		var energyEnvelope = TemporalFeatures.SongEnvelope(acoustic, false);
		var onsetEnvelope = TemporalFeatures.SongEnvelope(acoustic, true);
		// Each energy sample weighs its section's duration divided by sample count, sorted by
		// level.
		var levels = acoustic.SelectMany(s => s.Energy.Select(value => (value, s.DurationSeconds / s.Energy.Length))).OrderBy(v => v.value).ToArray();
		// Returns the first level whose cumulative weight reaches the fraction; with no samples it
		// returns 0.
		double Percentile(double fraction) {
			double desired = levels.Sum(v => v.Item2) * fraction, count = 0;
			foreach (var level in levels) {
				count += level.Item2;
				if (count >= desired) return level.value;
			}
			return levels.LastOrDefault().value;
		}
		// Both percentiles are floored at 1e-6 before the ratio, so .5 over .05 gives 20 dB.
		double range = 20 * Math.Log10(Math.Max(1e-6, Percentile(.95)) / Math.Max(1e-6, Percentile(.1)));
		return new StyleCharacteristics(
			semanticStyle,
			Estimate(BaseSemanticCount + VoiceCount, InstrumentCount),
			motifs,
			motifs.Length == 0 ? 0 : Math.Clamp(chordSeconds / Math.Max(analyzedSeconds, 1e-12), 0, 1)
		) {
			// An absent semantic result leaves an empty embedding, which IsValid rejects.
			AudioEmbedding = semantic?.Embedding ?? [],
			Rhythm = rhythm,
			EnergyEnvelope = energyEnvelope,
			OnsetEnvelope = onsetEnvelope,
			HarmonicRhythm = harmonicRhythm,
			Tempo = tempo,
			BeatConfidence = Math.Clamp(coveredSeconds / Math.Max(analyzedSeconds, 1e-12), 0, 1),
			DynamicRangeDb = Math.Clamp(range, 0, 120),
			AnalyzedSeconds = analyzedSeconds,
			SemanticSeconds = semanticSeconds,
			SemanticConsistency = semanticConsistency
		};
	}

	/// <summary>
	/// Equal nulls are distance 0; a single null is a fixed 1.5.
	/// </summary>
	public static double Distance(StyleCharacteristics? a, StyleCharacteristics? b) {
		if (a is null && b is null) return 0;
		if (a is null || b is null) return 1.5;
		double harmonicCommon = 0; int i = 0, j = 0;
		// Merge walk over both sorted progressions sums the smaller weight of each shared pattern,
		// giving their overlap.
		while (i < a.Progression.Length && j < b.Progression.Length) {
			var left = a.Progression[i];
			var right = b.Progression[j];
			if (left.Pattern == right.Pattern) {
				harmonicCommon += Math.Min(left.Weight, right.Weight);
				i++; j++;
			} else if (left.Pattern < right.Pattern)
				i++;
			else j++;
		}
		double progression = a.Progression.Length == 0 || b.Progression.Length == 0
			? 0 : (1 - Math.Clamp(harmonicCommon, 0, 1)) * Math.Min(a.ProgressionConfidence, b.ProgressionConfidence);
		double semanticCosine = 0;
		// Indexes b by a's length, relying on equal embedding lengths as IsValid enforces.
		for (int index = 0; index < a.AudioEmbedding.Length; index++) semanticCosine += (double)a.AudioEmbedding[index] * b.AudioEmbedding[index];
		double semantic = Math.Clamp(1 - semanticCosine, 0, 2);
		double beatConfidence = Math.Min(a.BeatConfidence, b.BeatConfidence);
		double rhythm = MeanAbsolute(a.Rhythm, b.Rhythm) * beatConfidence;
		double tempo = a.Tempo > 0 && b.Tempo > 0 ? Math.Abs(Math.Log2(a.Tempo / b.Tempo)) : 0;
		// Tempo gap is in octaves, with double or half time treated as near: 120 against 60 gives
		// min(1, .15) = .15, while 120 against 90 keeps .415.
		tempo = Math.Min(tempo, Math.Abs(tempo - 1) + .15) * beatConfidence;
		// A dynamic-range gap of 60 dB counts as 1.
		double dynamics = MeanAbsolute(a.EnergyEnvelope, b.EnergyEnvelope) + MeanAbsolute(a.OnsetEnvelope, b.OnsetEnvelope) + Math.Abs(a.DynamicRangeDb - b.DynamicRangeDb) / 60;
		// Mean absolute difference times 16 times .5 is half the L1 distance, between 0 and 1 for
		// normalized histograms.
		double harmonicRhythm = MeanAbsolute(a.HarmonicRhythm, b.HarmonicRhythm) * HarmonicRhythmCount * .5 *
			Math.Min(a.ProgressionConfidence, b.ProgressionConfidence);
		return semantic * 4 + Compare(a.Vocals, b.Vocals) * .8 + Compare(a.LeadInstrument, b.LeadInstrument) * .8 + progression + harmonicRhythm * .4 + rhythm * .8 + tempo * .6 + dynamics * .35;
	}

	/// <summary>
	/// Half the L1 distance between score vectors, scaled by the smaller confidence; mismatched or
	/// empty vectors contribute 0.
	/// </summary>
	internal static double Compare(DescriptorEstimate x, DescriptorEstimate y) => x.Scores.Length != y.Scores.Length || x.Scores.Length == 0
		? 0 : x.Scores.Zip(y.Scores).Sum(v => (double)Math.Abs(v.First - v.Second)) * .5 * Math.Min(x.Confidence, y.Confidence);
	/// <summary>
	/// Assumes y is at least as long as x; an empty x yields 0.
	/// </summary>
	internal static double MeanAbsolute(float[] x, float[] y) => x.Select((v, i) => (double)Math.Abs(v - y[i])).Sum() / Math.Max(1, x.Length);
}
