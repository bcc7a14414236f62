/*
 * Builds test audio with ffmpeg from lavfi source filters and runs the solution's programs through
 * dotnet, either to the end with their output captured (Program) or in the background (Start). Run
 * waits at most two minutes and fails the test if a process hangs or if ffmpeg exits nonzero. Any
 * other program's exit code is handed back for the test to check. TempFolder gives each test a
 * fresh temporary directory, deleted with everything in it on dispose.
 */
global using Xunit;
using System.Diagnostics;

namespace Analysis.Tests;

// Test audio made with ffmpeg, and the solution's programs started the way a user does (their own assembly, through dotnet).
static class Audio
{
    /// <summary>
    /// Each source has a {0} placeholder that Make fills with the duration in seconds through
    /// string.Format.
    /// </summary>
    public const string Pink = "anoisesrc=color=pink:amplitude=0.3:duration={0},tremolo=f=2:d=0.7",
        Brown = "anoisesrc=color=brown:amplitude=0.4:duration={0},tremolo=f=3:d=0.7",
        White = "anoisesrc=color=white:amplitude=0.2:duration={0},tremolo=f=5:d=0.5",
        Tones = "aevalsrc=0.3*sin(2*PI*(220+110*floor(mod(t\\,4)))*t)+0.05*(random(0)-0.5):duration={0}";

    /// <summary>
    /// Writes a mono 22050 Hz FLAC file tagged with artist, album, title and genre. For example,
    /// seconds = 10 gives a 10-second file.
    /// </summary>
    public static string Make(string folder, string name, string source, string artist, string genre, int seconds = 40)
    {
        string path = Path.Combine(folder, name + ".flac");
        Run("ffmpeg", "-nostdin", "-loglevel", "error", "-y", "-f", "lavfi", "-i", string.Format(source, seconds),
            "-ac", "1", "-ar", "22050", "-metadata", "artist=" + artist, "-metadata", "album=" + artist + " album",
            "-metadata", "title=" + name, "-metadata", "genre=" + genre, path);
        return path;
    }

    public static (int Code, string Output) Program(string assembly, params string[] args)
        => Run("dotnet", [Path.Combine(AppContext.BaseDirectory, assembly + ".dll"), .. args]);

    public static Process Start(string assembly)
    {
        // The handlers below exist only so that asynchronous reading drains both pipes, which
        // keeps a long-running process from blocking on a full pipe.
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = AppContext.BaseDirectory };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, assembly + ".dll"));
        var process = Process.Start(start)!;
        process.OutputDataReceived += (_, _) => { }; process.ErrorDataReceived += (_, _) => { };
        process.BeginOutputReadLine(); process.BeginErrorReadLine();
        return process;
    }

    static (int Code, string Output) Run(string file, params string[] args)
    {
        var start = new ProcessStartInfo(file) { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var a in args) start.ArgumentList.Add(a);
        using var p = Process.Start(start)!;
        // Standard error is read asynchronously while standard output is read synchronously, so
        // neither pipe can fill up and stall the child.
        var error = p.StandardError.ReadToEndAsync();
        string output = p.StandardOutput.ReadToEnd();
        Assert.True(p.WaitForExit(120_000), file + " did not end");
        Assert.True(file != "ffmpeg" || p.ExitCode == 0, error.Result);
        // The returned text is standard output followed by standard error.
        return (p.ExitCode, output + error.Result);
    }
}

sealed class TempFolder : IDisposable
{
    public string Path { get; } = Directory.CreateTempSubdirectory("analysis-tests-").FullName;
    public void Dispose() => Directory.Delete(Path, true);
}
