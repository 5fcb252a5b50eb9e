/*
 * Registers the accessory firmware update services in a dependency injection container, all with
 * one lifetime chosen through a caller-supplied options callback. Options start from a new
 * RegistrationOptions, the callback may change them, and then the three
 * interface-to-implementation pairs are added together as either singletons or scoped services.
 */
using System;
using DRANOZA.Business.Packages.Common;
using DRANOZA.Updates.FW.Services.AccessoryFWUpdater;
using DRANOZA.Updates.FW.Services.AccessoryFWUpdater.Implementations;
using DRANOZA.Updates.FW.Services.AccessoryFWUpdater.Interfaces;
using DRANOZA.Updates.FW.Services.Interfaces.AccessoryFWUpdater.Interfaces;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace DRANOZA.Updates.FW.Services
{
    public static class ServiceRegistration
    {
        #pragma warning disable IDE0060
        public static IServiceCollection RegisterUpdatesFWServices(this IServiceCollection services, IConfiguration configuration, Action<RegistrationOptions> optionsAction = null)
        {
            // Starting from default options means a null callback leaves ServiceAsSingleton at its
            // default value.
            RegistrationOptions registrationOptions = new();
            if (optionsAction != null)
            {
                optionsAction.Invoke(registrationOptions);
            }

            // The flag picks the lifetime of IAccessoryUpdateManager and what it takes; as a
            // singleton it is shared across all scopes.
            if (registrationOptions.ServiceAsSingleton)
            {
                services.AddSingleton<IAccessoryUpdateManager, AccessoryUpdateManager>();
                services.AddSingleton<INodeValidator, NodeValidator>();
                services.AddSingleton<IAccessoryUpdate, AccessoryUpdate>();
            }
            else
            {
                // Scoped services are created once per scope, so each scope gets its own manager,
                // validator and updater.
                services.AddScoped<IAccessoryUpdateManager, AccessoryUpdateManager>();
                services.AddScoped<INodeValidator, NodeValidator>();
                services.AddScoped<IAccessoryUpdate, AccessoryUpdate>();
            }

            // Returning the same collection lets callers chain further registrations.
            return services;
        }
    }
}
