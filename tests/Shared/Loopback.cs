using System.Net;
using System.Net.Sockets;

// A free TCP port on 127.0.0.1, for a server that a test starts.
static class Loopback
{
    public static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }
}
