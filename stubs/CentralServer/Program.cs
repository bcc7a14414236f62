// Stand-in for the central Privelix server. That server is not part of this product and is not rebuilt;
// this plain ASP.NET Core program on 127.0.0.1 answers only the routes and messages the project's own jobs
// send, in the shapes of the project's contracts (008, 013, 019, 007) and its Crypto/Class1 (015):
//   /client/{controller}/{action}                 REST controllers (Api.cs)
//   /client/upload/{artwork|zip|f}                HTTP uploads with the encrypted AUTH header
//   /streamer/FileStreamingService.svc            WCF (SOAP 1.1 + MTOM) uploads (Soap.cs)
//   /HomeDJ/AuthService.svc/DownloadUpdate        the updater's download (data/updates/{version}.zip)
//   WebSocket on any path (/ws)                   the relay the home server connects to (Relay.cs)
//   /relay/{command}?item=value                   own route: sends a relay command to the home server
//   /webart/search?q=...                          014 WebArt's image search page over the uploaded artwork
//   TCP 127.0.0.1:{--tcp-upload, 65001}           raw TCP uploads
//   TCP 127.0.0.1:{--tcp-relay, 65002}            the TCP relay (009 RelayClient), the WebSocket relay's alternative
// It accepts the one user of its settings file and keeps what clients send under its data folder.
// Start: dotnet run --project stubs/CentralServer -- --port 8080 [--tcp-upload 65001] [--tcp-relay 65002] [--settings F] [--data D]
// and point the project at it with PRIVELIX_CENTRAL_HOST=127.0.0.1:8080.
using System.Net;
using System.Text;
using System.Web;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Syvolio.HomeDJ.Configuration;

namespace Privelix.CentralServer;

public record Ports(int Http, int TcpUpload, int Relay);

public static class Program
{
    public static void Main(string[] args)
    {
        string Arg(string name, string fallback)
        {
            int at = Array.IndexOf(args, "--" + name);
            return at >= 0 && at + 1 < args.Length ? args[at + 1] : fallback;
        }
        var ports = new Ports(int.Parse(Arg("port", "8080")), int.Parse(Arg("tcp-upload", "65001")), int.Parse(Arg("tcp-relay", "65002")));
        var store = new Store(Arg("settings", Path.Combine(AppContext.BaseDirectory, "settings.json")), Arg("data", Path.Combine(AppContext.BaseDirectory, "data")));
        var relay = new Relay(store);
        var api = new Api(store, ports);
        var soap = new Soap(store, relay);

        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseKestrel(k =>
        {
            k.Listen(IPAddress.Loopback, ports.Http);
            k.Limits.MaxRequestBodySize = null;
        });
        var app = builder.Build();
        app.UseWebSockets();
        app.Use(async (ctx, next) =>
        {
            if (ctx.WebSockets.IsWebSocketRequest) await relay.Accept(ctx);
            else await next();
        });

        app.MapPost("/client/upload/{kind:regex(^(artwork|zip|f)$)}", (HttpContext ctx, string kind) => Upload(ctx, kind, store, relay));
        app.MapMethods("/client/{controller}/{action}", ["GET", "POST"], async (HttpContext ctx, string controller, string action) =>
        {
            JToken body = null;
            if (HttpMethods.IsPost(ctx.Request.Method))
            {
                string text = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
                body = text.Length == 0 ? null : JToken.Parse(text);
            }
            object result;
            try
            {
                lock (api) result = api.Call(controller, action, ctx.Request.Query, body, ctx);
            }
            catch (KeyNotFoundException ex) { return Results.NotFound(ex.Message); }
            catch (UnauthorizedAccessException ex) { return Results.Json(ex.Message, statusCode: 401); }
            return Results.Text(JsonConvert.SerializeObject(result), "application/json");
        });
        app.MapPost("/streamer/FileStreamingService.svc", soap.Handle);
        app.MapGet("/HomeDJ/AuthService.svc/DownloadUpdate", (string ip, string version) => DownloadUpdate(store, ip, version));
        app.MapMethods("/relay/{command}", ["GET", "POST"], (HttpContext ctx, string command) => relay.Command(ctx, command));
        app.MapGet("/webart/search", (string q, HttpContext ctx) => WebArtSearch(store, q, ctx));
        app.MapGet("/webart/artwork/{file}", (string file) => Results.File(store.PathOf("artwork", Api.Safe(file)), "image/jpeg"));

        _ = relay.ListenTcpUpload(ports.TcpUpload);
        _ = relay.ListenTcpRelay(ports.Relay);
        Console.WriteLine($"Central server stand-in on http://127.0.0.1:{ports.Http}, TCP upload on {ports.TcpUpload}, TCP relay on {ports.Relay}, data in {store.Data}");
        app.Run();
    }

    /// <summary>HTTP uploads of 006 UploadHelper: AUTH = UrlEncode(Crypto(SecStream) of the FileUploadHeader JSON).
    /// artwork: the raw image bytes; zip and f: a multipart form with the file.</summary>
    static async Task<IResult> Upload(HttpContext ctx, string kind, Store store, Relay relay)
    {
        JObject header;
        try { header = JObject.Parse(Store.Decrypt(Class1.SecStream, HttpUtility.UrlDecode(ctx.Request.Headers["AUTH"].ToString())) ?? "{}"); }
        catch (JsonException) { header = new JObject(); }
        string who = (string)header["UserOrToken"];
        string user = Store.Decrypt(Class1.SecStream, who) ?? who;
        if (!(store.IsUser(user) || store.IsToken(user)))
            return Results.Json("Authentication Failed", statusCode: 401);
        var values = header["Values"] as JObject ?? new JObject();
        Stream data = ctx.Request.Body;
        if (ctx.Request.HasFormContentType)
        {
            var form = await ctx.Request.ReadFormAsync();
            data = form.Files.First().OpenReadStream();
        }
        using var buffer = new MemoryStream();
        await data.CopyToAsync(buffer);
        byte[] bytes = buffer.ToArray();

        if (kind == "artwork")
        {
            string hash = Convert.ToBase64String(System.Security.Cryptography.SHA256.HashData(bytes));
            string file = Api.Safe((string)values["FILE_ID"] ?? Guid.NewGuid().ToString()) + ".jpg";
            File.WriteAllBytes(store.PathOf("artwork", file), bytes);
            var index = store.Load<JObject>("artwork.json");
            values["File"] = file;
            index[hash] = values;
            store.Save("artwork.json", index);
            store.Log("uploads", new { Via = "http", Kind = kind, File = file, Size = bytes.Length, values });
            return Results.Json((string)values["FILE_ID"]);
        }
        string name = Api.Safe((string)values["FILE_PATH"]);
        string path = store.PathOf("uploads", "http", DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-fff") + "-" + kind + "-" + name);
        File.WriteAllBytes(path, bytes);
        string result = kind == "zip" && ((string)values["UPLOAD_TYPE"] ?? "").StartsWith("db_") && (string)values["POST_PROCESS"] != "False"
            ? relay.Import(path) : "stored";
        store.Log("uploads", new { Via = "http", Kind = kind, File = path, Size = bytes.Length, values, Result = result });
        return Results.Json(bytes.Length == long.Parse((string)values["FILE_SIZE"] ?? bytes.Length.ToString()) ? result : "ERROR: size mismatch");
    }

    /// <summary>014 WebArt's image search page: one rg_meta div per uploaded artwork whose artist and album both
    /// stand in the query, with the image's own height and width.</summary>
    static IResult WebArtSearch(Store store, string q, HttpContext ctx)
    {
        var html = new StringBuilder("<html><body>");
        foreach (var art in store.Load<JObject>("artwork.json").Properties().Select(p => (JObject)p.Value))
        {
            string artist = (string)art["ARTIST_NAME"], album = (string)art["ALBUM_NAME"];
            if (artist == null || album == null || !q.Contains(artist, StringComparison.OrdinalIgnoreCase) || !q.Contains(album, StringComparison.OrdinalIgnoreCase)) continue;
            using var image = System.Drawing.Image.FromFile(store.PathOf("artwork", (string)art["File"]));
            var meta = new { oh = image.Height, ow = image.Width,
                ou = $"http://{ctx.Request.Host}/webart/artwork/{art["File"]}", ity = "jpg" };
            html.Append("<div class=\"rg_meta\">").Append(JsonConvert.SerializeObject(meta)).Append("</div>");
        }
        return Results.Content(html.Append("</body></html>").ToString(), "text/html");
    }

    /// <summary>004 hdjupdater: the update package data/updates/{version}.zip, else a short reason text
    /// (the updater treats a reply under 10000 bytes as the failure reason).</summary>
    static IResult DownloadUpdate(Store store, string ip, string version)
    {
        string file = store.PathOf("updates", Api.Safe(version) + ".zip");
        store.Log("updates", new { Ip = ip, Version = version, Found = File.Exists(file) });
        return File.Exists(file)
            ? Results.File(file, "application/octet-stream")
            : Results.Text($"No update package for version {version}.", "text/plain", Encoding.UTF8);
    }
}
