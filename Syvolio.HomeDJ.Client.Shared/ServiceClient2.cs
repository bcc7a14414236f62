/*
 * Builds WCF clients for a service contract interface, where the endpoint comes either from a
 * caller-supplied address or URL, or from a shared host prefix joined with an application path and
 * a service file name. The host prefix is a static field, so every client of the same closed
 * generic type shares it once it is set.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Syvolio.HomeDJ.Client.UnEncrypted;

namespace Syvolio.HomeDJ.Client.Shared
{
    public class ServiceClient2<TChannel> : ClientBase<TChannel> where TChannel : class
    {
        public static string _host;

        /// <summary>
        /// Runs once per closed generic type; for a class type argument the exception surfaces as a
        /// TypeInitializationException on first use.
        /// </summary>
        static ServiceClient2()
        {
            if (!typeof(TChannel).IsInterface)
            {
                throw new NotSupportedException("The generic WCF service client expects an interface for type parameter TInterface.");
            }
        }

        public ServiceClient2(Binding binding, EndpointAddress addr):base(binding, addr)
        {
            
        }

        /// <summary>
        /// Address is host + app + "/" + svcFile, so app "music" and svcFile "Upload.svc" give
        /// "&lt;host&gt;music/Upload.svc", with the host already ending in "/".
        /// </summary>
        public ServiceClient2(Binding binding, string app, string svcFile)
            : base(binding, new EndpointAddress(GetHost() + app + "/" + svcFile))
        {

        }

        public ServiceClient2(Binding binding, string url)
            : base(binding, new EndpointAddress(url))
        {
            
        }		

        /// <summary>
        /// Fills _host from RequestUrls.WCF_HOST only while it is unset, so a value assigned
        /// earlier to _host takes precedence.
        /// </summary>
        private static string GetHost()
        {
            if (string.IsNullOrEmpty(_host) && string.IsNullOrEmpty(_host))
            {
                _host = "http://" + RequestUrls.WCF_HOST + "/";
            }
            Console.WriteLine("UPLOAD HOST: " + _host);
            return _host;
        }

        public TChannel Channel
        {
            
            get { return base.Channel; }
        }

        /// <summary>
        /// Casts this client to TChannel and yields null when the runtime type does not implement
        /// that interface.
        /// </summary>
        public TChannel AsInterface
        {
            get
            {
                return this as TChannel;
            }
        }
    }
}
