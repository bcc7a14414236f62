/*
 * Converts up to ten seconds of 48 kHz mono samples into a 1,001 × 64 log-mel spectrogram laid out
 * frame by frame, the shape ClapSemanticAnalyzer feeds to the model. Create pads or truncates the
 * input to 480,000 samples, slides a Hann-windowed 1,024-point frame across it and uses Transform
 * for the FFT. The mel filter bank is built once, when the type is initialised, from the HzToMel
 * and MelToHz scale.
 */
using System.Numerics;

namespace Privelix.AudioSemantics;

// Mirrors transformers.ClapFeatureExtractor exactly enough for the audio tower (480,000 samples,
// a 1024-point FFT with 480-sample stride, 64 Slaney mel bins from 50 Hz to 14 kHz, power to dB).
public static class ClapSpectrogram
{
	public static float[] Create(float[] samples, CancellationToken cancellation = default)
	{
		if (samples.Length == 0) throw new InvalidDataException("No audio samples for semantic analysis.");
		var padded = new float[480_000];
		if (samples.Length >= 480_000) Array.Copy(samples, padded, 480_000);
		else for (var offset = 0; offset + samples.Length <= 480_000; offset += samples.Length) samples.CopyTo(padded, offset);
		var feature = new float[1_001 * 64];
		const int FFTSize = 1_024;
		const int Stride = 480;
		var real = new double[FFTSize];
		var imaginary = new double[FFTSize];
		var magnitudeSquared = new double[513];
		var window = Enumerable.Range(0, FFTSize).Select(i => .5 - .5 * Math.Cos(2 * Math.PI * i / FFTSize)).ToArray();
		for (var frame = 0; frame <= 1_000; frame++)
		{
			cancellation.ThrowIfCancellationRequested();
			const int PaddingLeft = FFTSize / 2;
			for (var i = 0; i < FFTSize; i++)
			{
				// Frames are centred on frame × 480, and edges are reflected without repeating the
				// end sample. For example, source -3 reads 3 and source 480,000 reads 479,998.
				var source = (frame * Stride) + i - PaddingLeft;
				if (source < 0) source = -source;
				if (source >= 480_000) source = 959_998 - source;
				real[i] = padded[source] * window[i];
				imaginary[i] = 0;
			}
			Transform(real, imaginary);
			for (var bin = 0; bin <= 512; bin++) magnitudeSquared[bin] = (real[bin] * real[bin]) + (imaginary[bin] * imaginary[bin]);
			for (var mel = 0; mel < 64; mel++)
			{
				var energy = 0.0;
				for (var bin = 0; bin <= 512; bin++) energy += magnitudeSquared[bin] * filters[bin, mel];
				// The 1e-10 floor limits silent bands to -100 dB.
				feature[(frame * 64) + mel] = (float)(10 * Math.Log10(Math.Max(1e-10, energy)));
			}
		}
		return feature;
	}

	static double[,] Filters()
	{
		// 66 evenly spaced mel points give 64 overlapping triangles, each running from point mel
		// through mel+1 to mel+2.
		var melPoints = Enumerable.Range(0, 66).Select(i => MelToHz(HzToMel(50) + (i * (HzToMel(14_000) - HzToMel(50)) / 65))).ToArray();
		var filters = new double[513, 64];
		for (var bin = 0; bin <= 512; bin++)
		{
			var hz = bin * 48_000.0 / 1_024;
			for (var mel = 0; mel < 64; mel++)
			{
				var weight = Math.Min((hz - melPoints[mel]) / (melPoints[mel + 1] - melPoints[mel]),
					(melPoints[mel + 2] - hz) / (melPoints[mel + 2] - melPoints[mel + 1]));
				// Scaling by 2 over the triangle width gives each filter equal area rather than
				// equal peak height. FFT bins are 46.875 Hz apart.
				filters[bin, mel] = Math.Max(0, weight) * 2 / (melPoints[mel + 2] - melPoints[mel]);
			}
		}
		return filters;
	}

	/// <summary>
	/// The scale is linear below 1 kHz at 200/3 Hz per mel and logarithmic above it, so 1,000 Hz
	/// maps to 15 mel and 6,400 Hz maps to 42.
	/// </summary>
	internal static double HzToMel(double hz) => hz < 1_000 ? hz / (200.0 / 3) : 15 + (Math.Log(hz / 1_000) / (Math.Log(6.4) / 27));
	internal static double MelToHz(double mel) => mel < 15 ? mel * (200.0 / 3) : 1_000 * Math.Exp((mel - 15) * (Math.Log(6.4) / 27));

	static readonly double[,] filters = Filters();

	static void Transform(double[] real, double[] imaginary)
	{
		var n = real.Length;
		for (int i = 1, j = 0; i < n; i++)
		{
			var bit = n >> 1;
			for (; (j & bit) != 0; bit >>= 1) j ^= bit;
			j ^= bit;
			// Only the real parts are permuted, which holds because Create zeroes imaginary before
			// each call. The length n must be a power of two.
			if (i < j) (real[i], real[j]) = (real[j], real[i]);
		}
		for (var length = 2; length <= n; length <<= 1)
		{
			var angle = -2 * Math.PI / length;
			var stepReal = Math.Cos(angle);
			var stepImaginary = Math.Sin(angle);
			for (var start = 0; start < n; start += length)
			{
				var twiddleReal = 1.0;
				var twiddleImaginary = 0.0;
				for (var k = 0; k < length / 2; k++)
				{
					var even = start + k;
					var odd = even + (length / 2);
					var productReal = (twiddleReal * real[odd]) - (twiddleImaginary * imaginary[odd]);
					var productImaginary = (twiddleReal * imaginary[odd]) + (twiddleImaginary * real[odd]);
					real[odd] = real[even] - productReal;
					imaginary[odd] = imaginary[even] - productImaginary;
					real[even] += productReal;
					imaginary[even] += productImaginary;
					// The twiddle factor is advanced by complex multiplication with the step
					// e^(-2πi/length) instead of calling Cos and Sin for each butterfly.
					var nextReal = (twiddleReal * stepReal) - (twiddleImaginary * stepImaginary);
					twiddleImaginary = (twiddleReal * stepImaginary) + (twiddleImaginary * stepReal);
					twiddleReal = nextReal;
				}
			}
		}
	}
}
