// Part of the stand-in for the central Privelix server: the REST controllers under /client/{controller}/{action}
// as the project's clients call them (008 interfaces, 013 clients: GET query parameters, POST JSON body,
// JSON replies). Every answer is worked out from what the clients sent before.
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.Model.Security;
using Syvolio.HomeDJ.ServiceModel;
using JsonSerializer = Syvolio.HomeDJ.ServiceModel.JsonSerializer;
using Syvolio.HomeDJ.ServiceModel.Rg;

namespace Privelix.CentralServer;

public class Api(Store store, Ports ports)
{
    const string AuthFailed = "ERROR:Authentication Failed";

    public object Call(string controller, string action, IQueryCollection q, JToken body, HttpContext ctx)
    {
        string Q(string name) => q[name].FirstOrDefault();
        long L(string name) => long.TryParse(Q(name), out var v) ? v : 0;
        switch ((controller + "/" + action).ToLowerInvariant())
        {
            // ---- ISecurityController ----
            case "security/startsession3":
                return StartSession((string)body?["Enc"], ctx);
            case "security/unregister":
                {
                    var info = Deserialize<LoginInfo>(Store.Decrypt(Class1.Sec1, Q("loginInfo")));
                    if (info == null || !store.CheckPassword(info.UserName, info.Password)) return AuthFailed;
                    store.Log("unregister", new { info.UserName, Why = Q("why") });
                    return string.Empty;
                }
            case "security/getusers":
                return store.IsToken(Q("token"))
                    ? Store.Encrypt(Class1.Sec1, JsonConvert.SerializeObject(store.Load<JArray>("users.json"), MsDates))
                    : "ERROR";
            case "security/updateuser":
            case "security/deleteuser":
                {
                    var user = Parse(Store.Decrypt(Class1.Sec2, Q("enc"))) as JObject;
                    if (!store.IsToken(Q("token")) || user == null) return "ERROR";
                    var users = store.Load<JArray>("users.json");
                    var old = users.FirstOrDefault(u => string.Equals((string)u["UserName"], (string)user["UserName"], StringComparison.OrdinalIgnoreCase));
                    if (old == null) return "ERROR";
                    if (action.StartsWith("update", StringComparison.OrdinalIgnoreCase)) old.Replace(user); else old.Remove();
                    store.Save("users.json", users);
                    return string.Empty;
                }

            // ---- IUtilsController ----
            case "utils/checkversion":
                {
                    var version = Q("version");
                    store.Log("version", new { ServerId = Q("serverId"), Version = version });
                    bool newer = Compare(store.Settings.LatestVersion, version) > 0;
                    bool locked = store.Settings.MinimumVersion != null && Compare(version, store.Settings.MinimumVersion) < 0;
                    return new CheckVersionStatus
                    {
                        Version = newer ? store.Settings.LatestVersion : string.Empty,
                        NeedUpgrade = newer,
                        VersionLockMessage = locked ? $"Version {version} is no longer supported; please update to {store.Settings.LatestVersion}." : string.Empty,
                    };
                }
            case "utils/getlatestversion":
                return store.Settings.LatestVersion;
            case "utils/relaygetbestserver":
                return (ushort)ports.Relay;
            case "utils/websocketgetbestserver":
                return (ushort)ports.Http;
            case "utils/ping":
                return store.IsToken(Q("token"));
            case "utils/checkserveridconnection":
                {
                    string serverId = Q("serverId");
                    store.Log("connection", new { ServerId = serverId, GatewayIp = Q("gatewayIp"), LocalIp = Q("localIp"), HostName = Q("hostName") });
                    // 1 = reachable directly, 0 = through the relay, -1 = unknown server
                    if (!store.IsServerId(serverId)) return -1;
                    return 0;
                }
            case "utils/isbatchrunning":
                return store.IsUser(Store.Decrypt(Class1.Sec1, Q("enc"))) ? store.Importing : null;
            case "utils/getclientip":
                return ctx.Connection.RemoteIpAddress?.MapToIPv4().ToString();
            case "utils/getallsettings":
                return Store.Encrypt(Class1.Sec1, JsonConvert.SerializeObject(store.Settings.ClientSettings.ToArray()));
            case "utils/getwebsocketurl":
                return $"ws://127.0.0.1:{ports.Http}/ws";
            case "utils/iscreativeexists":
                return store.Load<JObject>("artwork.json")[Q("hash") ?? ""] != null;
            case "utils/sip":
                return $"127.0.0.1:{ports.Http}";

            // ---- ILibraryController ----
            case "library/gettracks":
                return Tokened(Q("token"), () => Find(Q("artist"), L("albumHash"), Q("album"), Q("name")).Select(Store.ToTrack).ToArray());
            case "library/getfilepath":
                return Tokened(Q("token"), () => Find(Q("artist"), L("albumHash"), Q("album"), Q("name")).Select(Store.ToItem).FirstOrDefault()?.SourceFilePath);
            case "library/gettrackinmemdbitem":
                return Tokened(Q("token"), () => TrackById(L("trackId")) is JObject t ? Store.ToItem(t) : null);
            case "library/getsongcount":
                return store.IsUser(Store.Decrypt(Class1.Sec2, Q("enc"))) ? store.Tracks.Count : -1L;

            // ---- ILibscanController, ILogController: log lines ----
            case "libscan/log":
            case "libscan/started":
            case "libscan/ended":
            case "libscan/failed":
            case "libscan/saved":
            case "libscan/folders":
            case "libscan/heartbeat":
            case "log/logopenport":
            case "log/reportservererror":
            case "log/loguploadmessage":
            case "log/loguploadmessage2":
                return store.Log(controller.ToLowerInvariant() + "." + action, body ?? (object)q.ToDictionary(p => p.Key, p => p.Value.ToString()));

            // ---- IPlaylistController ----
            case "playlist/uploadplaylists":
            case "playlist/uploaditunesplaylists":
                {
                    string user = (string)body?["UserName"];
                    if (!store.IsUser(user)) return AuthFailed;
                    var file = store.PathOf("playlists", action.Contains("iTunes", StringComparison.OrdinalIgnoreCase) ? "uploaded-itunes.json" : "uploaded.json");
                    int offset = (int?)body["Offset"] ?? 0;
                    string have = offset == 0 || !File.Exists(file) ? "" : File.ReadAllText(file);
                    if (have.Length != offset) return $"Chunk at {offset} does not follow the {have.Length} characters received.";
                    File.WriteAllText(file, have + (string)body["Data"]);
                    return string.Empty;
                }
            case "playlist/publishplaylists":
                return Publish(body);
            case "playlist/getplaylists":
                {
                    if (!store.IsToken(Q("token"))) return "ERROR";
                    long changed = L("changed");
                    var list = store.Load<JArray>("playlists/published.json").Where(p => (long)p["c"] > changed).ToArray();
                    return Store.Encrypt(Class1.Sec2, new JArray(list).ToString(Formatting.None));
                }
            case "playlist/getplaylistdetails":
                return PlaylistDetails(Store.Decrypt(Class1.Sec2, Q("enc")));

            // ---- IRgController ----
            case "rg/get":
                {
                    if (!store.IsToken(Q("token"))) return null;
                    var rg = store.Load<JObject>("replaygain.json")[L("id").ToString()];
                    return rg?.ToObject<ReplayGain>() ?? new ReplayGain { IsComplete = false };
                }
            case "rg/save":
                {
                    var request = body?.ToObject<RgInfoSaveRequest>();
                    if (request == null || !IsServer(request.SID)) throw new UnauthorizedAccessException("Unknown server id.");
                    var all = store.Load<JObject>("replaygain.json");
                    foreach (var info in request.Info ?? [])
                    {
                        var track = TrackById(info.TrackId);
                        all[info.TrackId.ToString()] = JObject.FromObject(new ReplayGain
                        {
                            FilePath = (string)track?["FilePath"], Gain = info.Gain, MaxVolume = info.Max, HistorgramValue = info.hv,
                            IsComplete = info.Status == 200, FromTags = info.FromTags == 1,
                        });
                    }
                    store.Save("replaygain.json", all);
                    return null;
                }
            case "rg/getnexttoscan":
                return IsServer(Q("sid")) ? ToScan().Take(100).Select(RgScanOf).ToArray() : null;
            // ---- IUploadController ----
            case "upload/uploadtrackstart":
                {
                    if (!store.IsToken((string)body?["Token"])) return new FileUploadResponse2 { ErrorMessage = "Invalid token" };
                    var file = store.PathOf("uploads", "tracks", Safe((string)body["OutFile"]));
                    return new FileUploadResponse2 { Position = File.Exists(file) ? new FileInfo(file).Length : 0, Port = ports.TcpUpload };
                }
            case "upload/uploadtrackend":
            case "upload/uploadtrackfailed":
                store.Log("upload." + action, body ?? (object)q.ToDictionary(p => p.Key, p => p.Value.ToString()));
                return store.IsToken((string)body?["Token"] ?? Q("token")) ? string.Empty : "Invalid token";
            case "upload/savechunk":
                return SaveChunk((string)body?["H"], (string)body?["D"]);

            // ---- IiTunesController ----
            case "itunes/searchalbums":
                return store.IsToken(Q("token")) ? (string)store.Load<JObject>("itunes.json")[Q("artist") ?? ""] : null;
            case "itunes/savealbumsearch":
                {
                    if (!store.IsToken((string)body?["Token"])) return "Invalid token";
                    var data = (string)body["Data"];
                    var term = (string)Parse(Store.Decrypt(Class1.Sec1, data))?["Term"];
                    if (term == null) return "Invalid data";
                    var all = store.Load<JObject>("itunes.json");
                    all[term] = data;
                    store.Save("itunes.json", all);
                    return "OK";
                }

        }
        throw new KeyNotFoundException($"The stand-in has no route {controller}/{action}.");
    }

    public static readonly JsonSerializerSettings MsDates = new() { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat };

    string StartSession(string enc, HttpContext ctx)
    {
        var info = LoginOf(enc);
        if (info == null) return "ERROR:Invalid request";
        if (!store.CheckPassword(info.UserName, info.UserPassword))
        {
            store.Log("logins", new { info.UserName, Accepted = false, Ip = ctx.Connection.RemoteIpAddress?.ToString() });
            return AuthFailed;
        }
        var token = store.NewSession(info.UserName, JObject.FromObject(new
        {
            info.SoftVersion, info.MACs, info.Adapters, info.IpAddress, info.TcpPort, info.OSVersion, info.ServerConfig, info.ServerState,
        }));
        store.Log("logins", new { info.UserName, Accepted = true, Token = token, info.SoftVersion });
        return Store.Encrypt(Class1.Sec2, Store.Encrypt(Class1.Sec1, token.ToString()));
    }

    static ServerLoginInfo LoginOf(string enc) => Deserialize<ServerLoginInfo>(Store.Decrypt(Class1.Sec1, enc));

    static T Deserialize<T>(string json) where T : class
    {
        try { return json == null ? null : JsonSerializer.Deserialize<T>(json); }
        catch { return null; }
    }

    static JToken Parse(string json)
    {
        try { return json == null ? null : JToken.Parse(json); }
        catch { return null; }
    }

    /// <summary>A server id: Crypto(Sec1) of "{user}_{machine}" (the ReplayGain worker's sid).</summary>
    bool IsServer(string sid) => store.IsServerId(Store.Decrypt(Class1.Sec1, sid));

    object Tokened<T>(string token, Func<T> value)
    {
        if (!store.IsToken(token))
            return new WebResponse<T> { ErrorType = "InvalidTokenException", ErrorMessage = "Invalid token" };
        return new WebResponse<T>(value());
    }

    static bool Same(JToken a, string b) => string.Equals(((string)a ?? "").Trim(), (b ?? "").Trim(), StringComparison.OrdinalIgnoreCase);

    IEnumerable<JObject> Find(string artist, long albumHash, string album, string name) =>
        store.Tracks.Cast<JObject>().Where(t => Same(t["Artist"], artist) &&
            (albumHash == 0 || (long?)t["AlbumID"] == albumHash || Same(t["Album"], album)) &&
            (album == null || Same(t["Album"], album)) && (string.IsNullOrEmpty(name) || Same(t["Name"], name)));

    JObject TrackById(long id) => store.Tracks.Cast<JObject>().FirstOrDefault(t => (long)t["TrackID"] == id);

    IEnumerable<JObject> ToScan()
    {
        var done = store.Load<JObject>("replaygain.json");
        return store.Tracks.Cast<JObject>().Where(t => done[(string)t["TrackID"]] == null);
    }

    static RgScan RgScanOf(JObject t) => new RgScan
    {
        TrackId = (long)t["TrackID"], AlbumId = Store.AlbumIdOf(t), Start = (string)t["StartTime"], Dur = (string)t["Duration"], Path = (string)t["FilePath"],
    };

    string Publish(JToken body)
    {
        string user = (string)body?["UserName"];
        if (!store.IsUser(user)) return AuthFailed;
        bool iTunes = (bool?)body["IsItunes"] ?? false;
        var playlists = body["Playlists"] as JArray ?? new JArray();
        if (playlists.Count == 1 && (string)playlists[0]["FullPath"] == "use uploaded")
        {
            var file = store.PathOf("playlists", iTunes ? "uploaded-itunes.json" : "uploaded.json");
            if (!File.Exists(file)) return "Nothing was uploaded to publish.";
            playlists = JArray.Parse(File.ReadAllText(file));
        }
        var published = store.Load<JArray>("playlists/published.json");
        long now = DateTime.UtcNow.Ticks;
        foreach (var m3u in playlists)
        {
            string path = (string)m3u["FullPath"];
            var old = published.FirstOrDefault(p => (string)p["path"] == path);
            if (old != null && JToken.DeepEquals(old["items"], m3u["ItemPaths"])) continue;
            old?.Remove();
            published.Add(new JObject
            {
                ["id"] = published.Select(p => (long)p["id"]).DefaultIfEmpty(0).Max() + 1, ["n"] = Path.GetFileNameWithoutExtension(path?.Replace('\\', '/')),
                ["u"] = user, ["c"] = now, ["cid"] = 1, ["path"] = path, ["items"] = m3u["ItemPaths"],
            });
        }
        store.Save("playlists/published.json", published);
        return string.Empty;
    }

    /// <summary>enc = Crypto(Sec2) of "token|clientId|playlistId|guid|start|count".</summary>
    object PlaylistDetails(string args)
    {
        var part = args?.Split('|');
        if (part == null || part.Length < 6 || !store.IsToken(part[0]))
            return new[] { new PlaylistItem { Title = "ERROR" } };
        var playlist = store.Load<JArray>("playlists/published.json").FirstOrDefault(p => (string)p["id"] == part[2]);
        if (playlist == null) return new[] { new PlaylistItem { Title = "ERROR" } };
        var tracks = store.Tracks.Cast<JObject>().ToLookup(t => ((string)t["FilePath"] ?? "").Replace('\\', '/').Split('/').Last(), StringComparer.OrdinalIgnoreCase);
        return (playlist["items"] as JArray ?? new JArray()).Select(i => (string)i).Skip(int.Parse(part[4])).Take(int.Parse(part[5])).Select(path =>
        {
            var t = tracks[path.Replace('\\', '/').Split('/').Last()].FirstOrDefault();
            return new PlaylistItem
            {
                Type = "song", FilePath = path, Title = (string)t?["Name"] ?? Path.GetFileNameWithoutExtension(path.Replace('\\', '/')),
                ArtistName = (string)t?["Artist"], AlbumName = (string)t?["Album"], AlbumHash = (long?)t?["AlbumID"] ?? 0,
                Seconds = (int?)t?["Seconds"] ?? 0, StartTime = (string)t?["StartTime"], Duration = (string)t?["Duration"],
            };
        }).ToArray();
    }

    /// <summary>H = Crypto(SecStream) of {TokenOrUserName, Type, Pos, FileName}; D = base64 bytes. -1 cancels.</summary>
    long SaveChunk(string h, string d)
    {
        var header = Parse(Store.Decrypt(Class1.SecStream, h));
        string who = (string)header?["TokenOrUserName"];
        if (header == null || !(store.IsUser(who) || store.IsToken(who))) return -1;
        var file = store.PathOf("uploads", "chunks", header["Type"] + "-" + Safe((string)header["FileName"]));
        long pos = (long)header["Pos"];
        using var stream = new FileStream(file, pos == 0 ? FileMode.Create : FileMode.OpenOrCreate);
        if (stream.Length < pos) return -1;
        stream.SetLength(pos);
        stream.Position = pos;
        var bytes = Convert.FromBase64String(d ?? "");
        stream.Write(bytes);
        return stream.Length;
    }

    public static string Safe(string name) =>
        string.Concat((name ?? "unnamed").Replace('\\', '/').Split('/').Last().Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));

    static int Compare(string a, string b) =>
        Version.TryParse(a, out var va) && Version.TryParse(b, out var vb) ? va.CompareTo(vb) : string.CompareOrdinal(a, b);
}
