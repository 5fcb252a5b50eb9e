/*
 * Registers both update service contracts with dependency injection, choosing singleton or scoped
 * lifetime from caller-supplied options.
 */
using DRANOZA.Business.Packages.Common;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace DRANOZA.Updates.Services
{
    public static class ServiceRegistration
    {
        public static IServiceCollection RegisterUpdateServices(this IServiceCollection services, Action<RegistrationOptions> optionsAction = null)
        {
            RegistrationOptions options = new RegistrationOptions();
            // With no callback, a fresh RegistrationOptions keeps its own defaults; otherwise the
            // callback changes it before the lifetime flag is read.
            if (optionsAction != null)
            {
                optionsAction(options);
            }

            // Delegates, counts and event subscribers live on these instances, so a singleton
            // shares them container-wide while scoped registration isolates them per scope.
            if (options.ServiceAsSingleton)
            {
                services.AddSingleton<DRANOZA.Updates.Services.Interfaces.IRetrievalServices, DRANOZA.Updates.Services.Implementations.RetrievalServices>();
                services.AddSingleton<DRANOZA.Updates.Services.Interfaces.IUpdateServices, DRANOZA.Updates.Services.Implementations.UpdateServices>();
            }
            else
            {
                services.AddScoped<DRANOZA.Updates.Services.Interfaces.IRetrievalServices, DRANOZA.Updates.Services.Implementations.RetrievalServices>();
                services.AddScoped<DRANOZA.Updates.Services.Interfaces.IUpdateServices, DRANOZA.Updates.Services.Implementations.UpdateServices>();
            }

            // Returns the same collection so registration calls can be chained.
            return services;
        }
    }
}
