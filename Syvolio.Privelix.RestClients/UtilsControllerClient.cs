/*
 * Implements IUtilsController as a thin client. Every member except GetStreamingIP passes two
 * things to the base class's Get<T>: the MethodBase of the running method, and its own arguments
 * wrapped as named UrlParameter values. It then returns whatever Get<T> yields, typed as the
 * interface declares. The class keeps no state of its own, so each call stands alone and calls can
 * come in any order.
 */
using Enterprise.ServiceModel;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.Privelix.Client.Interfaces;

namespace Syvolio.Privelix.RestClients;

/// <summary>
/// Each member is an explicit interface implementation, so it can only be reached through an
/// IUtilsController reference, never through the class type itself.
/// </summary>
internal class UtilsControllerClient : ControllerClientBase<IUtilsController>, IUtilsController
{
    string IUtilsController.Enc(string serverId)
    {
        // Each UrlParameter name is spelled to match the method's own parameter name, so renaming
        // an argument here changes the name Get receives.
        return Get<string>(System.Reflection.MethodBase.GetCurrentMethod(),
            new UrlParameter("serverId", serverId)
        );
    }

    CheckVersionStatus IUtilsController.CheckVersion(string serverId, string version)
    {
        return Get<CheckVersionStatus>(System.Reflection.MethodBase.GetCurrentMethod(),
            new UrlParameter("serverId", serverId),
            new UrlParameter("version", version)
        );
    }

    string IUtilsController.GetLatestVersion()
    {
        return Get<string>(System.Reflection.MethodBase.GetCurrentMethod());
    }

    /// <summary>
    /// The port goes in as an int while the other arguments are strings, so UrlParameter is built
    /// from values of more than one type.
    /// </summary>
    bool? IUtilsController.CheckIp(string ip, int port)
    {
        // The nullable bool result lets null come back as a third outcome beside true and false.
        return Get<bool?>(System.Reflection.MethodBase.GetCurrentMethod(),
            new UrlParameter("ip", ip),
            new UrlParameter("port", port)
        );
    }

    ushort IUtilsController.RelayGetBestServer()
    {
        return Get<ushort>(System.Reflection.MethodBase.GetCurrentMethod());
    }

    ushort IUtilsController.WebSocketGetBestServer()
    {
        return Get<ushort>(System.Reflection.MethodBase.GetCurrentMethod());
    }

    bool IUtilsController.Ping(string token)
    {
        return Get<bool>(System.Reflection.MethodBase.GetCurrentMethod(),
            new UrlParameter("token", token));
    }

    int IUtilsController.CheckServerIdConnection(string serverId, string gatewayIp, string localIp, string hostName)
    {
        return Get<int>(System.Reflection.MethodBase.GetCurrentMethod(),
            new UrlParameter("serverId", serverId),
            new UrlParameter("gatewayIp", gatewayIp),
            new UrlParameter("localIp", localIp),
            new UrlParameter("hostName", hostName));
    }

    bool? IUtilsController.IsBatchRunning(string enc)
    {
        return Get<bool?>(System.Reflection.MethodBase.GetCurrentMethod(),
            new UrlParameter("enc", enc));
    }

    string IUtilsController.GetClientSetting(string key)
    {
        return Get<string>(System.Reflection.MethodBase.GetCurrentMethod(),
            new UrlParameter("key", key));
    }

    string IUtilsController.IP()
    {
        return Get<string>(System.Reflection.MethodBase.GetCurrentMethod());
    }

    string IUtilsController.GetClientIP()
    {
        return Get<string>(System.Reflection.MethodBase.GetCurrentMethod());
    }

    string IUtilsController.GetAllSettings()
    {
        return Get<string>(System.Reflection.MethodBase.GetCurrentMethod());
    }

    bool IUtilsController.ClientHeartbeat(string enc)
    {
        return Get<bool>(System.Reflection.MethodBase.GetCurrentMethod(), new UrlParameter("enc", enc));
    }

    string IUtilsController.GetWebSocketUrl()
    {
        return Get<string>(System.Reflection.MethodBase.GetCurrentMethod());
    }

    bool IUtilsController.IsCreativeExists(string token, string hash, string artist, string album, string name, string type)
    {
        // All six arguments are forwarded in declaration order, each under its own parameter name.
        return Get<bool>(System.Reflection.MethodBase.GetCurrentMethod(),
            new UrlParameter("token", token),
            new UrlParameter("hash", hash),
            new UrlParameter("artist", artist),
            new UrlParameter("album", album),
            new UrlParameter("name", name),
            new UrlParameter("type", type));
    }

    string IUtilsController.GetStreamingIP()
    {
        // Unlike every other member, this one passes the fixed string "SIP" instead of the current
        // method, so renaming this method leaves what Get receives unchanged.
        return Get<string>("SIP");
    }
}
