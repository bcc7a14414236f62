using Enterprise.ServiceModel;

namespace Syvolio.Privelix.RestClients
{
    public  class ControllerClientBase<InterfaceT> : RestClientBase<InterfaceT>
    {
        public ControllerClientBase() : base("http://api.service.example/client")
        {
        }
    }
}
