/*
 * Registers the three SQLite services, either by passing each type to a callback supplied by the
 * caller or by adding each one as a scoped service to a dependency-injection container.
 */
using DRANOZA.SQLiteManager.OpenSQLCipher.Services;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace DRANOZA.SQLiteManager.OpenSQLCipher;

public static class ServiceRegistration
{
    public static void RegisterServices(Action<Type> registration)
    {
        // A null callback does nothing instead of throwing.
        if (registration is not null)
        {
            registration(typeof(SQLiteAccessService));
            registration(typeof(SQLitePasswordService));
            registration(typeof(SQLiteQueryService));
        }
    }

    public static IServiceCollection RegisterServices(this IServiceCollection services)
    {
        return services
            .AddScoped<SQLiteAccessService>()
            .AddScoped<SQLitePasswordService>()
            .AddScoped<SQLiteQueryService>();
    }
}
