/*
 * Opens and closes the server's TCP port in two places: a Windows Firewall rule, added or deleted
 * by running netsh, and a same-numbered port mapping on the first UPnP or NAT-PMP router found
 * within three seconds. OpenWinFirewallPort produces the rule name that OpenRouterFirewallPort
 * uses as the mapping's description.
 */
using System.Diagnostics;
using Enterprise.Diagnostics;
using Mono.Nat;
using Syvolio.HomeDJ.Client.Shared;

namespace Syvolio.HomeDJ.Firewall;

/// <summary>Opens the server's TCP port: a Windows Firewall rule (netsh, on Windows) and a port mapping on the router
/// (UPnP / NAT-PMP through Mono.Nat).</summary>
public static class FirewallUtils
{
    /// <summary>
    /// For port 8080 the name ends in "(TCP 8080)". Adding and deleting use the same name, so
    /// ClosePort removes the rule OpenWinFirewallPort made.
    /// </summary>
    private static string RuleName(int port) => "Privelix Server (TCP " + port + ")";

    public static void ClosePort(int port)
    {
        if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            Netsh("advfirewall firewall delete rule name=\"" + RuleName(port) + "\"");
        var router = FindRouter();
        try
        {
            // Waits at most five seconds, and failures are logged as a warning instead of being
            // thrown.
            router?.DeletePortMapAsync(new Mapping(Protocol.Tcp, port, port)).Wait(5000);
        }
        catch (Exception ex)
        {
            Logging.LogWarn("No port mapping to remove on the router: " + ex.Message);
        }
    }

    public static void OpenWinFirewallPort(int port, ref string ruleId, string caller)
    {
        // Set even where no rule is added, so the caller always has a name for the router mapping.
        ruleId = RuleName(port);
        if (Environment.OSVersion.Platform != PlatformID.Win32NT)
        {
            Logging.LogInfo("FirewallUtils", caller, "No Windows Firewall on this system; port " + port + " needs no rule.");
            return;
        }
        Netsh("advfirewall firewall add rule name=\"" + ruleId + "\" dir=in action=allow protocol=TCP localport=" + port);
    }

    public static void OpenRouterFirewallPort(int port, string ruleId, string caller)
    {
        var router = FindRouter() ?? throw new InvalidOperationException("No UPnP or NAT-PMP router was found to open port " + port + ".");
        // Waits with no time limit, and a failure surfaces as an exception from Wait.
        router.CreatePortMapAsync(new Mapping(Protocol.Tcp, port, port, 0, ruleId)).Wait();
        HomeServerServicesClient.LogPortOpeningProcess(1, "", router.DeviceEndpoint.Address.ToString(), port, caller + ": port mapped on the router");
    }

    private static INatDevice FindRouter()
    {
        INatDevice found = null;
        using var done = new ManualResetEventSlim();
        // Keeps only the first device reported and releases the wait at once.
        EventHandler<DeviceEventArgs> handler = (_, e) => { found ??= e.Device; done.Set(); };
        NatUtility.DeviceFound += handler;
        try
        {
            NatUtility.StartDiscovery();
            done.Wait(TimeSpan.FromSeconds(3));
        }
        finally
        {
            NatUtility.StopDiscovery();
            // Unsubscribed in finally, so a late discovery cannot touch the event after it is
            // disposed.
            NatUtility.DeviceFound -= handler;
        }
        return found;
    }

    private static void Netsh(string arguments)
    {
        using var process = Process.Start(new ProcessStartInfo("netsh", arguments) { UseShellExecute = false, CreateNoWindow = true });
        // Blocks until netsh exits, so the rule is in place or gone before the caller continues.
        process.WaitForExit();
    }
}
