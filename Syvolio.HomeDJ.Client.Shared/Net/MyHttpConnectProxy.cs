using System.Net;
using SuperSocket.ClientEngine.Proxy;

namespace Syvolio.HomeDJ.Client.Shared.Net
{
    /// <summary>HTTP CONNECT proxy connector for the web socket clients.</summary>
    public class MyHttpConnectProxy : HttpConnectProxy
    {
        public MyHttpConnectProxy(EndPoint proxyEndPoint) : base(proxyEndPoint)
        {
        }
    }
}
