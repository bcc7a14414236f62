/*
 * Helpers for the client's connectivity checks. They report port-opening and update events to the
 * server as log entries, work out this machine's public IPv4 address, and run a connection check
 * against the configured server ID. CheckConnection gathers gateway, local IP and host name,
 * passes them to HSrvClient.checkServerIdConnection, and falls back to 0 on errors. When its outer
 * handler runs, it also writes an error entry through LogPortOpeningProcess. GetMyIp prefers a
 * configured address and otherwise queries outside echo services, and the two logging helpers
 * swallow their own errors.
 */
using System;
using System.Net.Sockets;
using System.Web;
using Enterprise;
using Enterprise.Diagnostics;
using Enterprise.Net;
using System.Net.NetworkInformation;
using System.Net;
using Syvolio.HomeDJ.Configuration;
using Newtonsoft.Json;
using Syvolio.HomeDJ.Client.UnEncrypted;
using Syvolio.HomeDJ.Client.Shared.Extensions.Log;
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO;

namespace Syvolio.HomeDJ.Client.Shared
{
    public class HomeServerServicesClient
    {
        static string ClassName = "HomeServerServicesClient";
        public static void LogPortOpeningProcess(int status, string localIp, string gatewayIp, int port, string message)
        {
            try
            {
                var user = StreamerSettings.UserName;
                // Without a user name no entry is written; a warning is logged and the method
                // returns.
                if (string.IsNullOrEmpty(user))
                {
                    Logging.LogWarn("User name is blank");
                    return;
                }

                var logInfo = new ServiceModel.PortOpeningLogEntry();
                // Entries are tagged with the user name and machine name joined by an underscore.
                logInfo.UserName = user + "_" + Crypto.MachineName;
                logInfo.Status = status;
                logInfo.LocalIp = localIp;
                logInfo.GatewayIp = gatewayIp;
                logInfo.Port = port;
                logInfo.Message = message;

                Logging.LogInfo(ClassName, "LogPortOpeningProcess", $"Open Port Log: Status: {logInfo.Status}, IP: {logInfo.LocalIp}, GW: {logInfo.GatewayIp}. Port: {logInfo.Port}, Message: {logInfo.Message}");

                // Write is an extension that sends the entry. Its failures are caught below and
                // only warned about, so this logging never throws to the caller.
                logInfo.Write();
            }
            catch (Exception exc)
            {
                Logging.LogWarn("Error communicating to server." + exc.Message);
            }
        }
        public static void LogUpdateMessage(string ip, string version, bool failed, string message)
        {
            try
            {
                // Reuses the port-opening entry type. UserName carries the version, LocalIp the
                // address, Port is fixed at -1000, and Status is 1 for a failed update and 0
                // otherwise.
                var logInfo = new ServiceModel.PortOpeningLogEntry();
                logInfo.UserName = version;
                logInfo.LocalIp = ip;
                logInfo.Port = -1000;
                logInfo.Status = failed?1:0;
                logInfo.Message = message;
                logInfo.Write();
            }
            catch (Exception exc)
            {
                Logging.LogError("Error communicating to server." + exc.Message);
            }
        }
        public static string ResolvePublicIp()
        {
            string[] endpoints =
            {
                "https://api.ipify.org/",
                "https://checkip.amazonaws.com/",
                "https://ipv4.icanhazip.com/"
            };

            var proxy = Proxy.Instance;
            // Proxy and UseProxy come from the application's Proxy settings, so lookups follow the
            // configured proxy.
            using var proxyHandler = new HttpClientHandler
            {
                Proxy = proxy,
                UseProxy = Proxy.UseDefaultWebProxy
            };
            // Each service gets 5 s, and a body over 128 bytes makes the request fail. A long page
            // is therefore skipped instead of parsed.
            using var client = new HttpClient(proxyHandler)
            {
                Timeout = TimeSpan.FromSeconds(5),
                MaxResponseContentBufferSize = 128
            };
            client.DefaultRequestHeaders.Accept.ParseAdd("text/plain");
            client.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue
            {
                NoCache = true,
                NoStore = true
            };

            // Services are tried in order and the first valid answer wins. Each failure is logged
            // with only the host name, and the next service is tried.
            foreach (var endpoint in endpoints)
            {
                try
                {
                    // Blocks on the async call; the text is trimmed so surrounding whitespace does
                    // not fail the parse.
                    var candidate = client.GetStringAsync(endpoint).ConfigureAwait(false).GetAwaiter().GetResult().Trim();
                    // Requires an IPv4 address whose canonical text equals the text received,
                    // which rejects shorthand such as "1.2.3" that TryParse accepts. The address
                    // must also be public.
                    if (IPAddress.TryParse(candidate, out var address)
                        && address.AddressFamily == AddressFamily.InterNetwork
                        && address.ToString() == candidate
                        && IsPublicIpv4(address))
                    {
                        return candidate;
                    }
                    Logging.LogWarn("Public IP lookup returned an invalid IPv4 address from " + new Uri(endpoint).Host);
                }
                catch (Exception exc)
                {
                    Logging.LogWarn("Public IP lookup failed via " + new Uri(endpoint).Host + ": " + exc.Message);
                }
            }

            // Reached only when all three services fail or return unusable text.
            throw new InvalidDataException("Failed to resolve the public IPv4 address. Please check your Internet connection or Internet Proxy settings.");
        }
        private static bool IsPublicIpv4(IPAddress address)
        {
            var b = address.GetAddressBytes();
            return b[0] != 0 &&
                   b[0] != 10 &&
                   b[0] != 127 &&
                   b[0] < 224 &&
                   !(b[0] == 100 && b[1] >= 64 && b[1] <= 127) &&
                   !(b[0] == 169 && b[1] == 254) &&
                   !(b[0] == 172 && b[1] >= 16 && b[1] <= 31) &&
                   !(b[0] == 192 && b[1] == 168);
        }
        public static string GetMyIp()
        {
            string publicIp = null;

            // If user entered an IP in settings, prefer it.
            publicIp = StreamerSettings.PublicIP?.Trim();
            // A configured address is returned as is, without the checks ResolvePublicIp applies;
            // a whitespace-only setting falls through to the lookup.
            if (!string.IsNullOrEmpty(publicIp))
            {
                return publicIp;
            }

            return ResolvePublicIp();
        }
        public static int CheckConnection(bool noLocalInfo)
        {
            string gw = "0.0.0.0";
            string ip = "0.0.0.0";
            string hostName = "NoLocalWiFi";
            try
            {
                try
                {
                    if (noLocalInfo)
                    {
                        gw = string.Empty;
                    }
                    else
                    {
                        try
                        {
                            var netInfo = NetInfo.Load();
                            var gateWay = netInfo.GatewayIP;
                            var localAddress = netInfo.LocalIP;
                            if (localAddress != null)
                            {
                                ip = localAddress.ToString();
                            }

                            if (gateWay != null)
                            {
                                gw = gateWay.ToString();
                            }
                        }
                        catch (Exception exc2)
                        {
                            Logging.LogError(string.Format("Failed to get ip and gateway. {0}", exc2.Message), exc2);
                            Logging.LogWarn("Local WiFi mode is not enabled.");
                            // Restores every placeholder because the failure may happen after ip
                            // was already set.
                            gw = "0.0.0.0";
                            ip = "0.0.0.0";
                            hostName = "NoLocalWiFi";
                        }
                    }
                }
                catch (Exception exc3)
                {
                    Logging.LogError(exc3.Message, exc3);
                }

                var startTime = DateTime.Now;
                startTime = DateTime.Now;
                try
                {
                    var serverId = StreamerSettings.ServerID;
                    // The real machine name is sent only when a gateway and a usable local address
                    // were both found.
                    if (gw != null &&
                        gw != "0.0.0.0" &&
                        ip != null &&
                        ip != "127.0.0.1" &&
                        ip != "0.0.0.0")
                    {
                        hostName = Crypto.MachineName;
                    }

                    return HSrvClient.checkServerIdConnection(serverId, gw, ip, hostName);
                }
                catch (Exception exc6)
                {
                    // On failure RequestUrls.ResetIP runs, the error is logged with the elapsed
                    // seconds, and the method returns 0.
                    RequestUrls.ResetIP();
                    Logging.LogError(string.Format("Run time: {0} sec. Error: {1}", DateTime.Now.Subtract(startTime).TotalSeconds, exc6.Message), exc6);
                }

                return 0;
            }
            catch (Exception exc)
            {
                Console.WriteLine(string.Format("Connection Check: {0}", exc.Message));
                Logging.LogError(exc.Message, exc);
                // The outer handler writes a port-opening entry with "Error" and "ConnCheck" in
                // the local IP and gateway slots, appending the server ID, gateway, IP and host
                // name to the message.
                LogPortOpeningProcess(0, "Error", "ConnCheck", 0, exc.Message + " ("+ StreamerSettings.ServerID + "|"+ gw+"|"+ip+"|"+ hostName + ")");
                // An "Invalid Token" message is rethrown as InvalidTokenException; any other error
                // yields 0.
                if (exc.Message == "Invalid Token")
                {
                    throw new ServiceModel.Exceptions.InvalidTokenException();
                }
                return 0;
            }
        }

    }
}
