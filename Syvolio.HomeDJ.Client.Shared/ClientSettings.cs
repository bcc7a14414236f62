/*
 * Loads a settings dictionary from a web API the first time any property reads it, decrypts and
 * caches it, and writes the encrypted payload to a local file. If the API path throws, the
 * dictionary is rebuilt from that file instead. Each typed property reads one key through
 * GetValue. GetValue converts the stored string with a TypeConverter and returns the property's
 * default when the key is missing or does not convert. Current returns one shared instance, and
 * nothing loads until a property is read.
 */
using System.ComponentModel;
using System.IO;
using System.Text;
using Enterprise.Diagnostics;
using Newtonsoft.Json;
using Syvolio.HomeDJ.Configuration;
using Syvolio.Privelix.Client.Interfaces;
using WebSocket4Net;

namespace Syvolio.HomeDJ.Client.Shared;

public class ClientSettings
{
    /// <summary>
    /// Holds the last encrypted payload received from the API, stored in the application base
    /// directory; it is read back only when the API path fails.
    /// </summary>
    private static string LastGoodKnownSettingsFilePath { get; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "server.settings");
    /// <summary>
    /// Static lock that serializes the lazy load, so concurrent first reads trigger a single fetch.
    /// </summary>
    private static object _lock = new object();
    private static ClientSettings _self;
    private ClientSettings()
    {
    }

    /// <summary>
    /// Stays null until a load succeeds; while it is null, every read of Values tries the API
    /// again.
    /// </summary>
    private Dictionary<string, string> _settings;
    private Dictionary<string, string> Values
    {
        get
        {
            lock (_lock)
            {
                if (_settings == null)
                {
                    try
                    {
                        using (var api = new WebApiClient<IUtilsController>())
                        {
                            // The payload is a base64 string which, once decrypted, is a JSON
                            // array of key/value pairs.
                            var encryptedSettings = api.Api.GetAllSettings();
                            var decrypt = new Crypto(Class1.Sec1);
                            var values = JsonConvert.DeserializeObject<KeyValuePair<string, string>[]>(decrypt.DecryptFromBase64(encryptedSettings));
                            _settings = new Dictionary<string, string>();
                            foreach (var pair in values)
                            {
                                // A duplicate key makes Add throw; it is logged and skipped, so
                                // the first value for that key wins.
                                try
                                {
                                    _settings.Add(pair.Key, pair.Value);
                                }
                                catch (Exception err)
                                {
                                    Logging.LogError("Failed to load settings key: [" + pair.Key + "]. Error: " + err.Message, err);
                                }
                            }

                            // Written only after decryption and parsing succeeded. If this write
                            // throws, _settings is already filled, but the catch below still runs
                            // and replaces it from the file when the file exists.
                            File.WriteAllText(LastGoodKnownSettingsFilePath, encryptedSettings, Encoding.UTF8);
                        }

                        return _settings;
                    }
                    catch (Exception ex)
                    {
                        Logging.LogError("Failed to load settings. Error: " + ex.Message, ex);
                        try
                        {
                            // Unlike the API path, a duplicate key here throws out of the loop
                            // into the outer catch, leaving only the pairs added before it.
                            if (File.Exists(LastGoodKnownSettingsFilePath))
                            {
                                var data = File.ReadAllText(LastGoodKnownSettingsFilePath, Encoding.UTF8);
                                var decrypt = new Crypto(Class1.Sec1);
                                var values = JsonConvert.DeserializeObject<KeyValuePair<string, string>[]>(decrypt.DecryptFromBase64(data));
                                _settings = new Dictionary<string, string>();
                                foreach (var pair in values)
                                {
                                    _settings.Add(pair.Key, pair.Value);
                                }
                            }
                        }
                        catch (Exception ex2)
                        {
                            Logging.LogError("Failed to load settings from file. Error: " + ex2.Message, ex2);
                        }

                        // If both sources fail, an empty dictionary is returned but not cached, so
                        // the next read retries the API.
                        return _settings ?? new Dictionary<string, string>();
                    }
                }

                return _settings;
            }
        }
    }

    /// <summary>
    /// IsValid is checked first, so ConvertFromString never throws on bad input. For example, with
    /// T = bool, "True" yields true, while "yes" is invalid and yields false with value = default.
    /// </summary>
    private bool TryGetValue<T>(string str, out T value)
    {
        TypeConverter objConverter = TypeDescriptor.GetConverter(typeof(T));
        if (objConverter.IsValid(str))
        {
            value = (T)objConverter.ConvertFromString(str);
            return true;
        }

        value = default(T);
        return false;
    }

    /// <summary>
    /// A missing key logs a warning. A key that is present but null or not convertible to T returns
    /// defaultValue without any log.
    /// </summary>
    private T GetValue<T>(string key, T defaultValue)
    {
        string value = null;
        if (this.Values.TryGetValue(key, out value))
        {
            T outV;
            outV = default;
            if (value != null && this.TryGetValue<T>(value, out outV))
                return outV;
        }
        else
        {
            Logging.LogWarn(string.Format("Value not found for key '{0}'", key));
        }

        return defaultValue;
    }
    public static ClientSettings Current
    {
        get
        {
            if (_self == null)
            {
                _self = new ClientSettings();
            }

            return _self;
        }
    }
    public string MyPrivelixUrlTitle
    {
        get
        {
            return this.GetValue<string>("MyPrivelixUrlTitle", string.Empty);
        }
    }

    public string MyPrivelixUrl
    {
        get
        {
            return this.GetValue<string>("MyPrivelixUrl", string.Empty);
        }
    }

    public bool IsWebSocketsEnabled
    {
        get
        {
            return this.GetValue<bool>("IsWebSocketEnabled", true);
        }
    }

    public bool IsWebSockets80Enabled
    {
        get
        {
            return this.GetValue<bool>("IsWebSocket80Enabled", true);
        }
    }

    public TimeSpan PlaylistSyncPollInterval
    {
        get
        {
            // Parsed by the TimeSpan converter, so a stored "00:15:00" means 15 minutes, which is
            // also the default.
            return this.GetValue<TimeSpan>("PlaylistSyncPollInterval", new TimeSpan(0, 15, 0));
        }
    }

    public TimeSpan CheckConnectionInterval
    {
        get
        {
            return this.GetValue<TimeSpan>("CheckConnectionInterval", new TimeSpan(0, 2, 0));
        }
    }

    public TimeSpan DelayBeforeRestaringRelay
    {
        get
        {
            return this.GetValue<TimeSpan>("DelayBeforeRestaringRelay", new TimeSpan(0, 0, 10));
        }
    }

    public TimeSpan WebSocketKeepAliveInterval
    {
        get
        {
            return this.GetValue<TimeSpan>("WebSocketKeepAliveInterval", new TimeSpan(0, 0, 30));
        }
    }

    public int WebSocketKeepAliveTimeoutMs
    {
        get
        {
            return this.GetValue<int>("WebSocketKeepAliveTimeoutMs", 15000);
        }
    }

    public WebSocketVersion WebSocket80Version
    {
        get
        {
            // Read as a string and parsed with Enum.TryParse, which is case-sensitive here. A
            // missing key or an unparsable value yields None.
            var value = this.GetValue<string>("WebSocket80Version", "None");
            WebSocketVersion outValue = WebSocketVersion.None;
            if (Enum.TryParse<WebSocketVersion>(value, out outValue))
            {
                return outValue;
            }

            return WebSocketVersion.None;
        }
    }

    public int WebSocket80OpenTimeoutMs
    {
        get
        {
            return this.GetValue<int>("WebSocket80OpenTimeoutMs", 60000);
        }
    }

    public bool ForceDbSaveAtTheEnd
    {
        get
        {
            return this.GetValue<bool>("ForceDbSaveAtTheEnd", true);
        }
    }
    
    public bool EnableAnalytics
    {
        get
        {
            return this.GetValue<bool>("HomeServer_EnableAnalytics", true);
        }
    }
    public int AnalyticsThreadTime
    {
        get
        {
            return this.GetValue<int>("AnalyticsThreadTime", 60000);
        }
    }
    public bool EnableArtworkUpload 
    {
        get
        {
            return this.GetValue<bool>("HomeServer_EnableArtworkUpload", false);
        }
    }
    
    public string DiscogsApiUrl 
    {
        get
        {
            // The lookup keys use the spelling "Discorg" and must match the stored keys exactly.
            return this.GetValue<string>("DiscorgDatabaseApiUrl", string.Empty);
        }
    }

    public string DiscogsApiKey
    {
        get
        {
            return this.GetValue<string>("DiscorgApiKey", string.Empty);
        }
    }
    
    public string DiscogsApiSecret
    {
        get
        {
            return this.GetValue<string>("DiscorgApiSecret", string.Empty);
        }
    }

    public string TitlesStopChars 
    {
        get
        {
            // Returned as one string with no splitting; each character in the default is a
            // separate stop character for the caller to interpret.
            return this.GetValue<string>("TitlesStopChars", "/[];|{}()-");
        }
    }
}
