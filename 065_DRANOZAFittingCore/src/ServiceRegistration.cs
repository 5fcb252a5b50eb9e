/*
 * Registers the fitting engine's connection services with dependency injection.
 */
using DRANOZA.Fitting.Core.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace DRANOZA.Fitting.Core;

public static class ServiceRegistration
{
    public static IServiceCollection UseFittingEngine(this IServiceCollection services)
    {
        // Scoped lifetime gives one ConnectionManager per scope, so its stored monitor callback is
        // not shared across scopes.
        services.AddScoped<IConnectionManager, ConnectionManager>();
        services.AddScoped<IRemoteConnectionService, RemoteConnectionService>();

        return services;
    }
}
