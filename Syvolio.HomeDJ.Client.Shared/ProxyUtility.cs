/*
 * Sets up the shared Proxy configuration from the proxy mode, address and credentials in
 * StreamerSettings; once Proxy.IsInititalized is true, later calls do nothing.
 */
using Enterprise.Net;
using Microsoft.Practices.Unity;
using Syvolio.HomeDJ.Configuration;

namespace Syvolio.HomeDJ.Client.Shared
{
    public static class ProxyUtility
    {
        public static void Init()
        {
            if (!Proxy.IsInititalized)
            {
                Proxy.Initialize(
                    StreamerSettings.ProxyMode,
                    StreamerSettings.ProxyAddress,
                    StreamerSettings.ProxyUserName,
                    StreamerSettings.ProxyPassword
                    );
            } 
        }
    }
}
