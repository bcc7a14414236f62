/*
 * Gives a service contract interface an implementation that makes HTTP calls. Create builds the
 * proxy and stores the client and base URL on it. Every later call on the interface lands in
 * Invoke, which builds the URL and body from the method's attributes and arguments, sends the
 * request and blocks the calling thread until the reply arrives.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using CoreWCF.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Syvolio.HomeDJ.Client.Shared
{
    /// <summary>
    /// Calls the [WebGet]/[WebInvoke] operations of a service contract over HTTP: the UriTemplate's
    /// {name} parts take the arguments of the same name, the other arguments form the JSON body
    /// (wrapped by name unless the body style is Bare); a JSON reply is read back (wrapped replies
    /// under "{Operation}Result"), a Stream reply is handed over as it arrives.
    /// </summary>
    public class RestContractProxy<T> : DispatchProxy where T : class
    {
        private HttpClient _client;
        private string _baseUrl;

        public static T Create(HttpClient client, string baseUrl)
        {
            T channel = DispatchProxy.Create<T, RestContractProxy<T>>();
            var proxy = (RestContractProxy<T>)(object)channel;
            proxy._client = client;
            proxy._baseUrl = baseUrl.TrimEnd('/');
            return channel;
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            var get = method.GetCustomAttribute<WebGetAttribute>();
            var invoke = method.GetCustomAttribute<WebInvokeAttribute>();
            // Every called method must carry WebGet or WebInvoke, because with neither, invoke is
            // null here. Without a UriTemplate, the method name is the path.
            string template = (get != null ? get.UriTemplate : invoke.UriTemplate) ?? method.Name;
            WebMessageBodyStyle style = get != null ? get.BodyStyle : invoke.BodyStyle;
            string httpMethod = get != null ? "GET" : invoke.Method;

            var body = new Dictionary<string, object>();
            ParameterInfo[] parameters = method.GetParameters();
            // Each parameter named in the template replaces the first match, ignoring case; the
            // others go to the body. For example, "users/{id}?full={full}" with id 5 and full true
            // gives "users/5?full=true". A GET sends no body, so its unmatched arguments are
            // dropped.
            for (int i = 0; i < parameters.Length; i++)
            {
                string part = "{" + parameters[i].Name + "}";
                int at = template.IndexOf(part, StringComparison.OrdinalIgnoreCase);
                if (at < 0)
                {
                    body[parameters[i].Name] = args[i];
                    continue;
                }
                // Booleans are written in lower case because Convert.ToString gives "True". A null
                // argument becomes an empty segment.
                string value = args[i] is bool b ? (b ? "true" : "false") : Convert.ToString(args[i], CultureInfo.InvariantCulture);
                template = template.Substring(0, at) + Uri.EscapeDataString(value ?? "") + template.Substring(at + part.Length);
            }

            var request = new HttpRequestMessage(new HttpMethod(httpMethod), _baseUrl + "/" + template.TrimStart('/'));
            if (httpMethod != "GET" && body.Count > 0)
            {
                // Bare and WrappedResponse send a single value unwrapped, the first one placed in
                // body. The other styles send an object keyed by parameter name, such as
                // {"name":"x","count":2}.
                object content = style == WebMessageBodyStyle.Bare || style == WebMessageBodyStyle.WrappedResponse ? body.Values.First() : body;
                request.Content = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json");
            }

            // ResponseHeadersRead returns as soon as the headers arrive, so a Stream reply is not
            // buffered in memory first.
            HttpResponseMessage response = _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).GetAwaiter().GetResult();
            try
            {
                response.EnsureSuccessStatusCode();
            }
            catch
            {
                // A non-success status disposes the response and rethrows the HttpRequestException
                // to the caller.
                response.Dispose();
                throw;
            }
            if (typeof(Stream).IsAssignableFrom(method.ReturnType))
            {
                // The response is not disposed here; the returned stream belongs to the caller,
                // who must dispose it.
                return response.Content.ReadAsStreamAsync().GetAwaiter().GetResult();
            }
            string text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            response.Dispose();
            if (method.ReturnType == typeof(void))
            {
                return null;
            }
            JToken reply = JToken.Parse(text);
            if (style == WebMessageBodyStyle.Wrapped || style == WebMessageBodyStyle.WrappedResponse)
            {
                // A wrapped reply is read from the property named after the method plus "Result",
                // for example "GetUsersResult" for GetUsers.
                reply = reply[method.Name + "Result"];
            }
            return reply.ToObject(method.ReturnType);
        }
    }
}
