using System;

namespace Syvolio.HomeDJ.Client.UnEncrypted
{
    /// <summary>
    /// Host names of the central Privelix server. The environment variable PRIVELIX_CENTRAL_HOST
    /// ("host" or "host:port") points all of them at one machine, e.g. a local stand-in server;
    /// when it is unset the names below are used.
    /// </summary>
    public static class RequestUrls
    {
        public const string HOST_SETTING = "PRIVELIX_CENTRAL_HOST";

        static string _host;
        static bool _read;

        /// <summary>The HTTP host (with port) to use for <paramref name="host"/>.</summary>
        public static string R(string host)
        {
            if (!_read)
            {
                _host = Environment.GetEnvironmentVariable(HOST_SETTING)?.Trim();
                _read = true;
            }
            return string.IsNullOrEmpty(_host) ? host : _host;
        }

        // Socket hosts: their ports come from the server or are fixed, so a configured port is dropped.
        static string H(string host)
        {
            var r = R(host);
            return r == host ? host : new Uri("http://" + r).Host;
        }

        public static string WWW_HOST => R("www.musicserver.example");
        public static string FORUM_HOST_NAME => R("forum.musicserver.example");
        public static string WCF_HOST => R("api.streaming.example");
        public static string TCP_HOST => H("api.streaming.example");
        public static string RELAY_HOST => H("relay.service.example");
        public static string WSS_HOST => H("ws.service.example");

        /// <summary>Reads the host setting again at the next use.</summary>
        public static void ResetIP()
        {
            _read = false;
        }
    }
}
