// Part of the stand-in for the central Privelix server: streamer/FileStreamingService.svc, the WCF upload
// service of 007 IFileStreamingService as the 006 FileUploadClient calls it (BasicHttpBinding, SOAP 1.1,
// MTOM). Uploads (FileUploadRequest: RequestId and FileInfo headers, FileByteStream body) are kept under
// data/uploads/; GetLastError and GetLength answer from them.
using System.Collections.Concurrent;
using System.Text;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using Syvolio.HomeDJ.Configuration;

namespace Privelix.CentralServer;

public class Soap(Store store, Relay relay)
{
    static readonly XNamespace S = "http://schemas.xmlsoap.org/soap/envelope/";
    static readonly XNamespace Tempuri = "http://tempuri.org/";
    const string ResponseNs = "http://schemas.datacontract.org/2004/07/Syvolio.HomeDJ.Interfaces";

    readonly ConcurrentDictionary<Guid, (int FaultCode, long Length, string Error)> _results = new();

    public async Task Handle(HttpContext ctx)
    {
        var request = ctx.Request;
        var type = MediaTypeHeaderValue.Parse(request.ContentType);
        XDocument envelope;
        Stream attachment = null;
        MultipartReader parts = null;
        if (type.MediaType.Equals("multipart/related", StringComparison.OrdinalIgnoreCase))
        {
            parts = new MultipartReader(HeaderUtilities.RemoveQuotes(type.Boundary).ToString(), request.Body) { BodyLengthLimit = null };
            var root = await parts.ReadNextSectionAsync();
            envelope = XDocument.Parse(await new StreamReader(root.Body, Encoding.UTF8).ReadToEndAsync());
        }
        else
            envelope = XDocument.Parse(await new StreamReader(request.Body, Encoding.UTF8).ReadToEndAsync());

        string action = request.Headers["SOAPAction"].ToString().Trim('"');
        action = action.Substring(action.LastIndexOf('/') + 1);
        var body = envelope.Root.Element(S + "Body").Elements().First();
        if (action.Length == 0) action = body.Name.LocalName;
        string result;
        switch (action)
        {
            case "GetLastError":
                {
                    var id = Guid.Parse(body.Elements().First().Value);
                    var r = _results.TryGetValue(id, out var known) ? known : (404, 0, "Unknown request " + id);
                    XNamespace a = ResponseNs;
                    XNamespace i = "http://www.w3.org/2001/XMLSchema-instance";
                    result = Reply(action, new XElement(Tempuri + "GetLastErrorResult",
                        new XAttribute(XNamespace.Xmlns + "a", ResponseNs), new XAttribute(XNamespace.Xmlns + "i", i.NamespaceName),
                        new XElement(a + "ErrorMessage", r.Item3 ?? (object)new XAttribute(i + "nil", true)),
                        new XElement(a + "FaultCode", r.Item1), new XElement(a + "IsCanceled", false), new XElement(a + "Position", r.Item2)));
                    break;
                }
            case "GetLength":
                {
                    var id = Guid.Parse(body.Elements().First().Value);
                    result = Reply(action, new XElement(Tempuri + "GetLengthResult", _results.TryGetValue(id, out var known) ? known.Length : -1));
                    break;
                }
            case "StreamSong":
            case "UploadFile":
            case "UploadArtwork":
            case "Test":
                {
                    var header = envelope.Root.Element(S + "Header");
                    var id = Guid.Parse(header.Elements().First(e => e.Name.LocalName == "RequestId").Value);
                    string fileInfo = header.Elements().First(e => e.Name.LocalName == "FileInfo").Value;
                    if (parts != null && await parts.ReadNextSectionAsync() is { } section)
                        attachment = section.Body;
                    else
                        attachment = new MemoryStream(Convert.FromBase64String(body.Descendants().First(e => e.Name.LocalName == "FileByteStream").Value));
                    _results[id] = await Receive(action, Header(fileInfo), attachment);
                    result = Reply(action, null);
                    break;
                }
            default:
                ctx.Response.StatusCode = 500;
                result = Envelope(new XElement(S + "Fault", new XElement("faultcode", "s:Client"), new XElement("faultstring", "Unknown operation " + action)));
                break;
        }
        await WriteMtom(ctx, result);
    }

    /// <summary>FileInfo: an encrypted FileUploadRequestHeader {Type, ID, OutFile, StartPos, Token}.</summary>
    static JObject Header(string fileInfo)
    {
        string[][] keys = [[Class1.Sec1], [Class1.SecStream], [Class1.Sec2], [Class1.Sec1, Class1.Sec2], [Class1.Sec2, Class1.Sec1]];
        foreach (var chain in keys)
        {
            string clear = fileInfo;
            foreach (var key in chain) clear = Store.Decrypt(key, clear);
            try { if (clear != null && JToken.Parse(clear) is JObject h && h["Type"] != null) return h; }
            catch { }
        }
        return null;
    }

    async Task<(int, long, string)> Receive(string action, JObject header, Stream data)
    {
        string token = (string)header?["Token"];
        if (header == null || !(store.IsUser(token) || store.IsUser(Store.Decrypt(Class1.SecStream, token)) || store.IsToken(token)))
        {
            await data.CopyToAsync(Stream.Null);
            return (401, 0, "Authentication Failed");
        }
        string type = (string)header["Type"] ?? "";
        long start = (long?)header["StartPos"] ?? 0;
        string file = action == "StreamSong"
            ? store.PathOf("uploads", "tracks", Api.Safe((string)header["OutFile"]))
            : store.PathOf("uploads", "wcf", DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-fff") + "-" + action + "-" + Api.Safe(type + "-" + header["OutFile"]) + ".bin");
        using (var output = new FileStream(file, action == "StreamSong" && start > 0 ? FileMode.OpenOrCreate : FileMode.Create))
        {
            output.SetLength(Math.Min(output.Length, start));
            output.Position = output.Length;
            await data.CopyToAsync(output);
        }
        long length = new FileInfo(file).Length - (action == "StreamSong" ? start : 0);
        string result = type.StartsWith("db_") && (int?)header["ID"] != 1 ? relay.Import(file) : "stored";
        store.Log("uploads", new { Via = "wcf", Action = action, Type = type, File = file, Size = length, Result = result });
        if (action == "Test") File.Delete(file);
        return (0, length, null);
    }

    static string Reply(string action, XElement result) =>
        Envelope(new XElement(Tempuri + (action + "Response"), result));

    static string Envelope(XElement content) =>
        new XElement(S + "Envelope", new XAttribute(XNamespace.Xmlns + "s", S.NamespaceName), new XElement(S + "Body", content)).ToString(SaveOptions.DisableFormatting);

    static async Task WriteMtom(HttpContext ctx, string xml)
    {
        string boundary = "uuid:" + Guid.NewGuid() + "+id=1";
        ctx.Response.ContentType = $"multipart/related; type=\"application/xop+xml\"; start=\"<http://tempuri.org/0>\"; boundary=\"{boundary}\"; start-info=\"text/xml\"";
        await ctx.Response.WriteAsync($"\r\n--{boundary}\r\nContent-ID: <http://tempuri.org/0>\r\nContent-Transfer-Encoding: 8bit\r\n" +
            $"Content-Type: application/xop+xml;charset=utf-8;type=\"text/xml\"\r\n\r\n{xml}\r\n--{boundary}--\r\n");
    }
}
