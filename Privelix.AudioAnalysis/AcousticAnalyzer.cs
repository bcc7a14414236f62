/*
 * Turns raw float samples into an analysis signature, compares those signatures, and manages when
 * analysis is run, reused or saved. Analyze splits the samples into Hann-windowed frames and takes
 * an FFT of each. From each frame it builds fingerprint bits that track timbre-slope changes,
 * running statistics over spectral, cepstral and chroma features, and optional chord and loudness
 * timelines, then folds these into a fixed-layout descriptor. FingerprintSimilarity scores two
 * signatures by how many of their reliable bits agree across small frame offsets.
 * AnalysisEligibility decides whether a saved row is still usable. AnalysisEngine reuses a current
 * cached result or runs a fresh analysis, checks that the source file did not change meanwhile,
 * saves the result or records the failure, and supports matching and mixing over the stored
 * catalog.
 */
using System.Buffers.Binary;
using System.Numerics;
using System.Security.Cryptography;
using System.Text.Json;
using Privelix.LocalStorage;

namespace Privelix.AudioAnalysis;

public static class AcousticAnalyzer
{
    /// <summary>
    /// Only complete frames are analyzed: a frame starts every hopSize samples, and a tail shorter
    /// than frameSize adds to the reported duration only. collectStyle controls the per-hop RMS
    /// list, the chord windows and both section lists. allowSilence skips the audible-signal check.
    /// </summary>
    public static AudioSignature Analyze(float[] samples, CancellationToken cancellationToken = default,
        bool allowSilence = false, bool collectStyle = true)
    {
        if (samples.Length < 4096)
            throw new AudioContentException("Insufficient audio for analysis.");
        const int frameSize = AnalysisFormat.WindowSize, hopSize = AnalysisFormat.HopSize;
        // Spectral loops start at index 1, so bin 0 (the DC term) never enters any feature.
        // chromaOffset is where the 12 chroma values sit inside each frame's 36-slot cepstrum
        // array.
        const int bins = 1025, bandCount = 26, chromaOffset = 24;
        const double sampleRate = AnalysisFormat.SampleRate, highFrequency = 5000, lowFrequency = 40;
        // Mel converts hertz to mels with the 2595·log10(1 + f/700) formula, and Inverse is its
        // exact inverse.
        static double Mel(double frequency) => 2595 * Math.Log10(1 + frequency / 700);
        static double Inverse(double mel) => 700 * (Math.Pow(10, mel / 2595) - 1);
        double lowMel = Mel(lowFrequency), highMel = Mel(highFrequency);
        // Builds 28 edge points spaced evenly in mel from 40 Hz to 5000 Hz and converts each to a
        // bin index with f·frameSize/sampleRate, clamped to 1..1024. Mel band m is a triangle over
        // edges m, m+1 and m+2.
        int[] melBins = Enumerable.Range(0, bandCount + 2).Select(i =>
            Math.Clamp((int)(Inverse(lowMel + (highMel - lowMel) * i / (bandCount + 1)) * frameSize / sampleRate), 1, bins - 1)).ToArray();

        const int timbreBands = 32;
        // Hann window: 0 at both ends and 1 in the middle, which tapers each frame before the FFT.
        double[] window = Enumerable.Range(0, frameSize)
            .Select(i => .5 - .5 * Math.Cos(2 * Math.PI * i / (frameSize - 1))).ToArray();
        var real = new double[frameSize]; var imaginary = new double[frameSize];
        var power = new double[bins]; var previousTimbre = new double[timbreBands + 1];
        var previousPower = new double[bins]; var previousCepstrum = new double[12];
        var frames = new List<uint>();
        var reliability = new List<uint>();
        var onset = new List<double>();

        // Sets 34 band edges spaced geometrically from 70 Hz (i = 0) to 5000 Hz (i = 33), giving
        // 33 timbre bands. Band b spans bounds[b] up to, but not including, bounds[b+1].
        var bounds = Enumerable.Range(0, timbreBands + 2).Select(i =>
            Math.Clamp((int)Math.Round(70 * Math.Pow(highFrequency / 70, i / (double)(timbreBands + 1)) * frameSize / sampleRate), 1, bins - 1)).ToArray();
        // Running-statistics accumulators in Welford form. mean holds the running average and
        // variance holds the summed squared deviations, which are divided by n-1 only when the
        // descriptor is built.
        double[] mean = new double[84], variance = new double[84];
        double[] cepstrumMean = new double[36], cepstrumSquare = new double[36], keyWindow = new double[12];
        // Indexed by the value TonalFeatures.Chord returns, and summed over audible frames whose
        // match strength is above .01.
        double[] keyStrength = new double[24];
        var timedChords = new List<ChordEvent>();
        double chordStart = 0; int chordFrames = 0; int chordAudibleFrames = 0;
        // Turns the chroma gathered since chordStart into one chord event. The label is -1 when
        // strength is below .02 or when fewer than half the frames were audible. Confidence is
        // strength/.12 clamped to 1, so a strength of .06 gives .5. An event with the same label
        // as the previous one extends it, using a duration-weighted confidence: 0.5 s at .5 plus
        // 0.5 s at 1.0 becomes 1.0 s at .75.
        void CloseChordWindow(double end)
        {
            // An empty or zero-length window adds no event and does not move chordStart.
            if (end <= chordStart || chordFrames == 0) return;
            int chord = TonalFeatures.Chord(keyWindow, out double strength);
            bool reliable = strength >= .02 && chordAudibleFrames * 2 >= chordFrames;
            int label = reliable ? chord : -1;
            double confidence = reliable ? Math.Clamp(strength / .12, 0, 1) : 0;
            double seconds = end - chordStart;
            if (timedChords.Count > 0 && timedChords[^1].Chord == label)
            {
                var previous = timedChords[^1];
                timedChords[^1] = previous with { DurationSeconds = previous.DurationSeconds + seconds,
                    Confidence = (previous.Confidence * previous.DurationSeconds + confidence * seconds) / (previous.DurationSeconds + seconds) };
            }
            else timedChords.Add(new ChordEvent(chordStart, seconds, label, confidence));
            // Clearing the chroma sum and counters here makes the next window start empty at the
            // end of this one.
            Array.Clear(keyWindow);
            chordStart = end;
            chordFrames = chordAudibleFrames = 0;
        }
        var hopRms = new List<double>();
        double rmsSum = 0, rmsSquare = 0, centroidSum = 0, rolloffSum = 0, flatnessSum = 0, onsetSum = 0;
        int frameCount = 0;
        long audibleHops = 0;
        for (int start = 0; start + frameSize <= samples.Length; start += hopSize)
        {
            cancellationToken.ThrowIfCancellationRequested();
            double sum = 0, squareSum = 0;
            for (int i = 0; i < frameSize; i++)
            { double value = samples[start + i]; sum += value; squareSum += value * value; }
            // RMS is taken from the raw samples, before the frame mean is removed, so a DC offset
            // still counts as level.
            double rms = Math.Sqrt(squareSum / frameSize);
            if (collectStyle) hopRms.Add(rms);
            if (rms > 0.00003) audibleHops++;
            // Subtracting the frame mean stops a DC offset from leaking into the low bins through
            // the window.
            double frameMean = sum / frameSize;
            for (int i = 0; i < frameSize; i++)
            {
                real[i] = (samples[start + i] - frameMean) * window[i]; imaginary[i] = 0;
            }
            Transform(real, imaginary);

            // total starts at 1e-20, and each power gets 1e-20 added, so a silent frame never
            // divides by zero or takes the log of zero.
            double total = 1e-20, centroid = 0, logSum = 0;
            for (int k = 1; k < bins; k++)
            {
                power[k] = real[k] * real[k] + imaginary[k] * imaginary[k] + 1e-20;
                total += power[k];
                centroid += k * power[k];
                logSum += Math.Log(power[k]);
            }
            double[] timbre = new double[timbreBands + 1];
            // The Math.Max bound makes every band cover at least one bin, even when rounding and
            // clamping give two neighbouring edges the same value.
            for (int b = 0; b <= timbreBands; b++)
                for (int bin = bounds[b]; bin < Math.Max(bounds[b] + 1, bounds[b + 1]) && bin < bins; bin++)
                    timbre[b] += power[bin];
            for (int b = 0; b <= timbreBands; b++) timbre[b] /= total;
            uint frameDescriptor = 0, reliable = 0;
            // The first frame has no predecessor, so frames and reliability each end up with one
            // entry fewer than the number of frames analyzed.
            if (frameCount > 0)
            {
                for (int b = 0; b < timbreBands; b++)
                {
                    // Bit b is set when the energy step between bands b and b+1 grew compared with
                    // the previous frame. Its reliability bit is set only when that change exceeds
                    // .0001 in magnitude. The 32 band pairs fill one uint.
                    double difference = timbre[b] - timbre[b + 1] - (previousTimbre[b] - previousTimbre[b + 1]);
                    if (difference > 0) frameDescriptor |= 1u << b;
                    if (Math.Abs(difference) > .0001) reliable |= 1u << b;
                }
                reliability.Add(reliable);
                frames.Add(frameDescriptor);
            }
            previousTimbre = timbre;

            var chroma = new double[12]; double flux = 0; double cumulative = 0; int rolloff = bins - 1;
            bool rolloffFound = false;
            for (int k = 1; k < bins; k++)
            {
                // Flux counts only rises in the normalized spectrum, squared and later
                // square-rooted. Because previousPower starts at zero, the first frame's flux is
                // the norm of its whole normalized spectrum.
                double normalized = power[k] / total;
                double delta = normalized - previousPower[k];
                if (delta > 0) flux += delta * delta;
                previousPower[k] = normalized;
                cumulative += power[k];
                // Rolloff is the first bin where cumulative power reaches 85% of the total. If
                // that never happens, it stays at the last bin.
                if (!rolloffFound && cumulative >= total * .85) { rolloff = k; rolloffFound = true; }
                double frequency = k * sampleRate / frameSize;
                if (frequency >= 55 && frequency <= highFrequency)
                {
                    // Rounds the bin frequency to the nearest MIDI note, where 69 is 440 Hz. For
                    // example, 220 Hz gives 69 - 12 = 57, which is pitch class 9. The double
                    // modulo keeps the class in 0..11.
                    int pitch = (int)Math.Round(69 + 12 * Math.Log2(frequency / 440));
                    chroma[((pitch % 12) + 12) % 12] += normalized;
                }
            }
            flux = Math.Sqrt(flux);
            onset.Add(flux);

            // Mel cepstrum: log filter-bank energies followed by DCT-II.
            var mel = new double[bandCount];
            for (int m = 0; m < bandCount; m++)
            {
                int left = melBins[m], middle = melBins[m + 1], right = melBins[m + 2]; double value = 0;
                for (int k = left; k < right && k < bins; k++)
                {
                    // The triangle weight rises from left to middle and falls to right.
                    // Math.Max(1, …) prevents division by zero when clamped edges coincide.
                    double weight = k <= middle ? (double)(k - left) / Math.Max(1, middle - left)
                        : (double)(right - k) / Math.Max(1, right - middle);
                    value += weight * power[k] / total;
                }
                mel[m] = Math.Log(value + 1e-12);
            }
            var cepstrum = new double[36];
            // Computes DCT-II coefficients 1 to 12 of the log mel energies. Coefficient 0 is not
            // computed, and slots 12–23 of cepstrum are never written.
            for (int index = 1; index <= 12; index++)
            {
                double value = 0;
                for (int m = 0; m < bandCount; m++) value += mel[m] * Math.Cos(Math.PI * index * (m + .5) / bandCount);
                cepstrum[index - 1] = value / bandCount;
            }

            double chromaSum = chroma.Sum() + 1e-12;
            int key = TonalFeatures.Chord(chroma, out double primaryStrength);
            if (primaryStrength > .01 && rms > .00003) keyStrength[key] += primaryStrength;
            // The chord window counts every frame, but only audible frames add their
            // sum-normalized chroma.
            if (collectStyle) { chordFrames++; if (rms > .00003) { chordAudibleFrames++; for (int i = 0; i < 12; i++) keyWindow[i] += chroma[i] / chromaSum; } }
            double hopEnd = (start + frameSize) / sampleRate;
            // Windows close once a hop's end time is at least 0.5 s past chordStart, so they
            // follow hop boundaries rather than exact half-seconds.
            if (collectStyle && hopEnd - chordStart >= .5) CloseChordWindow(hopEnd);
            for (int i = 0; i < 12; i++) cepstrum[chromaOffset + i] = chroma[i] / chromaSum;
            var features = new double[84];
            // Per-frame feature layout: 0–11 hold chroma, 12–23 hold the absolute change of each
            // cepstral coefficient since the previous frame (0 on the first frame), and 24–49 and
            // 50–75 each hold the log mel energies. The two mel copies let the descriptor report
            // the mean of one and the standard deviation of the other.
            for (int i = 0; i < 12; i++) { features[i] = cepstrum[chromaOffset + i]; features[12 + i] = frameCount == 0 ? 0 : Math.Abs(cepstrum[i] - previousCepstrum[i]); previousCepstrum[i] = cepstrum[i]; }
            for (int i = 0; i < bandCount; i++)
                features[24 + i] = features[50 + i] = mel[i];
            // meanBin is the spectral centroid scaled to 0..1. Here, flatness collects the
            // power-weighted squared distance from that centroid, so its square root at slot 77 is
            // the spectral spread.
            double entropy = 0, flatness = 0, meanBin = centroid / total / (bins - 1);
            for (int k = 1; k < bins; k++)
            {
                double share = power[k] / total; entropy -= share * Math.Log(share + 1e-20);
                double distance = (double)k / (bins - 1) - meanBin;
                flatness += share * distance * distance;
            }
            double peak = 0; int zero = 0;
            for (int i = 0; i < frameSize; i++)
            {
                peak = Math.Max(peak, Math.Abs(samples[start + i]));
                // A zero crossing is any sign change between neighbouring samples, with exactly
                // zero counted as non-negative.
                if (i > 0 && (samples[start + i] >= 0) != (samples[start + i - 1] >= 0)) zero++;
            }
            // Dividing by ln(1024) scales the entropy so that a perfectly flat spectrum scores
            // about 1.
            features[76] = entropy / Math.Log(bins - 1);
            features[77] = Math.Sqrt(flatness);
            features[78] = zero / (double)frameSize;
            // Log crest factor: peak amplitude relative to RMS, with 1e-8 keeping silence finite.
            features[79] = Math.Log(1 + peak / (rms + 1e-8));
            features[80] = Math.Log(rms + 1e-8);
            features[81] = meanBin;
            features[82] = flux;
            features[83] = cepstrum.Skip(chromaOffset).Max();
            ++frameCount;
            // Welford update. After n frames, mean[i] is the average and variance[i]/(n-1) is the
            // sample variance.
            for (int i = 0; i < features.Length; i++)
            {
                double delta = features[i] - mean[i]; mean[i] += delta / frameCount;
                variance[i] += delta * (features[i] - mean[i]);
            }
            for (int i = 0; i < cepstrum.Length; i++)
            {
                double delta = cepstrum[i] - cepstrumMean[i];
                cepstrumMean[i] += delta / frameCount;
                cepstrumSquare[i] += delta * (cepstrum[i] - cepstrumMean[i]);
            }
            rmsSum += rms; rmsSquare += rms * rms; centroidSum += meanBin;
            rolloffSum += rolloff / (double)(bins - 1);
            // Spectral flatness: the geometric mean of the bin powers divided by their arithmetic
            // mean.
            flatnessSum += Math.Exp(logSum / (bins - 1)) / (total / (bins - 1)); onsetSum += flux;
        }

        // Requires audible hops to cover at least 5512 samples, counted as hop count times
        // hopSize.
        if (!allowSilence && audibleHops * hopSize < 5512)
            throw new AudioContentException("Audio contains insufficient non-silent signal.");
        var tempo = EstimateTempo(onset);
        var descriptor = new float[AnalysisFormat.FeatureCount];
        // Descriptor layout: 0–11 hold cepstral means, 12–23 their standard deviations, and 24–35
        // mean chroma.
        for (int i = 0; i < 12; i++)
        {
            descriptor[i] = (float)cepstrumMean[i];
            descriptor[12 + i] = (float)Math.Sqrt(cepstrumSquare[i] / Math.Max(1, frameCount - 1));
            descriptor[24 + i] = (float)cepstrumMean[24 + i];
        }
        // Stored as ln(bpm/100), so 200 BPM gives about .693. When no tempo is found, it uses 100
        // and stores 0.
        descriptor[36] = (float)Math.Log((tempo.bpm > 0 ? tempo.bpm : 100) / 100d);
        descriptor[37] = (float)tempo.confidence;
        descriptor[38] = (float)(centroidSum / frameCount);
        descriptor[39] = (float)(rolloffSum / frameCount); descriptor[40] = (float)(flatnessSum / frameCount);
        descriptor[41] = (float)(onsetSum / frameCount); descriptor[42] = (float)Math.Log(rmsSum / frameCount + 1e-8);
        // Standard deviation of RMS from E[x²] - E[x]², clamped at 0 in case rounding makes the
        // difference negative.
        descriptor[43] = (float)Math.Sqrt(Math.Max(0, rmsSquare / frameCount - Math.Pow(rmsSum / frameCount, 2)));
        // Slots 44–127 copy the 84 feature statistics. Chroma (0–11), the second mel copy (50–75)
        // and slots 80–82 store standard deviations; all other slots store means.
        for (int i = 0; i < 84; i++)
            descriptor[44 + i] =
                i < 12 || i is >= 50 and < 76 || i is >= 80 and < 83
                ? (float)Math.Sqrt(variance[i] / Math.Max(1, frameCount - 1)) : (float)mean[i];
        TonalFeatures.Keys(descriptor);

        double keyTotal = keyStrength.Sum();
        // Slots 152–175 become a key distribution that sums to 1. They stay zero when no audible
        // frame passed the strength threshold.
        if (keyTotal > 0)
            for (int i = 0; i < 24; i++) descriptor[152 + i] = (float)(keyStrength[i] / keyTotal);
        // Closes the final partial window at the full duration so the trailing audio still gets a
        // chord event.
        if (collectStyle) CloseChordWindow(samples.Length / sampleRate);

        var fingerprint = new byte[frames.Count * 4];
        for (int i = 0; i < frames.Count; i++) BinaryPrimitives.WriteUInt32LittleEndian(fingerprint.AsSpan(i * 4, 4), frames[i]);
        // The checksum hashes only the fingerprint bits, written little-endian, so reliability
        // masks and the descriptor do not affect it.
        string checksum = "mcafp1:" + Convert.ToHexString(SHA256.HashData(fingerprint)).ToLowerInvariant();
        return new AudioSignature(AnalysisFormat.Version, checksum, frames.ToArray(), reliability.ToArray(), descriptor,
            samples.Length / sampleRate, tempo.bpm, tempo.confidence)
        { ChordSections = collectStyle ? [new ChordSection(0, samples.Length / sampleRate, timedChords.ToArray())] : [],
            AcousticSections = collectStyle ? [TemporalFeatures.Describe(hopRms, onset, samples.Length / sampleRate, tempo.bpm, tempo.confidence)] : [] };
    }

    // Autocorrelation tempo estimate on the onset envelope between 55 and 200 BPM.
    static (double bpm, double confidence) EstimateTempo(List<double> onset)
    {
        // The onset list half-wave rectifies around its mean, and the best lag L is the one with
        // the highest normalized autocorrelation. That lag converts to 60·framesPerSecond/L BPM.
        // The lag range stops at a third of the envelope length, so if that falls below minimumLag
        // no lag is tried and (0, 0) is returned.
        if (onset.Count < 64) return (0, 0);
        double average = onset.Average(), best = 0; int bestLag = 0;
        const double framesPerSecond = (double)AnalysisFormat.SampleRate / AnalysisFormat.HopSize;
        int minimumLag = (int)Math.Ceiling(framesPerSecond * 60 / 200);
        int maximumLag = Math.Min(onset.Count / 3, (int)Math.Floor(framesPerSecond * 60 / 55));
        for (int lag = minimumLag; lag <= maximumLag; lag++)
        {
            double product = 0, currentEnergy = 0, laggedEnergy = 0;
            for (int i = lag; i < onset.Count; i++)
            {
                double current = Math.Max(0, onset[i] - average), lagged = Math.Max(0, onset[i - lag] - average);
                product += current * lagged; currentEnergy += current * current; laggedEnergy += lagged * lagged;
            }
            double correlation = product / Math.Sqrt(currentEnergy * laggedEnergy + 1e-20);
            if (correlation > best) { best = correlation; bestLag = lag; }
        }
        // A peak correlation below .08 reports 0 BPM but still returns the correlation as the
        // confidence.
        return bestLag == 0 || best < .08 ? (0, best) : (60 * framesPerSecond / bestLag, Math.Clamp(best, 0, 1));
    }

    /// <summary>
    /// In-place iterative radix-2 forward FFT with no output scaling. Its bit-reversal step relies
    /// on the length being a power of two.
    /// </summary>
    static void Transform(double[] real, double[] imaginary)
    {
        int n = real.Length;
        // j is kept as the bit-reversed value of i: clearing the trailing set bits from the top
        // and then setting the next bit increments j in reversed order.
        for (int i = 1, j = 0; i < n; i++)
        {
            int bit = n >> 1;
            for (; (j & bit) != 0; bit >>= 1) j ^= bit;
            j ^= bit;
            if (i < j)
            {
                (real[i], real[j]) = (real[j], real[i]);
                (imaginary[i], imaginary[j]) = (imaginary[j], imaginary[i]);
            }
        }
        for (int length = 2; length <= n; length <<= 1)
        {
            double angle = -2 * Math.PI / length, stepCos = Math.Cos(angle), stepSin = Math.Sin(angle);
            for (int start = 0; start < n; start += length)
            {
                double cos = 1, sin = 0;
                for (int k = 0; k < length / 2; k++)
                {
                    int even = start + k, odd = even + length / 2;
                    double oddReal = cos * real[odd] - sin * imaginary[odd], oddImaginary = cos * imaginary[odd] + sin * real[odd];
                    real[odd] = real[even] - oddReal; imaginary[odd] = imaginary[even] - oddImaginary;
                    real[even] += oddReal; imaginary[even] += oddImaginary;
                    // Steps the twiddle factor by a rotation recurrence instead of calling Cos and
                    // Sin for every k.
                    double nextCos = cos * stepCos - sin * stepSin;
                    sin = cos * stepSin + sin * stepCos; cos = nextCos;
                }
            }
        }
    }

    /// <summary>
    /// Returns 0 for invalid signatures, for fingerprints shorter than 32 frames, or when
    /// reliability and frame lengths differ. A positive shift skips leading frames of a, and a
    /// negative shift skips those of b. Each shift is scored as the fraction of jointly reliable
    /// bits that agree, and the best score wins.
    /// </summary>
    public static double FingerprintSimilarity(AudioSignature a, AudioSignature b, int maximumShift = 24)
    {
        if (!AnalysisFormat.IsValid(a) || !AnalysisFormat.IsValid(b) || a.Frames.Length < 32 || b.Frames.Length < 32 ||
            a.Reliability.Length != a.Frames.Length || b.Reliability.Length != b.Frames.Length) return 0;
        double best = 0;
        for (int shift = -maximumShift; shift <= maximumShift; shift++)
        {
            int first = Math.Max(0, shift), other = Math.Max(0, -shift);
            int count = Math.Min(a.Frames.Length - first, b.Frames.Length - other);
            // Shifts with less than 90% overlap of the shorter fingerprint are skipped. With 100
            // frames each, a shift of 10 leaves 90 frames and is kept; a shift of 11 leaves 89 and
            // is skipped.
            if (count < Math.Min(a.Frames.Length, b.Frames.Length) * .9) continue;
            long errors = 0, comparable = 0, firstOnly = 0, otherOnly = 0;
            for (int i = 0; i < count; i++)
            {
                uint reliable = a.Reliability[first + i] & b.Reliability[other + i];
                comparable += BitOperations.PopCount(reliable);
                firstOnly += BitOperations.PopCount(a.Reliability[first + i]);
                otherOnly += BitOperations.PopCount(b.Reliability[other + i]);
                errors += BitOperations.PopCount((a.Frames[first + i] ^ b.Frames[other + i]) & reliable);
            }
            // Require a substantial overlap of reliable bits so a shift comparing only
            // a tiny fraction of frames cannot rank artificially high.
            if (comparable < count || comparable < Math.Min(firstOnly, otherOnly) * .4) continue;
            best = Math.Max(best, 1 - (double)errors / comparable);
        }
        return best;
    }
}

/// <summary>
/// Classifies a saved analysis row as Current, Rejected or MissingOrOutdated. Source snapshots are
/// cached per batch with case-insensitive keys, and ReadBatch clears that cache before loading the
/// next set of rows.
/// </summary>
public sealed class AnalysisEligibility(Func<string, SourceSnapshot> readSource)
{
    private readonly AnalysisRepository repository = new(new LibraryStore());
    private readonly Dictionary<string, SourceSnapshot> sources = new(StringComparer.OrdinalIgnoreCase);
    public string[] SourcePaths() => repository.CheckSources();

    public AnalysisCheckRow[] ReadBatch(IEnumerable<string> paths)
    {
        sources.Clear();
        return repository.CheckBatch(paths);
    }

    /// <summary>
    /// The saved input must match the path, start and segment length. A rejection counts as current
    /// only at rejected version 1 with an unchanged duration, and in that case signature validation
    /// is skipped. Otherwise the signature must deserialize and pass the current-format check after
    /// the row's stored Strength is applied. Either way, the source must still exist with the same
    /// length and write ticks.
    /// </summary>
    public SavedAnalysisState Check(AnalysisCheckRow row, TrackInput input, AnalysisStrength strength = AnalysisStrength.Strong)
    {
        if (row.Version != 1 || row.InputJson is null)
            return SavedAnalysisState.MissingOrOutdated;
        var cached = JsonSerializer.Deserialize<TrackInput>(row.InputJson);
        if (cached is null || cached.SourcePath != input.SourcePath ||
            cached.StartSeconds != input.StartSeconds || cached.SegmentSeconds != input.SegmentSeconds)
            return SavedAnalysisState.MissingOrOutdated;
        bool rejectionIsCurrent = row.RejectedVersion == 1 && cached.DurationSeconds == input.DurationSeconds;
        if (!rejectionIsCurrent)
        {
            var validated = row.SignatureJson is null ? null : JsonSerializer.Deserialize<AudioSignature>(row.SignatureJson) is { } decoded ? decoded with { Strength = row.Strength } : null;
            if (!AnalysisFormat.IsCurrentSavedAnalysis(validated, row.FrameBytes,
                row.ReliabilityBytes, row.Encoding, strength))
                return SavedAnalysisState.MissingOrOutdated;
        }
        if (!sources.TryGetValue(input.SourcePath, out var source))
            sources.Add(input.SourcePath, source = readSource(input.SourcePath));
        return !source.Exists || source.Length != row.Length || source.WriteTicks != row.WriteTicks
            ? SavedAnalysisState.MissingOrOutdated
            : rejectionIsCurrent ? SavedAnalysisState.Rejected : SavedAnalysisState.Current;
    }
}

/// <summary>
/// Coordinates decoding, the analysis store and optional semantic analysis. Strength is the default
/// level whenever a call does not pass one.
/// </summary>
public sealed class AnalysisEngine
{
    private readonly Func<string, SourceSnapshot> readSource;
    public IAnalysisStore Store { get; }
    public FfmpegDecoder Decoder { get; }
    public IMusicSemanticAnalyzer? SemanticAnalyzer { get; set; }
    public AnalysisStrength Strength { get; set; } = AnalysisStrength.Normal;

    public AnalysisEngine(string analysisDirectory, string? ffmpegPath = null,
        Func<string, SourceSnapshot>? sourceReader = null)
    {
        readSource = sourceReader ?? SourceSnapshot.Read;
        Store = new AnalysisStore(analysisDirectory, readSource);
        Decoder = new FfmpegDecoder(ffmpegPath);
    }

    public AnalysisEngine(IAnalysisStore store, string? ffmpegPath = null,
        Func<string, SourceSnapshot>? sourceReader = null)
    {
        readSource = sourceReader ?? SourceSnapshot.Read;
        Store = store ?? throw new ArgumentNullException(nameof(store));
        Decoder = new FfmpegDecoder(ffmpegPath);
    }

    /// <summary>
    /// Batch writes are available only when the store is the database-backed AnalysisStore; any
    /// other store throws.
    /// </summary>
    public AnalysisWriteBatch BeginBatch() =>
        Store is AnalysisStore database ? database.BeginBatch() :
        throw new InvalidOperationException("Batch persistence requires the database analysis store.");

    /// <summary>
    /// The steps run in this order: reject a disabled strength, check duration eligibility when the
    /// duration is positive, refuse inputs already rejected, and reuse a current cached result.
    /// Only then does it decode and analyze. A reused result is saved again and flagged
    /// ReusedFromCache.
    /// </summary>
    public AnalyzedTrack Analyze(TrackInput input, CancellationToken cancellation = default,
        string? decodedSourcePath = null, bool segmentAlreadyExtracted = false,
        Func<string>? prepareDecodedSource = null, IAnalysisStore? resultStore = null,
        AnalysisStrength? strength = null)
    {
        IAnalysisStore resultWriter = resultStore ?? Store;
        AnalysisStrength effectiveStrength = strength ?? Strength;
        cancellation.ThrowIfCancellationRequested();
        if (effectiveStrength == AnalysisStrength.None) throw new InvalidOperationException("Audio analysis is disabled; existing mixable songs are preserved.");
        if (SimilarityFormat.Duration(input) is > 0 and var eligibleDuration) SimilarityFormat.EnsureEligibleDuration(eligibleDuration);
        if (resultWriter.IsRejected(input))
            throw new AudioContentException("Audio previously failed analysis; the source must change before retrying.");

        var cached = resultWriter.Find(input, requireCurrentSimilarity: false);
        if (cached is not null && AnalysisFormat.IsCurrentAnalysis(cached.Signature, effectiveStrength))
        { cancellation.ThrowIfCancellationRequested(); resultWriter.Save(cached); return cached with { ReusedFromCache = true }; }

        // The before and after snapshots bracket the analysis. Any change in existence, length or
        // write ticks discards the result with an IOException.
        var before = readSource(input.SourcePath);
        try
        {
            if (!before.Exists) throw new FileNotFoundException("Audio source not found.", input.SourcePath);
            long length = before.Length, ticks = before.WriteTicks;
            // The cached signature, current or not, is handed to the track analyzer.
            var signature = new TrackAnalyzer(Decoder, SemanticAnalyzer, effectiveStrength).Analyze(input, cancellation,
                decodedSourcePath, segmentAlreadyExtracted, cached?.Signature, prepareDecodedSource);
            var after = readSource(input.SourcePath);
            if (!after.Exists || after.Length != length || after.WriteTicks != ticks)
                throw new IOException("Audio changed during analysis; it will be retried on the next scan.");

            // The stored identity uses the length and timestamp captured before analysis,
            // so it describes the source that was actually analyzed.
            var storedIdentity = new AnalyzedTrack(input, length, ticks, signature);
            // Checking cancellation before saving ensures a cancelled run never persists a result.
            cancellation.ThrowIfCancellationRequested();
            resultWriter.Save(storedIdentity);
            return storedIdentity;
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            // Every failure except cancellation is recorded, including a missing source. IO or
            // access errors while recording are swallowed so the original exception is rethrown.
            try { resultWriter.RecordFailure(input, exception); }
            catch (Exception recordException) when (recordException is IOException or UnauthorizedAccessException) { }
            throw;
        }
    }

    /// <summary>
    /// Scans every stored fingerprint. The threshold is clamped to .6..1, so passing .5 acts as .6.
    /// Results are ordered from most to least similar.
    /// </summary>
    public IReadOnlyList<RecordingMatch> Match(AudioSignature signature, double minimumSimilarity = .8)
    {
        if (!AnalysisFormat.IsValid(signature))
            throw new ArgumentException("Unsupported fingerprint version.");
        return Store.ReadFingerprints()
            .Select(t => new RecordingMatch(t.Input.LibraryPath,
                AcousticAnalyzer.FingerprintSimilarity(signature, t.Signature)))
            .Where(m => m.Similarity >= Math.Clamp(minimumSimilarity, .6, 1))
            .OrderByDescending(m => m.Similarity).ToArray();
    }

    public string[] Mix(IEnumerable<string> seedPaths, MixOptions options)
    {
        MixTrack[] tracks = [.. Store.ReadCatalog(false).Select(t => new MixTrack(
                AnalysisFormat.LibraryKey(t.Input.LibraryPath), t.Input.Artist, t.Input.Album, t.Input.Genre, t.Signature.Features)
                    { Title = t.Input.Title, Style = t.Signature.Music?.Style })];
        // Each feature's scale is its population standard deviation across the catalog, floored at
        // .05. An empty catalog gives .05 for every dimension.
        double[] scale = new double[AnalysisFormat.FeatureDimension];
        for (int i = 0; i < scale.Length; i++)
        {
            double mean = tracks.Length == 0 ? 0 : tracks.Average(t => t.Features[i]);
            scale[i] = Math.Max(.05, Math.Sqrt(tracks.Length == 0 ? 0 : tracks.Average(t => Math.Pow(t.Features[i] - mean, 2))));
        }
        // ToDictionary throws if two tracks produce the same library key.
        return MixSelection.Select(new(tracks, tracks.ToDictionary(t => t.Key, StringComparer.Ordinal), scale), seedPaths, options);
    }

}
