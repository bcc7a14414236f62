using System.Diagnostics;

namespace Programs.Tests;

// Starts a program of the solution the way a user does (its own assembly, through dotnet) and waits for it.
static class Run
{
    public static (int Code, string Output) Program(string assembly, string home, params string[] args)
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = home };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, assembly + ".dll"));
        foreach (var a in args) start.ArgumentList.Add(a);
        start.Environment["HOME"] = home;
        using var p = System.Diagnostics.Process.Start(start)!;
        string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
        Assert.True(p.WaitForExit(60_000), assembly + " did not end");
        return (p.ExitCode, output);
    }
}
