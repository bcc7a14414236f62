using System.Data;
using System.Data.Common;
using System.Net;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Data.Sqlite;

namespace Privelix.LocalStorage;

[SupportedOSPlatform("windows")]
public sealed class ConfigurationSettings
{
    private readonly object cacheGate = new();
    private readonly Dictionary<string, string> cache = new(StringComparer.Ordinal);
    private long cacheRevision = -1;
    private string cacheEpoch = "";

    public ConfigurationSettings() => ConfigurationAccess.EnsureReady();

    internal static string Key(string? section, string name)
    {
        if (string.IsNullOrWhiteSpace(section)) { return Uri.EscapeDataString(name.Trim().ToLowerInvariant()); }
        return Uri.EscapeDataString(section.Trim().ToLowerInvariant()) + "/" + Uri.EscapeDataString(name.Trim().ToLowerInvariant());
    }

    private static bool Sensitive(string key)
    {
        // Section/name storage keys (not human labels) define secret material.
        return key == "cred" ||
            key.StartsWith("security/", StringComparison.Ordinal) ||
            key.StartsWith("credentials/", StringComparison.Ordinal) ||
            key.StartsWith("proxy/", StringComparison.Ordinal) ||
            new[] { "password", "token", "secret", "credential", "privatekey" }.Any(key.Contains);
    }

    private static byte[] Entropy(string key) => Encoding.UTF8.GetBytes("Privelix settings v1:" + key);

    private sealed record StoredValue(string Key, string Value, bool Protected);

    private static StoredValue Encode(string key, string value)
    {
        if (!Sensitive(key)) { return new(key, value, false); }
        byte[] bytes = Encoding.UTF8.GetBytes(value);
        try { return new(key, Convert.ToBase64String(ProtectedData.Protect(bytes, Entropy(key), DataProtectionScope.LocalMachine)), true); }
        finally { CryptographicOperations.ZeroMemory(bytes); }
    }

    private static string Decode(string key, string value, bool protectedValue)
    {
        if (!protectedValue) { return value; }
        byte[] bytes = ProtectedData.Unprotect(Convert.FromBase64String(value), Entropy(key), DataProtectionScope.LocalMachine);
        try { return Encoding.UTF8.GetString(bytes); }
        finally { CryptographicOperations.ZeroMemory(bytes); }
    }

    private static string Meta(SqliteConnection db, SqliteTransaction? tx, string key) =>
        LocalDatabase.Scalar(db, tx, SqlStatements.Get("Configuration.MetaRead"), ("$key", key)) as string ?? "";
    private static void Meta(SqliteConnection db, SqliteTransaction tx, string key, string value) =>
        LocalDatabase.Execute(db, tx, SqlStatements.Get("Configuration.MetaWrite"), ("$key", key), ("$value", value));

    private static string ReadValue(SqliteConnection db, SqliteTransaction? tx, string key)
    {
        using SqliteCommand command = LocalDatabase.Command(db, tx, SqlStatements.Get("Configuration.Read"), ("$key", key));
        using SqliteDataReader reader = command.ExecuteReader();
        return reader.Read() ? Decode(key, reader.GetString(0), reader.GetBoolean(1)) : "";
    }

    private static void Write(SqliteConnection db, SqliteTransaction tx, StoredValue value) =>
        LocalDatabase.Execute(db, tx, SqlStatements.Get("Configuration.Write"),
        ("$key", value.Key), ("$value", value.Value), ("$protected", value.Protected ? 1 : 0));

    public long Revision { get { using var db = LocalDatabase.OpenRead(LocalDatabase.SettingsPath); return long.Parse(Meta(db, null, "revision")); } }
    public string ChangeStamp { get { using var db = LocalDatabase.OpenRead(LocalDatabase.SettingsPath); using var tx = db.BeginTransaction(deferred: true); string stamp = Meta(db, tx, "epoch") + ":" + Meta(db, tx, "revision"); tx.Commit(); return stamp; } }

    public (string? Value, string Stamp) ReadSnapshot(string? section, string name)
    {
        using SqliteConnection db = LocalDatabase.OpenRead(LocalDatabase.SettingsPath);
        using SqliteTransaction tx = db.BeginTransaction(deferred: true);
        string stamp = Meta(db, tx, "epoch") + ":" + Meta(db, tx, "revision");
        string? value = ReadValue(db, tx, Key(section, name));
        tx.Commit();
        return (value, stamp);
    }

    internal static void VerifyReadableSecrets(SqliteConnection db)
    {
        using SqliteCommand command = LocalDatabase.Command(db, null, SqlStatements.Get("Configuration.List"));
        using SqliteDataReader reader = command.ExecuteReader();
        while (reader.Read()) { _ = Decode(reader.GetString(0), reader.GetString(1), reader.GetBoolean(2)); }
    }

    public string? ReadValue(string? section, string name)
    {
        string key = Key(section, name);
        lock (cacheGate)
        {
            using SqliteConnection db = LocalDatabase.OpenRead(LocalDatabase.SettingsPath);
            using SqliteTransaction tx = db.BeginTransaction(deferred: true);
            long revision = long.Parse(Meta(db, tx, "revision"));
            string epoch = Meta(db, tx, "epoch");
            if (revision != cacheRevision || epoch != cacheEpoch)
            {
                cache.Clear();
                cacheRevision = revision;
                cacheEpoch = epoch;
            }
            if (!cache.TryGetValue(key, out string? cached)) { cache[key] = cached = ReadValue(db, tx, key); }
            tx.Commit();
            return cached;
        }
    }

    public void WriteValue(string? section, string name, string value) => UpdateValue(section, name, _ => value);

    public void UpdateValue(string? section, string name, Func<string?, string?> update)
    {
        string key = Key(section, name);
        LocalDatabase.WriteTransaction(LocalDatabase.SettingsPath, (db, tx) =>
        {
            string? current = ReadValue(db, tx, key);
            string? replacement = update(current);
            if (replacement is null)
            {
                LocalDatabase.Execute(db, tx, SqlStatements.Get("Configuration.Delete"), ("$key", key));
            }
            else if (replacement != current)
            {
                Write(db, tx, Encode(key, replacement));
            }
        });
        lock (cacheGate) { cache.Clear(); cacheRevision = -1; }
    }
    public void Clear()
    {
        LocalDatabase.Write(LocalDatabase.SettingsPath, SqlStatements.Get("Configuration.Clear"));
        lock (cacheGate) { cache.Clear(); cacheRevision = -1; }
    }

    public void MigrateLegacyFiles()
    {
        string iniPath = Path.Combine(LocalDatabase.InstallationRoot, "homedj.ini");
        string credentialsPath = Path.Combine(LocalDatabase.InstallationRoot, "cred.cfg");
        (string INIDigest, string CredentialsDigest) = LocalDatabase.WriteTransaction(LocalDatabase.SettingsPath, (db, tx) =>
        {
            if (Meta(db, tx, "legacy_import_complete") != "1")
            {
                Dictionary<string, string> settings = new(StringComparer.Ordinal);
                string iniDigest = File.Exists(iniPath) ? FileDigest(iniPath) : "";
                string credentialsDigest = File.Exists(credentialsPath) ? FileDigest(credentialsPath) : "";
                if (iniDigest.Length > 0)
                {
                    settings = LegacyConfigurationReader.ReadAll(iniPath);
                    if (settings.Count == 0 && new FileInfo(iniPath).Length > 0)
                    {
                        throw new InvalidDataException("No readable settings were found in the legacy INI file. It was retained.");
                    }
                    settings.Remove(Key("media", "fullscan"));
                    settings.Remove(Key("media", "scanmode"));
                    if (settings.TryGetValue(Key("media", "folders"), out string? countText))
                    {
                        if (!int.TryParse(countText, out int count) || count < 0)
                        {
                            throw new InvalidDataException("Invalid legacy folder count; original files were retained.");
                        }
                        List<string> folders = [];
                        for (int index = 0; index < count; index++)
                        {
                            if (!settings.TryGetValue(Key("media", "folder_" + index), out string? encoded) || string.IsNullOrWhiteSpace(encoded))
                            {
                                throw new InvalidDataException("Incomplete legacy folder list; original files were retained.");
                            }
                            folders.Add(WebUtility.UrlDecode(encoded));
                        }
                        foreach (string key in settings.Keys.Where(key => key.StartsWith("media/folder_", StringComparison.Ordinal)).ToArray()) { settings.Remove(key); }
                        settings[Key("media", "folders")] = JsonSerializer.Serialize(folders);
                    }
                    if (settings.TryGetValue(Key("media", "folders"), out string? foldersJson))
                    {
                        string[] importedFolders = JsonSerializer.Deserialize<string[]>(foldersJson) ?? [];
#if NET
                        if (importedFolders.Any(folder => string.IsNullOrWhiteSpace(folder) || !Path.IsPathFullyQualified(folder)))
#else
                        if (importedFolders.Any(folder => string.IsNullOrWhiteSpace(folder) || !Path.IsPathRooted(folder)))
#endif
                        {
                            throw new InvalidDataException("Invalid legacy folder path; original files were retained.");
                        }
                    }
                    if (FileDigest(iniPath) != iniDigest)
                    {
                        throw new IOException("Legacy configuration changed during import; original files were retained.");
                    }
                }
                if (credentialsDigest.Length > 0 && !string.IsNullOrWhiteSpace(File.ReadAllText(credentialsPath)))
                {
                    settings[Key("", "cred")] = File.ReadAllText(credentialsPath).Trim();
                    if (FileDigest(credentialsPath) != credentialsDigest)
                    {
                        throw new IOException("Legacy credentials changed during import; original files were retained.");
                    }
                }

                List<StoredValue> manifest = [];
                foreach (KeyValuePair<string, string> item in settings)
                {
                    StoredValue stored = Encode(item.Key, item.Value);
                    Write(db, tx, stored);
                    if (ReadValue(db, tx, item.Key) != item.Value)
                    {
                        throw new CryptographicException("Configuration read-back verification failed; original files were retained.");
                    }
                    manifest.Add(stored);
                }
                Meta(db, tx, "legacy_ini_digest", iniDigest);
                Meta(db, tx, "legacy_credentials_digest", credentialsDigest);
                Meta(db, tx, "legacy_import_manifest", JsonSerializer.Serialize(manifest));
                Meta(db, tx, "legacy_import_complete", "1");
            }
            return (Meta(db, tx, "legacy_ini_digest"), Meta(db, tx, "legacy_credentials_digest"));
        });

        // A committed import is verified only after SQLite closes its database;
        // at that point it is safe to retire only the exact files that produced it.
        // Deleting a one-time legacy source must never turn the already-verified
        // state into a startup/update blocker.
        LocalDatabase.WriteTransaction(LocalDatabase.SettingsPath, (db, tx) =>
        {
            if (Meta(db, tx, "legacy_import_verified") == "1") { return; }
            foreach (StoredValue item in JsonSerializer.Deserialize<StoredValue[]>(Meta(db, tx, "legacy_import_manifest")) ?? [])
            {
                if (ReadValue(db, tx, item.Key) != Decode(item.Key, item.Value, item.Protected))
                {
                    throw new CryptographicException("Committed configuration verification failed; original files were retained.");
                }
            }
            Meta(db, tx, "legacy_import_verified", "1");
            Meta(db, tx, "legacy_import_manifest", "[]");
        });
        void RemoveVerified(string path, string digest)
        {
            try
            {
                if (!File.Exists(path) || digest.Length == 0) { return; }
                if (FileDigest(path) != digest)
                {
                    LocalDatabase.ReportDiagnostic("Legacy cleanup deferred: " + Path.GetFileName(path) + " changed after the verified import. The file was retained; existing database settings remain in use.");
                    return;
                }
                FileAttributes attributes = File.GetAttributes(path);
                if ((attributes & FileAttributes.ReparsePoint) == 0)
                {
                    File.SetAttributes(path, attributes & ~FileAttributes.ReadOnly);
                }
                File.Delete(path);
            }
            catch (FileNotFoundException) { }
            catch (DirectoryNotFoundException) { }
            catch (Exception error) when (error is IOException or UnauthorizedAccessException)
            {
                LocalDatabase.ReportDiagnostic($"Legacy cleanup deferred: {Path.GetFileName(path)} could not be removed ({error.GetType().Name}). Existing verified database settings remain in use.");
            }
        }
        RemoveVerified(iniPath, INIDigest);
        RemoveVerified(credentialsPath, CredentialsDigest);
        LocalDatabase.Write(LocalDatabase.SettingsPath, SqlStatements.Get("Configuration.RemoveObsolete"));

        // Recover a credential migration interrupted after committing but before
        // deleting its openly readable scratch sibling. It is removed only when it
        // exactly matches the verified credentials digest.
        string credentialTemp = credentialsPath + "_tmp";
        if (CredentialsDigest.Length > 0 && !File.Exists(credentialsPath)) { RemoveVerified(credentialTemp, CredentialsDigest); }
    }

    public string DiagnosticSnapshot()
    {
        using SqliteConnection db = LocalDatabase.OpenRead(LocalDatabase.SettingsPath);
        using SqliteCommand command = LocalDatabase.Command(db, null, SqlStatements.Get("Configuration.List"));
        using SqliteDataReader reader = command.ExecuteReader();
        StringBuilder builder = new();
        string? currentSection = null;
        while (reader.Read())
        {
            string stored = reader.GetString(0);
            int separator = stored.IndexOf('/');
            if (separator < 0) { continue; }
            string section = Uri.UnescapeDataString(stored[..separator]), name = Uri.UnescapeDataString(stored[(separator + 1)..]);
            if (section == "credentials") { continue; }
            if (section != currentSection)
            {
                builder.Append('[').Append(section).AppendLine("]");
                currentSection = section;
            }
            builder.Append(name).Append('=').AppendLine(reader.GetBoolean(2) ? "[protected]" : reader.GetString(1));
        }
        return builder.ToString();
    }

    internal static string FileDigest(string path) => Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(path)));
}
