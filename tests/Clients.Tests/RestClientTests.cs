/*
 * A singleton HttpListener on a free loopback port acts as the central server. It sets
 * PRIVELIX_CENTRAL_HOST to that address before registering the clients. Each test calls Answer to
 * clear the recorded requests and queue its replies; once the queue is empty, every request gets a
 * 404. The tests check the route, query and JSON body each client sends, how it reads replies,
 * which failures it retries, and that a download streams the whole file.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Enterprise.Net;
using Syvolio.HomeDJ.Client.Shared;
using Syvolio.HomeDJ.Interfaces;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.HomeDJ.ServiceModel.Log;
using Syvolio.Privelix.Client.Interfaces;
using Syvolio.Privelix.RestClients;
using Xunit;

namespace Clients.Tests;

// A loopback stand-in for the central server: the host setting points the REST clients and the .svc clients at it.
// Each test queues the answers and reads back the requests the client sent.
public sealed class CentralServer
{
    /// <summary>
    /// A single instance means one listener and one host setting for every test in the assembly.
    /// </summary>
    public static readonly CentralServer Instance = new();
    public readonly List<(string Method, string Url, string Body)> Requests = new();
    public readonly Queue<Action<HttpListenerResponse>> Answers = new();
    readonly HttpListener listener = new();

    CentralServer()
    {
        int port = Loopback.FreePort();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Environment.SetEnvironmentVariable("PRIVELIX_CENTRAL_HOST", "127.0.0.1:" + port);
        Proxy.Initialize(0, null, null, null);
        UnityConfig.Register();
        // The serve loop runs on the thread pool for the life of the process.
        Task.Run(Serve);
    }

    async Task Serve()
    {
        while (true)
        {
            var context = await listener.GetContextAsync();
            // The body is read in full before answering. Requests is locked because the test
            // thread reads it at the same time.
            using (var reader = new StreamReader(context.Request.InputStream))
                lock (Requests) Requests.Add((context.Request.HttpMethod, context.Request.RawUrl!, reader.ReadToEnd()));
            Action<HttpListenerResponse> answer;
            lock (Answers) answer = Answers.Count > 0 ? Answers.Dequeue() : r => r.StatusCode = 404;
            answer(context.Response);
        }
    }

    /// <summary>
    /// Clearing both lists first means each test sees only its own requests and replies.
    /// </summary>
    public void Answer(params Action<HttpListenerResponse>[] answers)
    {
        lock (Requests) Requests.Clear();
        lock (Answers) { Answers.Clear(); foreach (var a in answers) Answers.Enqueue(a); }
    }

    public static Action<HttpListenerResponse> Text(string text) => r =>
    {
        var bytes = Encoding.UTF8.GetBytes(text);
        r.ContentType = "application/json";
        r.OutputStream.Write(bytes, 0, bytes.Length);
        r.Close();
    };
}

public class RestClientTests
{
    readonly CentralServer server = CentralServer.Instance;

    [Fact]
    public void ReplayGainLookupSendsItsRouteAndQueryAndReadsTheReply()
    {
        var token = Guid.NewGuid();
        server.Answer(CentralServer.Text("{\"f\":\"a.flac\",\"g\":-6.5,\"c\":true}"));

        using WebApiClient<IRgController> client = new();
        ReplayGain gain = client.Api.Get(token, 42);

        // The token and id travel in the query string of a GET with an empty body.
        Assert.Equal(("GET", "/client/Rg/Get?token=" + token + "&id=42", ""), server.Requests.Single());
        Assert.Equal("a.flac", gain.FilePath);
        // The short JSON keys f, g and c fill FilePath, Gain and IsComplete.
        Assert.Equal(-6.5f, gain.Gain);
        Assert.True(gain.IsComplete);
    }

    [Fact]
    public void HeartbeatPostsTheModelAsJson()
    {
        server.Answer(CentralServer.Text("7"));

        using var api = new WebApiClient<ILibscanController>();
        int result = api.Api.Heartbeat(new LibscanHeartbeatModel { UserName = "dj", CPU = "12%" });

        var request = server.Requests.Single();
        Assert.Equal(("POST", "/client/Libscan/Heartbeat"), (request.Method, request.Url));
        Assert.Contains("\"UserName\":\"dj\"", request.Body);
        Assert.Contains("\"CPU\":\"12%\"", request.Body);
        Assert.Equal(7, result);
    }

    [Fact]
    public void ReplayGainLookupRetriesADroppedConnectionButNotAServerError()
    {
        // The reply breaks off after its first bytes; the second attempt gets all of it.
        server.Answer(r => { r.ContentLength64 = 100; r.OutputStream.Write(new byte[10], 0, 10); r.OutputStream.Flush(); r.Abort(); },
            CentralServer.Text("{\"g\":1.5}"));
        using WebApiClient<IRgController> client = new();
        // The first reply announces 100 bytes, sends 10 and aborts, so the client retries and two
        // requests arrive.
        Assert.Equal(1.5f, client.Api.Get(Guid.NewGuid(), 1).Gain);
        Assert.Equal(2, server.Requests.Count);

        // A 500 reply is not retried: WebException is thrown after one request, and the queued
        // second reply goes unused.
        server.Answer(r => { r.StatusCode = 500; r.Close(); }, CentralServer.Text("{\"g\":1.5}"));
        Assert.Throws<WebException>(() => client.Api.Get(Guid.NewGuid(), 1));
        Assert.Single(server.Requests);
    }

    [Fact]
    public void UpdaterDownloadFollowsTheContractTemplateAndStreamsTheFile()
    {
        // Random seeded with 1 gives the same 20000 bytes on every run.
        var update = new byte[20000];
        new Random(1).NextBytes(update);
        server.Answer(r => { r.OutputStream.Write(update, 0, update.Length); r.Close(); });

        var copy = new MemoryStream();
        using (var authClient = new ServiceClient<IAuthService>("HomeDJ", "AuthService.svc"))
        using (Stream download = authClient.AsInterface.DownloadUpdate("10.0.0.5", "4.2.1"))
        {
            download.CopyTo(copy);
        }

        // The download follows the contract's route, with ip and version in the query string.
        Assert.Equal(("GET", "/HomeDJ/AuthService.svc/DownloadUpdate?ip=10.0.0.5&version=4.2.1", ""), server.Requests.Single());
        Assert.Equal(update, copy.ToArray());
    }
}
