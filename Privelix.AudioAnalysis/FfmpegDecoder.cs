using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace Privelix.AudioAnalysis;

/// <summary>Decodes a source to mono 32-bit float PCM through an ffmpeg process.</summary>
public sealed class FfmpegDecoder(string? ffmpegPath = null)
{
    private readonly string executable = string.IsNullOrEmpty(ffmpegPath) ? "ffmpeg" : ffmpegPath;

    /// <summary>Decodes the track (or its segment) at 11025 Hz, at most <see cref="AnalysisFormat.MaximumSeconds"/>.</summary>
    public float[] Decode(TrackInput input, CancellationToken cancellation = default,
        string? decodedSourcePath = null, bool segmentAlreadyExtracted = false)
    {
        double length = AnalysisFormat.MaximumSeconds;
        if (!segmentAlreadyExtracted && input.SegmentSeconds > 0) length = Math.Min(length, input.SegmentSeconds);
        var samples = Run(decodedSourcePath ?? input.SourcePath, segmentAlreadyExtracted ? 0 : input.StartSeconds, length,
            AnalysisFormat.SampleRate, cancellation);
        return samples.Length > 0 ? samples : throw new AudioContentException("The source contains no decodable audio.");
    }

    /// <summary>Decodes <paramref name="length"/> seconds from <paramref name="start"/> within the track.</summary>
    public float[] DecodeWindow(TrackInput input, double start, double length, CancellationToken cancellation = default,
        string? decodedSourcePath = null, bool segmentAlreadyExtracted = false, int sampleRate = AnalysisFormat.SampleRate)
    {
        if (!segmentAlreadyExtracted && input.SegmentSeconds > 0) length = Math.Min(length, input.SegmentSeconds - start);
        if (length <= 0) throw new AudioWindowUnavailableException($"No audio at {start:F1} s.");
        var samples = Run(decodedSourcePath ?? input.SourcePath, (segmentAlreadyExtracted ? 0 : input.StartSeconds) + start, length,
            sampleRate, cancellation);
        return samples.Length > 0 ? samples : throw new AudioWindowUnavailableException($"No audio at {start:F1} s.");
    }

    private float[] Run(string path, double start, double length, int sampleRate, CancellationToken cancellation)
    {
        var startInfo = new ProcessStartInfo(executable)
        {
            UseShellExecute = false, CreateNoWindow = true,
            RedirectStandardOutput = true, RedirectStandardError = true
        };
        foreach (var argument in new[] { "-nostdin", "-hide_banner", "-loglevel", "error",
            "-ss", start.ToString("0.###", CultureInfo.InvariantCulture), "-t", length.ToString("0.###", CultureInfo.InvariantCulture),
            "-i", path, "-vn", "-ac", "1", "-ar", sampleRate.ToString(CultureInfo.InvariantCulture), "-f", "f32le", "pipe:1" })
            startInfo.ArgumentList.Add(argument);
        using IDecoderProcess process = new DecoderProcess(startInfo);
        process.Start();
        using var stop = cancellation.Register(() => { try { process.Kill(); } catch (InvalidOperationException) { } });
        var error = process.StandardError.ReadToEndAsync();
        using var pcm = new MemoryStream();
        process.StandardOutput.BaseStream.CopyTo(pcm);
        process.WaitForExitAsync(CancellationToken.None).GetAwaiter().GetResult();
        cancellation.ThrowIfCancellationRequested();
        if (process.ExitCode != 0)
            throw new AudioContentException("Audio could not be decoded: " + error.Result.Trim());
        var bytes = pcm.GetBuffer();
        var samples = new float[pcm.Length / sizeof(float)];
        Buffer.BlockCopy(bytes, 0, samples, 0, samples.Length * sizeof(float));
        return samples;
    }
}
