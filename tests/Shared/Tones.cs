/*
 * Builds test media by running ffmpeg on its lavfi sources. Make writes a mono 44.1 kHz sine tone
 * tagged with title, artist, album and an optional track number. Picture writes a single red frame
 * of the given size. Both build an argument list and hand it to Run, which fails the test with
 * ffmpeg's error text when the exit code is not zero.
 */
using System.Diagnostics;
using Xunit;

// Short tagged tones and one-colour pictures made with ffmpeg.
static class Tones
{
    public static string Make(string folder, string file, string title, string artist, string album, int? track = null, double seconds = 3, int hz = 440)
    {
        string path = Path.Combine(folder, file);
        var start = new ProcessStartInfo("ffmpeg") { RedirectStandardError = true };
        // Invariant formatting writes a duration such as 2.5 as "2.5", not "2,5", under a culture
        // that uses a decimal comma.
        foreach (var a in new[] { "-nostdin", "-v", "error", "-y", "-f", "lavfi", "-i", FormattableString.Invariant($"sine=frequency={hz}:duration={seconds}"),
                     "-metadata", "title=" + title, "-metadata", "artist=" + artist, "-metadata", "album=" + album })
            start.ArgumentList.Add(a);
        // The track tag is added only when a number is given.
        if (track != null) { start.ArgumentList.Add("-metadata"); start.ArgumentList.Add("track=" + track); }
        foreach (var a in new[] { "-ac", "1", "-ar", "44100", path }) start.ArgumentList.Add(a);
        Run(start);
        return path;
    }

    /// <summary>A JPEG of the given size.</summary>
    public static string Picture(string path, int width, int height)
    {
        var start = new ProcessStartInfo("ffmpeg") { RedirectStandardError = true };
        foreach (var a in new[] { "-nostdin", "-v", "error", "-y", "-f", "lavfi", "-i", $"color=c=red:s={width}x{height}", "-frames:v", "1", path })
            start.ArgumentList.Add(a);
        Run(start);
        return path;
    }

    static void Run(ProcessStartInfo start)
    {
        using var p = Process.Start(start)!;
        // Standard error is read to the end before WaitForExit, so a full pipe cannot stall ffmpeg
        // while the test waits on it.
        string error = p.StandardError.ReadToEnd();
        p.WaitForExit();
        Assert.True(p.ExitCode == 0, error);
    }
}
