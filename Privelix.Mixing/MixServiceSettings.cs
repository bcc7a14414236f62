/*
 * Reads and writes values in the MixService section of one shared ConfigurationSettings store,
 * which is created lazily on first use after migrating legacy files. Typed properties parse the
 * stored strings and fall back to defaults. Initialize fills in missing values and a random access
 * token.
 */
using Privelix.LocalStorage;
using System.Net;
using System.Security.Cryptography;

namespace Privelix.Mixing;

public sealed class MixServiceSettings
{
    static readonly Lazy<ConfigurationSettings> settings = new(() =>
    {
        ConfigurationSettings value = new();
        value.MigrateLegacyFiles();
        return value;
    });

    public string Read(string key) => settings.Value.ReadValue("MixService", key);

    public void Write(string key, string value) => settings.Value.WriteValue("MixService", key, value);

    public int InitialPort => int.TryParse(Read("InitialPort"), out int value) && value is > 0 and <= IPEndPoint.MaxPort ? value : 1967;

    /// <summary>
    /// Missing or out-of-range values give 0, which the client treats as "not started".
    /// </summary>
    public int ActivePort => int.TryParse(Read("ActivePort"), out int value) && value is > 0 and <= IPEndPoint.MaxPort ? value : 0;

    /// <summary>
    /// Non-numeric values give one minute; numbers are clamped, so 5000 becomes 1440 and 0 becomes
    /// 1.
    /// </summary>
    public TimeSpan RefreshInterval => TimeSpan.FromMinutes(int.TryParse(Read("RefreshIntervalMinutes"), out int value) ? Math.Clamp(value, 1, 1440) : 1);

    public string AccessToken => Read("AccessToken");

    public void Initialize()
    {
        if (Read("InitialPort").Length == 0)
            Write("InitialPort", "1967");

        string interval = Read("RefreshIntervalMinutes");
        // A stored "120" with no policy version is reset to "1". Writing the version afterwards
        // makes this a one-time change.
        if (interval.Length == 0 ||
            (Read("RefreshPolicyVersion").Length == 0 && interval is "120"))
            Write("RefreshIntervalMinutes", "1");

        if (Read("RefreshPolicyVersion").Length == 0)
            Write("RefreshPolicyVersion", "1");

        // 32 random bytes give a 64-character hex token.
        if (AccessToken.Length == 0)
            Write("AccessToken", Convert.ToHexString(RandomNumberGenerator.GetBytes(32)));
    }
}
