// Part of the stand-in for the central Privelix server: the WebSocket relay the home server connects to
// (009 WSClient / WSClient80), the route that sends it a command and returns its reply, and the raw TCP
// upload (006 TcpFileUpload).
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.ServiceModel;
using JsonSerializer = Syvolio.HomeDJ.ServiceModel.JsonSerializer;
using Syvolio.HomeDJ.ServiceModel.RelayContracts;

namespace Privelix.CentralServer;

public class Relay(Store store)
{
    WebSocket _home;
    readonly SemaphoreSlim _sending = new(1, 1);
    readonly ConcurrentDictionary<Guid, TaskCompletionSource<byte[]>> _pending = new();

    /// <summary>One home server connection: text "authorize" message (WebSocketAuthorizationRequest
    /// encrypted Sec2 then Sec1) answered "OK"; "ping_{token}" answered "pong_{token}"; binary frames
    /// are replies (WebSocketResponse) to the commands sent by <see cref="Send"/>.</summary>
    public async Task Accept(HttpContext ctx)
    {
        using var socket = await ctx.WebSockets.AcceptWebSocketAsync();
        Guid token = Guid.Empty;
        try
        {
            while (socket.State == WebSocketState.Open)
            {
                var (type, data) = await Receive(socket);
                if (type == WebSocketMessageType.Close)
                    break;
                if (type == WebSocketMessageType.Text)
                {
                    string text = Encoding.UTF8.GetString(data);
                    if (text.StartsWith("ping_"))
                    {
                        await SendText(socket, store.IsToken(text.Substring(5)) ? "pong_" + text.Substring(5) : "pong_Authorization failed");
                        continue;
                    }
                    var request = new WebSocketAuthorizationRequest().Decrypt(text);
                    if (request != null && store.IsToken(request.Token.ToString()))
                    {
                        token = request.Token;
                        _home = socket;
                        store.Log("relay", new { Event = "connected", Token = token, Remote = ctx.Connection.RemoteIpAddress?.ToString() });
                        await SendText(socket, "OK");
                    }
                    else
                        await SendText(socket, "Authorization failed: unknown session token.");
                }
                else if (token != Guid.Empty && Decode(data) is { } response && _pending.TryRemove(response.RequestID, out var waiting))
                    waiting.TrySetResult(data);
            }
        }
        catch (WebSocketException) { }
        finally
        {
            if (_home == socket) _home = null;
            if (token != Guid.Empty) store.Log("relay", new { Event = "closed", Token = token });
        }
    }

    static async Task<(WebSocketMessageType, byte[])> Receive(WebSocket socket)
    {
        var buffer = new byte[65536];
        using var all = new MemoryStream();
        WebSocketReceiveResult result;
        do
        {
            result = await socket.ReceiveAsync(buffer, CancellationToken.None);
            all.Write(buffer, 0, result.Count);
        } while (!result.EndOfMessage);
        return (result.MessageType, all.ToArray());
    }

    async Task SendText(WebSocket socket, string text)
    {
        await _sending.WaitAsync();
        try { await socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None); }
        finally { _sending.Release(); }
    }

    /// <summary>A reply frame: WebSocketResponse JSON (DataContract), plain or encrypted with Sec2/Sec1.</summary>
    static WebSocketResponse Decode(byte[] data)
    {
        foreach (var key in new[] { null, Class1.Sec2, Class1.Sec1 })
        {
            try
            {
                var clear = key == null ? data : new Crypto(key).DecryptToByte(data);
                var response = JsonSerializer.Deserialize<WebSocketResponse>(clear);
                if (response != null && response.RequestID != Guid.Empty) return response;
            }
            catch { }
        }
        return null;
    }

    /// <summary>Own route /relay/{command}: the query parameters become the command's Items, a POST body its
    /// Data. The command goes to the connected home server as Crypto(Sec2) of the WebSocketCommand's
    /// DataContract JSON (or, when only a TCP relay is connected, as a RelayRequest); the reply is returned
    /// as JSON, or its bytes with ?raw, and kept under data/relay/.</summary>
    public async Task Command(HttpContext ctx, string command)
    {
        var home = _home;
        if ((home == null || home.State != WebSocketState.Open) && _tcpHome != null)
        {
            await TcpCommand(ctx, command, _tcpHome);
            return;
        }
        if (home == null || home.State != WebSocketState.Open)
        {
            ctx.Response.StatusCode = 503;
            await ctx.Response.WriteAsync("No home server is connected to the relay.");
            return;
        }
        var cmd = new WebSocketCommand { Command = command, RequestID = Guid.NewGuid() };
        foreach (var p in ctx.Request.Query.Where(p => p.Key != "raw"))
            cmd.Items[p.Key] = p.Value.ToString();
        using (var body = new MemoryStream())
        {
            await ctx.Request.Body.CopyToAsync(body);
            cmd.Data = body.ToArray();
        }
        var waiting = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
        _pending[cmd.RequestID] = waiting;
        var frame = new Crypto(Class1.Sec2).Encrypt(JsonSerializer.SerializeToBytes(cmd));
        await _sending.WaitAsync();
        try { await home.SendAsync(frame, WebSocketMessageType.Binary, true, CancellationToken.None); }
        finally { _sending.Release(); }

        if (await Task.WhenAny(waiting.Task, Task.Delay(TimeSpan.FromMinutes(2))) != waiting.Task)
        {
            _pending.TryRemove(cmd.RequestID, out _);
            ctx.Response.StatusCode = 504;
            await ctx.Response.WriteAsync($"The home server did not answer {command} within 2 minutes.");
            return;
        }
        var response = Decode(waiting.Task.Result);
        await Reply(ctx, command, response.RequestID, response.ErrorMessage, response.Items, response.Data ?? []);
    }

    async Task Reply(HttpContext ctx, string command, Guid requestId, string error, Dictionary<string, string> items, byte[] data)
    {
        string stamp = DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-fff") + "-" + command;
        File.WriteAllBytes(store.PathOf("relay", stamp + ".bin"), data);
        if (ctx.Request.Query.ContainsKey("raw"))
        {
            ctx.Response.ContentType = "application/octet-stream";
            await ctx.Response.Body.WriteAsync(data);
            return;
        }
        JToken parsed = null;
        try { parsed = data.Length > 0 ? JToken.Parse(Encoding.UTF8.GetString(data)) : null; }
        catch { }
        var reply = new JObject
        {
            ["Command"] = command, ["RequestID"] = requestId, ["ErrorMessage"] = error,
            ["Items"] = items == null ? null : JObject.FromObject(items),
            ["DataLength"] = data.Length, ["Data"] = parsed ?? (data.Length > 0 ? Convert.ToBase64String(data) : null),
        };
        File.WriteAllText(store.PathOf("relay", stamp + ".json"), reply.ToString());
        ctx.Response.ContentType = "application/json";
        await ctx.Response.WriteAsync(reply.ToString());
    }

    /// <summary>TCP upload (006 TcpFileUpload): Crypto(Sec1) of "{user}@SEP@{type}" answered "OK", then the
    /// file's bytes until the client closes. A database upload (db_*) is imported into the library.</summary>
    public async Task ListenTcpUpload(int port)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        while (true)
        {
            var client = await listener.AcceptTcpClientAsync();
            _ = Task.Run(() => TcpUpload(client));
        }
    }

    async Task TcpUpload(TcpClient client)
    {
        using (client)
        {
            var stream = client.GetStream();
            var buffer = new byte[65536];
            int read = await stream.ReadAsync(buffer);
            string auth = null;
            try { auth = Encoding.UTF8.GetString(new Crypto(Class1.Sec1).DecryptToByte(buffer[..read])); }
            catch { }
            var part = auth?.Split("@SEP@");
            if (part == null && await TrackUpload(stream, buffer[..read]))
                return;
            if (part == null || part.Length != 2 || !store.IsUser(part[0]))
            {
                await stream.WriteAsync(Encoding.UTF8.GetBytes("Authentication Failed"));
                return;
            }
            await stream.WriteAsync(Encoding.UTF8.GetBytes("OK"));
            string file = store.PathOf("uploads", "tcp", DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-fff") + "-" + Api.Safe(part[1]) + ".bin");
            using (var output = File.Create(file))
                await stream.CopyToAsync(output);
            string result = part[1].StartsWith("db_") ? Import(file) : "stored";
            store.Log("uploads", new { Via = "tcp", User = part[0], Type = part[1], File = file, Size = new FileInfo(file).Length, Result = result });
        }
    }

    /// <summary>Track upload over TCP (009 RelayProcessor.SendTrackViaTcp, port from UploadTrackStart): the
    /// StreamFileInfo JSON, answered with WebResponse&lt;long&gt; (the position to send from), then the bytes.</summary>
    async Task<bool> TrackUpload(NetworkStream stream, byte[] first)
    {
        JObject info;
        try { info = JObject.Parse(Encoding.UTF8.GetString(first)); }
        catch { return false; }
        if (!store.IsToken((string)info["Token"]))
        {
            await stream.WriteAsync(Encoding.UTF8.GetBytes("{\"em\":\"Invalid token\",\"et\":\"InvalidTokenException\",\"v\":-1}"));
            return true;
        }
        long start = (long?)info["StartPos"] ?? 0;
        string file = store.PathOf("uploads", "tracks", Api.Safe((string)info["OutFile"]));
        await stream.WriteAsync(Encoding.UTF8.GetBytes("{\"em\":null,\"et\":null,\"v\":" + start + "}"));
        using (var output = new FileStream(file, FileMode.OpenOrCreate))
        {
            output.SetLength(Math.Min(output.Length, start));
            output.Position = output.Length;
            await stream.CopyToAsync(output);
        }
        store.Log("uploads", new { Via = "tcp", Type = "TRACK", File = file, Size = new FileInfo(file).Length - start });
        return true;
    }

    public string Import(string file)
    {
        try { return store.ImportLibrary(file); }
        catch (Exception ex) { return "not imported: " + ex.Message; }
    }

    // ---- TCP relay (009 RelayClient): frames are a 4-byte length and the bytes (009 SocketStream) ----

    record TcpHome(TcpClient Client, NetworkStream Stream, Guid Token, SemaphoreSlim Lock);
    TcpHome _tcpHome;

    /// <summary>Login frame: LoginInfo JSON encrypted Sec2 then Sec1, answered with the session token's 16
    /// bytes; then a 1-byte heartbeat frame every 30 s (answered 'A') between the commands.</summary>
    public async Task ListenTcpRelay(int port)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        while (true)
        {
            var client = await listener.AcceptTcpClientAsync();
            _ = Task.Run(() => TcpRelay(client));
        }
    }

    async Task TcpRelay(TcpClient client)
    {
        var stream = client.GetStream();
        Syvolio.HomeDJ.Model.Security.LoginInfo login = null;
        try { login = JsonSerializer.Deserialize<Syvolio.HomeDJ.Model.Security.LoginInfo>(new Crypto(Class1.Sec2).DecryptToByte(new Crypto(Class1.Sec1).DecryptToByte(await ReadFrame(stream)))); }
        catch { }
        if (login == null || !store.CheckPassword(login.UserName, login.Password))
        {
            await WriteFrame(stream, Encoding.UTF8.GetBytes("Authentication Failed"));
            client.Dispose();
            return;
        }
        // commands carry the home server's session token (its sign-in), which it checks them against
        var token = store.Load<JObject>("sessions.json").Properties().Select(p => Guid.Parse(p.Name)).LastOrDefault();
        if (token == Guid.Empty) token = store.NewSession(login.UserName, new JObject { ["Via"] = "tcp relay" });
        await WriteFrame(stream, token.ToByteArray());
        var home = _tcpHome = new TcpHome(client, stream, token, new SemaphoreSlim(1, 1));
        store.Log("relay", new { Event = "connected", Via = "tcp", Token = token });
        try
        {
            while (true)
            {
                await Task.Delay(TimeSpan.FromSeconds(30));
                await home.Lock.WaitAsync();
                try
                {
                    await WriteFrame(stream, [0]);
                    await ReadFrame(stream);
                }
                finally { home.Lock.Release(); }
            }
        }
        catch (Exception) { }
        finally
        {
            if (_tcpHome == home) _tcpHome = null;
            client.Dispose();
            store.Log("relay", new { Event = "closed", Via = "tcp", Token = token });
        }
    }

    /// <summary>The command as a RelayRequest {Token, Command, Data = JSON of the request's members, taken from
    /// the query (e.g. TrackId=5) or the POST body}, encrypted with Sec1; the reply is a RelayGenericResponse
    /// encrypted with Sec1, or raw bytes (previews, artwork).</summary>
    async Task TcpCommand(HttpContext ctx, string command, TcpHome home)
    {
        var args = new JObject { ["Token"] = home.Token };
        foreach (var p in ctx.Request.Query.Where(p => p.Key != "raw"))
            args[p.Key] = long.TryParse(p.Value, out var n) ? n : bool.TryParse(p.Value, out var b) ? b : p.Value.ToString();
        string body = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
        var request = new RelayRequest { Token = home.Token, Command = command, Data = Encoding.UTF8.GetBytes(body.Length > 0 ? body : args.ToString()) };
        byte[] reply;
        await home.Lock.WaitAsync();
        try
        {
            await WriteFrame(home.Stream, new Crypto(Class1.Sec1).Encrypt(JsonSerializer.SerializeToBytes(request)));
            reply = await ReadFrame(home.Stream);
        }
        finally { home.Lock.Release(); }
        JObject parsed = null;
        try { parsed = JObject.Parse(Encoding.UTF8.GetString(new Crypto(Class1.Sec1).DecryptToByte(reply))); }
        catch { }
        await Reply(ctx, command, Guid.Empty, parsed == null ? null : (string)parsed["em"] ?? (string)parsed["et"], null,
            parsed == null ? reply : Encoding.UTF8.GetBytes(parsed["v"]?.ToString(Formatting.None) ?? ""));
    }

    static async Task<byte[]> ReadFrame(NetworkStream stream)
    {
        var length = new byte[4];
        await stream.ReadExactlyAsync(length);
        var data = new byte[BitConverter.ToInt32(length)];
        await stream.ReadExactlyAsync(data);
        return data;
    }

    static async Task WriteFrame(NetworkStream stream, byte[] data)
    {
        await stream.WriteAsync(BitConverter.GetBytes(data.Length));
        await stream.WriteAsync(data);
    }
}
