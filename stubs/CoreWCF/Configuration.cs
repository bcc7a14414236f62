// Stands in for CoreWCF (CoreWCF.Configuration, CoreWCF.Channels, CoreWCF.Description): the service builder
// handed to UseServiceModel. No SOAP services are hosted; the configure delegate runs against an empty builder.
using System;
#if NET
using Microsoft.AspNetCore.Builder;
#endif

namespace CoreWCF.Configuration
{
    public interface IServiceBuilder
    {
    }

#if NET
    public static class ServiceModelApplicationBuilderExtensions
    {
        public static IApplicationBuilder UseServiceModel(this IApplicationBuilder app, Action<IServiceBuilder> configureServices)
        {
            configureServices(new ServiceBuilder());
            return app;
        }

        private sealed class ServiceBuilder : IServiceBuilder
        {
        }
    }
#endif
}

// The files import these namespaces without using a member of them.
namespace CoreWCF.Channels
{
    internal static class NamespaceMarker
    {
    }
}

namespace CoreWCF.Description
{
    internal static class NamespaceMarker
    {
    }
}
