// Part of the stand-in for the central Privelix server: its settings (the one user it accepts) and
// what clients send it, kept as files under its data folder so that a run can be checked.
using System.IO.Compression;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.ServiceModel;

namespace Privelix.CentralServer;

public class Settings
{
    public string UserName { get; set; }
    public string Password { get; set; }
    public string Email { get; set; }
    public string LatestVersion { get; set; } = Class1.Version;
    public string MinimumVersion { get; set; }
    public JArray Friends { get; set; } = new JArray();
    public Dictionary<string, string> ClientSettings { get; set; } = new();
}

public class Store
{
    readonly object _lock = new();
    public Settings Settings { get; }
    public string Data { get; }
    public bool Importing { get; private set; }

    public Store(string settingsFile, string dataFolder)
    {
        Settings = JsonConvert.DeserializeObject<Settings>(File.ReadAllText(settingsFile));
        if (string.IsNullOrEmpty(Settings.UserName) || string.IsNullOrEmpty(Settings.Password))
            throw new InvalidDataException(settingsFile + " must name UserName and Password.");
        Data = Path.GetFullPath(dataFolder);
        Directory.CreateDirectory(Data);
        if (!File.Exists(PathOf("users.json")))
        {
            var friends = new JArray(Settings.Friends.Select(f => new JObject((JObject)f) { ["Created"] = DateTime.UtcNow, ["LastSignIn"] = DateTime.UtcNow, ["IsOnline"] = false }));
            Save("users.json", friends);
        }
    }

    public string PathOf(params string[] parts)
    {
        var path = Path.Combine(new[] { Data }.Concat(parts).ToArray());
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        return path;
    }

    public T Load<T>(string name) where T : JToken, new()
    {
        lock (_lock)
        {
            var path = PathOf(name);
            return File.Exists(path) ? (T)JToken.Parse(File.ReadAllText(path)) : new T();
        }
    }

    public void Save(string name, JToken value)
    {
        lock (_lock)
            File.WriteAllText(PathOf(name), value.ToString(Formatting.Indented));
    }

    /// <summary>Appends one JSON line to log/{name}.jsonl and returns how many lines it now holds.</summary>
    public int Log(string name, object entry)
    {
        lock (_lock)
        {
            var path = PathOf("log", name + ".jsonl");
            var line = JObject.FromObject(entry);
            line.AddFirst(new JProperty("Received", DateTime.UtcNow));
            File.AppendAllText(path, line.ToString(Formatting.None) + Environment.NewLine);
            return File.ReadLines(path).Count();
        }
    }

    // ---- the one user ----

    /// <summary>A server id: "{user}_{machine name}" (StreamerSettings.ServerID).</summary>
    public bool IsServerId(string id) => id != null && id.StartsWith(Settings.UserName + "_", StringComparison.OrdinalIgnoreCase);

    public bool IsUser(string name) => string.Equals(name?.Trim(), Settings.UserName, StringComparison.OrdinalIgnoreCase);

    /// <summary>Checks a user name and a password as clients send it: Crypto(Class1.Sec2) base64.</summary>
    public bool CheckPassword(string name, string encPassword)
    {
        if (!IsUser(name) || string.IsNullOrEmpty(encPassword)) return false;
        try { return new Crypto(Class1.Sec2).DecryptFromBase64(encPassword) == Settings.Password; }
        catch { return false; }
    }

    public Guid NewSession(string name, JObject info)
    {
        var token = Guid.NewGuid();
        var sessions = Load<JObject>("sessions.json");
        info["UserName"] = Settings.UserName;
        info["Started"] = DateTime.UtcNow;
        sessions[token.ToString()] = info;
        Save("sessions.json", sessions);
        return token;
    }

    public bool IsToken(string token) =>
        Guid.TryParse(token, out var t) && t != Guid.Empty && Load<JObject>("sessions.json")[t.ToString()] != null;

    /// <summary>Decrypts a value encrypted with the given key; null if it is not.</summary>
    public static string Decrypt(string key, string enc)
    {
        try { return enc == null ? null : new Crypto(key).DecryptFromBase64(enc); }
        catch { return null; }
    }

    public static string Encrypt(string key, string clear) => new Crypto(key).EncryptToBase64(clear);

    // ---- library: the tracks of uploaded databases (alltracks.json inside db.zip) ----

    public JArray Tracks => Load<JArray>("library.json");

    /// <summary>Imports an uploaded library database: a zip holding alltracks.json, whose first line is
    /// "True" (full), "False" (incremental) or "Analysis", then one ScanTrack JSON per line.</summary>
    public string ImportLibrary(string zipPath)
    {
        Importing = true;
        try
        {
            string[] lines;
            using (var zip = ZipFile.OpenRead(zipPath))
            {
                var entry = zip.Entries.FirstOrDefault(e => e.Name.Equals("alltracks.json", StringComparison.OrdinalIgnoreCase))
                    ?? throw new InvalidDataException("The upload holds no alltracks.json.");
                using var reader = new StreamReader(entry.Open());
                lines = reader.ReadToEnd().Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
            }
            if (lines.Length == 0) throw new InvalidDataException("alltracks.json is empty.");
            string kind = lines[0];
            lock (_lock)
            {
                var old = Tracks.Cast<JObject>().ToDictionary(Key, StringComparer.OrdinalIgnoreCase);
                var result = kind == "True" ? new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase) : new Dictionary<string, JObject>(old, StringComparer.OrdinalIgnoreCase);
                long next = old.Values.Select(t => (long)t["TrackID"]).DefaultIfEmpty(0).Max() + 1;
                foreach (var line in lines.Skip(1))
                {
                    var track = JObject.Parse(line);
                    var key = Key(track);
                    track["TrackID"] = old.TryGetValue(key, out var known) ? known["TrackID"] : next++;
                    if (kind == "Analysis" && result.TryGetValue(key, out var existing))
                    {
                        existing.Merge(track, new JsonMergeSettings { MergeNullValueHandling = MergeNullValueHandling.Ignore });
                        continue;
                    }
                    result[key] = track;
                }
                Save("library.json", new JArray(result.Values));
                return $"{kind}: {lines.Length - 1} tracks received, {result.Count} in library";
            }
        }
        finally
        {
            Importing = false;
        }
    }

    /// <summary>An analysis upload's "..._final.mp3" is the track the library upload sent as "..._toprocess.mp3".</summary>
    static string Key(JObject t) => ((string)t["FilePath"])?.Replace("_final.mp3", "_toprocess.mp3") + "|" + (string)t["StartTime"];

    public static Track ToTrack(JObject t) => t.ToObject<Track>();

    public static TrackInMemDbItem2 ToItem(JObject t) => new TrackInMemDbItem2
    {
        TrackId = (long)t["TrackID"],
        ArtistName = (string)t["Artist"],
        AlbumName = (string)t["Album"],
        AlbumHash = (long?)t["AlbumID"] ?? 0,
        AlbumId = AlbumIdOf(t),
        SourceFilePath = (string)t["SourceFilePath"] ?? (string)t["FilePath"],
        Name = (string)t["Name"],
        Seconds = (int?)t["Seconds"] ?? 0,
        Bitrate = (int?)t["Bitrate"] ?? 0,
        StartTime = (string)t["StartTime"],
        Duration = (string)t["Duration"],
        Genre = (string)t["Genre"],
    };

    /// <summary>Server-side album number: a stable positive number of the album's artist and name.</summary>
    public static int AlbumIdOf(JObject t) =>
        (int)(Crypto.HashToFileNameCI((string)t["Artist"] + "|" + (string)t["Album"]).Aggregate(17L, (h, c) => (h * 31 + c) % 1000000007) % int.MaxValue);
}
