/*
 * Adds a `UseServiceModel` overload for `WebApplication` that rejects a null app, forwards the
 * configuration callback to the `IApplicationBuilder` version, and returns the same app as an
 * `IHost`.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using CoreWCF.Configuration;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;

namespace CoreWCF.Configuration;

[ExcludeFromCodeCoverage]
internal static class WebApplicationExtensions
{
    public static IHost UseServiceModel(this WebApplication app, Action<IServiceBuilder> configureServices)
    {
        if (app is null) throw new ArgumentNullException(nameof(app));
        ((IApplicationBuilder)app).UseServiceModel(configureServices);
        return app;
    }
}
