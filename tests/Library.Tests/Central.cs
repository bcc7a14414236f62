using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Library.Tests;

// The central-server stand-in on 127.0.0.1 with one user ("demo") signed in under a known token.
sealed class Central : IDisposable
{
    readonly Process process;
    readonly string data;
    public string Host { get; }
    public Guid Token { get; } = Guid.NewGuid();

    public Central(Install install)
    {
        data = Directory.CreateDirectory(Path.Combine(install.Root, "central")).FullName;
        File.WriteAllText(Path.Combine(data, "settings.json"), "{\"UserName\":\"demo\",\"Password\":\"demo-password\"}");
        File.WriteAllText(Path.Combine(data, "sessions.json"), "{\"" + Token + "\":{\"UserName\":\"demo\"}}");
        int port = Loopback.FreePort();
        Host = "127.0.0.1:" + port;
        var start = new ProcessStartInfo(Path.Combine(install.Root, "CentralServer"))
        { WorkingDirectory = data, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var a in new[] { "--port", port.ToString(), "--tcp-upload", Loopback.FreePort().ToString(), "--settings", Path.Combine(data, "settings.json"), "--data", data })
            start.ArgumentList.Add(a);
        process = Process.Start(start)!;
        process.StandardOutput.ReadToEndAsync();
        process.StandardError.ReadToEndAsync();
        var until = DateTime.UtcNow.AddSeconds(30);
        while (true)
        {
            try { using var c = new TcpClient(); c.Connect(IPAddress.Loopback, port); break; }
            catch (SocketException) when (DateTime.UtcNow < until && !process.HasExited) { Thread.Sleep(100); }
        }
    }


    public void Dispose()
    {
        process.Kill(true);
        process.WaitForExit();
        process.Dispose();
    }
}
