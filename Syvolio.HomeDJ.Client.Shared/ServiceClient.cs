/*
 * Generic client for the Syvolio service. It builds WCF endpoints from a base host, an application
 * path and a .svc file name. One constructor also builds a REST proxy over HttpClient for the same
 * address. Proxy settings are set up before any binding or HttpClient is made, and AsInterface
 * hands callers whichever implementation of TChannel is available.
 */
using System;
using System.ServiceModel;
using Enterprise;
using Enterprise.Diagnostics;
using Enterprise.Net;
using Syvolio.HomeDJ.Configuration;
using Microsoft.Practices.Unity;
using System.IO;
using System.Configuration;
using Syvolio.HomeDJ.Client.UnEncrypted;
namespace Syvolio.HomeDJ.Client.Shared
{
    public class ServiceClient<TChannel> : ClientBase<TChannel>, IDisposable 
        where TChannel : class
    {
        private TChannel restChannel;
        private System.Net.Http.HttpClient restClient;

#region Constructors
        static ServiceClient()
        {
            // Checked once per closed generic type; the throw reaches callers as
            // TypeInitializationException on first use.
            if (!typeof(TChannel).IsInterface)
            {
                throw new NotSupportedException("The generic WCF service client expects an interface for type parameter TInterface.");
            }
        }

        public ServiceClient(string app, bool home) 
            : base(GetBinding(), new EndpointAddress(GetHost() + app + "/SrvService.svc")) 
        {
        }

        public ServiceClient(string url, string app, bool home)
            : base(GetBinding(), new EndpointAddress(url + app + "/SrvService.svc"))
        {
        }

        public ServiceClient(string app, string svcFile)
            : base(GetBinding(), new EndpointAddress(GetHost() + app + "/" + svcFile))
        {
            ProxyUtility.Init();
            // Only this constructor creates the REST client, using the shared Proxy settings set
            // up just above.
            restClient = new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler
            {
                Proxy = Proxy.Instance,
                UseProxy = Proxy.UseDefaultWebProxy
            })
            {
                // Raised from the HttpClient default of 100 seconds so that long calls are not cut
                // off.
                Timeout = TimeSpan.FromMinutes(30)
            };
            restChannel = RestContractProxy<TChannel>.Create(
                restClient,
                GetHost() + app + "/" + svcFile);
        }

        public ServiceClient(System.ServiceModel.Channels.Binding binding, EndpointAddress addr)
            : base(binding, addr)
        {
        }

        public ServiceClient(System.ServiceModel.Channels.Binding binding, string app, string svcFile)
            : base(binding, new EndpointAddress(GetHost() + app + "/" + svcFile)) { }

        public ServiceClient(System.ServiceModel.Channels.Binding binding, string url)
            : base(binding, new EndpointAddress(url))
        {
        }
#endregion 
        private static BasicHttpBinding GetBinding()
        {
            ProxyUtility.Init();

            // int.MaxValue lifts the WCF default limit on received message size.
            BasicHttpBinding b = new BasicHttpBinding
            {
                MaxReceivedMessageSize = int.MaxValue,
                UseDefaultWebProxy = Proxy.UseDefaultWebProxy
            };
            return b;
        }

        public void Dispose()
        {
            // When a REST client exists, only it is disposed and the method returns; otherwise the
            // WCF client is closed, which can throw if the channel is faulted.
            if (restClient != null)
            {
                restClient.Dispose();
                return;
            }
            ((System.ServiceModel.ICommunicationObject)this).Close();
        }

        static string _host;
        private static string GetHost()
        {
            // Resolved once per closed generic type, since the static field is per TChannel. The
            // SyvolioHost app setting is used as given; if it is empty, the built-in WCF host with
            // a trailing slash is used.
            if (string.IsNullOrEmpty(_host))
            {
                _host = ConfigurationManager.AppSettings["SyvolioHost"];
                if (string.IsNullOrEmpty(_host))
                {
                    _host = "http://" + RequestUrls.WCF_HOST + "/";
                }
            }

            return _host;
        }

        public TChannel AsInterface
        {
            get
            {
                // A subclass that implements TChannel is returned as itself; otherwise the REST
                // proxy if the (app, svcFile) constructor built one, else the WCF channel.
                return (this as TChannel) ?? restChannel ?? Channel;
            }
        }
    }
}
