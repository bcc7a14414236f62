/*
 * Starts and ends server sessions with the security web API. CheckLogin sends credentials the
 * caller supplies. StartSession and Uninstall build their payload through GetSessionInfo from the
 * stored StreamerSettings, a network adapter description, the local state and a config snapshot.
 * Each payload is JSON encrypted to Base64 with Class1.Sec1. A session reply is decrypted with
 * Sec2 and then Sec1, and parsed as a Guid.
 */
using System.Net.NetworkInformation;
using Enterprise.Diagnostics;
using Syvolio.HomeDJ.Client.UnEncrypted.Analysis;
using Syvolio.HomeDJ.Client.Shared;
using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.Model.Security;
using Syvolio.HomeDJ.ServiceModel.Exceptions;
using Syvolio.Privelix.Client.Interfaces;
using Syvolio.Privelix.Client.Interfaces.Models;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.HomeDJ.MIP;
using Syvolio.HomeDJ.Interfaces;

namespace Syvolio.HomeDJ.Extensions.Security
{
    public static class ServerLoginInfoExt
    {
        public static Guid CheckLogin(this ServerLoginInfo linfo, string userName, string password, string versionOverride)
        {
            // init runs before the assignments below, so these values replace anything it sets for
            // the same fields.
            linfo.init();
            linfo.UserName = userName;
            linfo.UserPassword = password;
            // IP, port and MAC are blanked here rather than read from StreamerSettings as
            // GetSessionInfo does.
            linfo.IpAddress = string.Empty;
            linfo.TcpPort = 0;
            linfo.MACs = new string[] { string.Empty };
            // Only null falls back to Class1.Version; an empty override is sent as it is.
            if (versionOverride != null)
                linfo.SoftVersion = versionOverride;
            else
                linfo.SoftVersion = Class1.Version;
            string resp = JsonSerializer.Serialize(linfo);

            string enc = new Crypto(Class1.Sec1).EncryptToBase64(resp);
            using (WebApiClient<ISecurityController> api = new ())
            {
                EncRequest request = new EncRequest();
                request.Enc = enc;
                string resp2 = api.Api.StartSession3(request);
                // Only replies that start with "ERROR:" count as failures, and the prefix is
                // removed from the message. A null reply passes this check and reaches decryption.
                if (resp2 != null && resp2.StartsWith("ERROR:"))
                    throw new AuthenticationFailedException(resp2.Replace("ERROR:", ""));
                // The reply is unwrapped in reverse order: the outer Sec2 layer first, then Sec1.
                // Guid.Parse throws if the plain text is not a GUID.
                return Guid.Parse(new Crypto(Class1.Sec1).DecryptFromBase64(new Crypto(Class1.Sec2).DecryptFromBase64(resp2)));
            }
        }

        public static Guid StartSession(this ServerLoginInfo linfo, string externalIp, string version)
        {
            HomeServerServicesClient.LogPortOpeningProcess(0,externalIp, version, 0, "Starting session");
            // Passing false makes missing credentials throw instead of exiting. A null version
            // falls back to Class1.Version inside GetSessionInfo.
            string session = GetSessionInfo(externalIp, version, false);
            using (WebApiClient<ISecurityController> api = new())
            {
                Logging.LogInfo("Starting Session");
                EncRequest request = new EncRequest();
                request.Enc = session;
                string resp = api.Api.StartSession3(request);
                // This check uses "ERROR" without the colon. Replace removes every occurrence of
                // that word from the message, not just the prefix.
                if (resp != null && resp.StartsWith("ERROR"))
                {
                    Logging.LogError("Failed to start security session with error: " + resp);
                    throw new AuthenticationFailedException(resp.Replace("ERROR", ""));
                }
                Logging.LogInfo("Session start token string received");
                string t1 = new Crypto(Class1.Sec1).DecryptFromBase64(new Crypto(Class1.Sec2).DecryptFromBase64(resp));
                Logging.LogInfo("Session start token decrypted");

                return Guid.Parse(t1);
            }
        }

        public static string Uninstall(this ServerLoginInfo linfo)
        {
            // Empty strings are passed, not null, so the payload carries an empty IP and an empty
            // SoftVersion instead of Class1.Version.
            string session = GetSessionInfo(string.Empty, string.Empty, false);
            using (WebApiClient<ISecurityController> api = new())
            {
                return api.Api.UninstallServer(session);
            }
        }

        static string GetSessionInfo(string ip, string versionOverride, bool exitOnFail)
        {
            if (string.IsNullOrEmpty(StreamerSettings.UserName)
                || string.IsNullOrEmpty(StreamerSettings.Password))
            {
                Logging.LogWarn("User name or password is not yet configured. Please run Privelix Configuration utility.");
                // With exitOnFail the process is ended with code -5; otherwise an exception is
                // thrown. Every caller in this file passes false.
                if (exitOnFail)
                    AppDomain.CurrentDomain.Exit(-5, "User name or password is not yet configured. Please run Privelix Configuration utility.");
                else
                    throw new Exception("User name or password is not yet configured. Please run Privelix Configuration utility.");
            }
            string an = StreamerSettings.UserName;
            string ap = StreamerSettings.Password;
            // The stored password is encoded with EncPassword before it is placed in the payload.
            string en = StreamerSettings.EncPassword(ap);

            ServerLoginInfo info = new ServerLoginInfo();
            info.init();
            info.UserName = an;
            info.UserPassword = en;
            info.IpAddress = ip;
            info.TcpPort = StreamerSettings.ServerPort;
            if (versionOverride == null)
                info.SoftVersion = Class1.Version;
            else
                info.SoftVersion = versionOverride;
            info.MACs = new string[] { StreamerSettings.ServerID };

            List<string> added_macs = new List<string>();
            List<string> added_desc = new List<string>();
            bool adapterFound = false;
            // This picks the first adapter that is Up, has a unicast address and has a gateway
            // other than 0.0.0.0. On Windows the address must also be DNS-eligible. Because
            // adapterFound stops the outer loop after the first match, Adapters holds at most one
            // description, and none if no adapter qualifies.
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapterFound)
                    break;
                if (nic.OperationalStatus == OperationalStatus.Up)
                {
                    foreach (UnicastIPAddressInformation unicast in nic.GetIPProperties().UnicastAddresses)
                        if (!OperatingSystem.IsWindows() || unicast.IsDnsEligible)
                        {
                            bool HasGateway = false;
                            foreach (GatewayIPAddressInformation gii in nic.GetIPProperties().GatewayAddresses)
                            {
                                if (gii.Address.ToString() != "0.0.0.0")
                                {
                                    HasGateway = true;
                                    break;
                                }
                            }
                            if (HasGateway)
                            {
                                string s1 = nic.GetPhysicalAddress().ToString();
                                string s2 = nic.Description;
                                if (!added_macs.Contains(s1))
                                    added_macs.Add(s1);
                                if (!added_desc.Contains(s2))
                                    added_desc.Add(s2);
                                adapterFound = true;
                                // This break leaves only the address loop; the adapterFound check
                                // at the top of the outer loop then ends the adapter scan.
                                break;
                            }
                        }

                }
            }

            info.MACs = new string[] { StreamerSettings.ServerID };
            info.Adapters = added_desc.ToArray();
            // If LocalAnalysis.State throws, an empty ServerState is sent instead, so a failed
            // local analysis does not stop the session payload from being built.
            try
            {
                info.ServerState = LocalAnalysis.State();
            }
            catch
            {
                info.ServerState = new ServerState();
            }
            info.ServerConfig = StreamerSettings.Settings.DiagnosticSnapshot();

            // The returned Base64 string is sent unchanged as EncRequest.Enc by StartSession, and
            // passed straight to UninstallServer by Uninstall.
            string session = JsonSerializer.Serialize(info);
            return new Crypto(Class1.Sec1).EncryptToBase64(session);
        }
    }
}
