using Enterprise.ServiceModel;

namespace Syvolio.Privelix.RestClients
{
    public  class ControllerClientBase<InterfaceT> : RestClientBase<InterfaceT>
    {
        public ControllerClientBase() : base("http://" + Host("api.service.example") + "/client")
        {
        }

        // PRIVELIX_CENTRAL_HOST ("host" or "host:port") points the REST clients at another machine, as it does the RequestUrls hosts.
        private static string Host(string host)
        {
            var setting = Environment.GetEnvironmentVariable("PRIVELIX_CENTRAL_HOST")?.Trim();
            return string.IsNullOrEmpty(setting) ? host : setting;
        }
    }
}
