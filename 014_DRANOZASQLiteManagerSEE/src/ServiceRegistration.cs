using DRANOZA.SQLiteManager.SEE.Services;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace DRANOZA.SQLiteManager.SEE;

/// <summary>
/// Provides service registration methods for the SQLite manager library.
/// </summary>
public static class ServiceRegistration
{
    /// <summary>
    /// Registers the SQLite managerservices using the provided registration delegate.
    /// </summary>
    /// <param name="registration">An action delegate used to register each service type.</param>
    /// <remarks>
    /// This method only invokes <paramref name="registration"/> when the delegate is not null.
    /// </remarks>
    public static void RegisterServices(Action<Type> registration)
    {
        // A null delegate is ignored, so this overload never throws and registers nothing in that
        // case.
        if (registration != null)
        {
            // Each service type is passed once, in this fixed order: access, password, query.
            registration(typeof(SQLiteAccessService));
            registration(typeof(SQLitePasswordService));
            registration(typeof(SQLiteQueryService));
        }
    }

    /// <summary>
    /// Adds SQLite manager services that are scoped within an application scope. Each request (or other scoped context) will receive a single instance of each service.
    /// </summary>
    /// <param name="services">The <see cref="IServiceCollection"/> to which the services will be added.</param>
    /// <returns>The <see cref="IServiceCollection"/> so that additional calls can be chained.</returns>
    public static IServiceCollection RegisterServices(this IServiceCollection services)
    {
        // Scoped lifetime gives one instance per scope; resolving outside a scope depends on the
        // container's scope validation settings.
        return services.AddScoped<SQLiteAccessService>()
            .AddScoped<SQLitePasswordService>()
            .AddScoped<SQLiteQueryService>();
    }
}
