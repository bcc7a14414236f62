using System;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace Enterprise.ServiceModel
{
    /// <summary>HTTP GET of a URI through the given proxy (null: the default proxy).</summary>
    public static class UriExtensions
    {
        public static byte[] GetBytes(this Uri uri, IWebProxy proxy)
        {
            using (var client = new WebClient())
            {
                if (proxy != null)
                    client.Proxy = proxy;
                return client.DownloadData(uri);
            }
        }

        /// <summary>The JSON reply deserialized to T.</summary>
        public static T GetData<T>(this Uri uri, IWebProxy proxy)
        {
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(uri.GetBytes(proxy)));
        }
    }
}
