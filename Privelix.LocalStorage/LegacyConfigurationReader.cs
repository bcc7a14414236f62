/*
 * Imports every entry of an INI-format file through GetPrivateProfileStringW. ReadAll lists the
 * sections, then each section's keys, then reads each value into one dictionary keyed by
 * ConfigurationSettings.Key.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace Privelix.LocalStorage;

[SupportedOSPlatform("windows")]
internal static partial class LegacyConfigurationReader
{
    [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileStringW",
        CharSet = CharSet.Unicode)]
    private static extern int Read(
        string section, string key, string fallback,
        [Out] char[] buffer, int size, string path);

    private static string ReadText(string path, string? section, string? key)
    {
        // Buffers start at 4096 characters and double up to 4 Mi, which is 11 sizes. A length of
        // size-1 or size-2 signals truncated text, so only shorter results are accepted.
        for (int size = 4096; size <= 4 * 1024 * 1024; size *= 2)
        {
            var buffer = new char[size];
            // A null section or key makes the call return a null-separated list of section or key
            // names instead of a single value.
            int length = Read(section!, key!, "", buffer, size, path);
            if (length < size - 2)
            {
                return new string(buffer, 0, length);
            }
        }
        throw new InvalidDataException("A legacy configuration entry is too large to import safely.");
    }

    public static Dictionary<string, string> ReadAll(string path)
    {
        var values = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (string? section in ReadText(path, null, null).Split(
                     '\0', StringSplitOptions.RemoveEmptyEntries))
        {
            foreach (string? key in ReadText(path, section, null).Split(
                         '\0', StringSplitOptions.RemoveEmptyEntries))
            {
                values[ConfigurationSettings.Key(section!, key!)] = ReadText(path, section, key);
            }
        }
        return values;
    }
}
