/*
 * Sends HTTP requests to a mix server on the loopback address, reading its port and access token
 * from MixServiceSettings again for every request. One shared HttpClient serves all calls. Each
 * call sets its own deadline instead: two seconds for status, lookup and notification, and three
 * minutes for a mix. Status and Notify both post to the refresh route, but Notify swallows
 * transport failures while the other methods throw.
 */
using System.Net.Http.Json;

namespace Privelix.Mixing;

public sealed class MixServiceClient
{
    readonly MixServiceSettings settings = new();

    static readonly HttpClient client;

    static MixServiceClient()
    {
        // Bypassing any proxy keeps loopback calls direct; the infinite client timeout leaves all
        // deadlines to the per-call token sources.
        client = new HttpClient(new SocketsHttpHandler { UseProxy = false }) { Timeout = Timeout.InfiniteTimeSpan };
    }

    HttpRequestMessage Request(HttpMethod method, string route)
    {
        // A port of 0 means no valid ActivePort is stored, so this throws before anything is sent.
        int port = settings.ActivePort;
        if (port is 0)
            throw new IOException("MixServer has not started.");

        // Every request carries the stored access token in a custom header.
        return new HttpRequestMessage(method, $"http://127.0.0.1:{port}/{route}")
        { Headers = { { "X-Privelix-Mix-Token", settings.AccessToken } } };
    }

    public async Task<MixServerStatus> Status(CancellationToken cancellation = default)
    {
        using CancellationTokenSource timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellation);
        // Linked to the caller's token, so whichever cancels first ends the request.
        timeout.CancelAfter(TimeSpan.FromSeconds(2));
        using HttpRequestMessage request = Request(HttpMethod.Post, "refresh");
        using HttpResponseMessage response = await client.SendAsync(request, timeout.Token).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<MixServerStatus>(timeout.Token).ConfigureAwait(false);
    }

    /// <summary>
    /// Takes no caller token, so only the fixed two-second deadline can cancel it.
    /// </summary>
    public async Task<bool> Contains(string key)
    {
        using CancellationTokenSource timeout = new(TimeSpan.FromSeconds(2));
        using HttpRequestMessage request = Request(HttpMethod.Get, "contains?key=" + Uri.EscapeDataString(key));
        using HttpResponseMessage response = await client.SendAsync(request, timeout.Token).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<bool>(timeout.Token).ConfigureAwait(false);
    }

    public async Task<string[]> Mix(string[] seeds, Privelix.AudioAnalysis.MixOptions options, CancellationToken cancellation = default)
    {
        using CancellationTokenSource timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellation);
        timeout.CancelAfter(TimeSpan.FromMinutes(3));
        using HttpRequestMessage request = Request(HttpMethod.Post, "mix");
        request.Content = JsonContent.Create(new MixRequest(seeds, options));
        using HttpResponseMessage response = await client.SendAsync(request, timeout.Token).ConfigureAwait(false);
        // On failure the response body becomes the exception text instead of a bare status code.
        if (!response.IsSuccessStatusCode)
        {
            string message = await response.Content.ReadAsStringAsync(timeout.Token).ConfigureAwait(false);
            throw new IOException("MixServer: " + message);
        }

        return await response.Content.ReadFromJsonAsync<string[]>(timeout.Token).ConfigureAwait(false);
    }

    public async Task Notify(bool complete = false)
    {
        // Notification is best-effort: the IOException from Request when the port is 0, a
        // non-success status and the two-second timeout are all swallowed.
        try
        {
            using CancellationTokenSource timeout = new(TimeSpan.FromSeconds(2));
            using HttpRequestMessage request = Request(HttpMethod.Post, complete ? "refresh?complete=true" : "refresh?batch=true");
            using HttpResponseMessage response = await client.SendAsync(request, timeout.Token).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
        }
        catch (Exception exception) when (exception is HttpRequestException or IOException or OperationCanceledException) { }
    }
}
