/*
 * Declares miscellaneous service calls. They cover version checks and the latest version, IP and
 * port checks, and picking a relay or WebSocket server, returned as a ushort. Others handle pings
 * and heartbeats, client settings by key or all at once, client and streaming IP lookups,
 * server-id connection checks, batch status and creative existence. CheckIp and IsBatchRunning
 * return nullable bools, giving callers a third state besides true and false.
 */
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.HomeDJ.ServiceModel.Log;


namespace Syvolio.Privelix.Client.Interfaces
{
    public interface IUtilsController
    {

        string Enc(string serverId);

        CheckVersionStatus CheckVersion(string serverId, string version);

        string GetLatestVersion();

        bool? CheckIp(string ip, int port);

        ushort RelayGetBestServer();

        ushort WebSocketGetBestServer();

        bool Ping(string token);

        int CheckServerIdConnection(string serverId, string gatewayIp, string localIp, string hostName);

        bool? IsBatchRunning(string enc);

        string GetClientSetting(string key);

        string IP();

        string GetClientIP();

        string GetAllSettings();

        bool ClientHeartbeat(string enc);

        string GetWebSocketUrl();

        bool IsCreativeExists(string token,string hash, string artist, string album, string name, string type);

        string GetStreamingIP();

    }
}
