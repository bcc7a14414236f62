/*
 * Fetches the server's settings once, decrypts them from Base64 with Class1.Sec1, parses them as
 * an array of key/value pairs and caches the result in a static instance that every caller of
 * Current shares. Only the ReportCommands entry is copied to a public field; the rest stay in the
 * private array.
 */
using Enterprise.Diagnostics;
using System.Runtime.Serialization;
using Syvolio.HomeDJ.Client.Shared;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.Privelix.Client.Interfaces;


namespace Syvolio.HomeDJ.Configuration;

[DataContract]
public class S
{
    [DataMember]
    public string K;
    [DataMember]
    public string V;
}
public class ServerSettings
{
    S[] _settings;
    static object _lock = new object();
    static ServerSettings _self;
    public static ServerSettings Current
    {
        get
        {
            lock (_lock)
            {
                // The check sits inside the lock, so only one thread builds the instance. If the
                // fetch fails, the error is logged and the half-built instance is still cached, so
                // later reads never retry and ReportCommands stays null.
                if (_self == null)
                {
                    ServerSettings r = new ServerSettings();
                    try
                    {
                        using (var api = new WebApiClient<IUtilsController>())
                        {
                            string resp = api.Api.GetAllSettings();
                            if (resp == "ERROR")
                                throw new ArgumentException("Failed to get all settings");
                            string resp2 = new Crypto(Class1.Sec1).DecryptFromBase64(resp);
                            r._settings = JsonSerializer.Deserialize<S[]>(resp2);
                            // If several entries use the key ReportCommands, the last one wins.
                            foreach (S s in r._settings)
                                if (s.K == "ReportCommands")
                                    r.ReportCommands = s.V;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logging.LogError(ex.Message, ex);
                    }
                    finally
                    {
                        _self = r;
                    }
                }
            }
            return _self;
        }
    }
    public string ReportCommands;
}
