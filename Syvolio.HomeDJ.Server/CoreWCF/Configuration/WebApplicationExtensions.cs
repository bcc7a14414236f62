#nullable disable

using System;
using System.Diagnostics.CodeAnalysis;

using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;

namespace CoreWCF.Configuration;

/// <summary>
/// Provides extension methods for configuring services on a WebApplication.
/// </summary>
[ExcludeFromCodeCoverage]
internal static class WebApplicationExtensions
{
    /// <summary>
    /// Configures core services of the provided WebApplication instance using the specified service builder.
    /// </summary>
    /// <param name="app">The WebApplication instance to configure.</param>
    /// <param name="configureServices">A delegate that defines the configuration of services. This delegate receives an instance of IServiceBuilder.</param>
    /// <returns>The WebApplication instance that has been configured.</returns>
    public static IHost UseServiceModel(this WebApplication app, Action<IServiceBuilder> configureServices)
    {
        ArgumentNullException.ThrowIfNull(app);

        ((IApplicationBuilder)app).UseServiceModel(configureServices);

        return app;
    }
}
