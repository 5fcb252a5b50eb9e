/*
 * Registers IRfuClientService and IRfuPackageService in a Microsoft DI container, both as
 * singletons or both as scoped, and returns the same collection for chaining.
 */
using DRANOZA.Business.Packages.Common;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace DRANOZA.Rfu.Service.Client;

public static class ServiceRegistration
{
    public static IServiceCollection RegisterRfuServiceClient(this IServiceCollection services, Action<RegistrationOptions> optionsAction = null)
    {
        var registrationOptions = new RegistrationOptions();
        // The optional callback edits a fresh RegistrationOptions before ServiceAsSingleton is
        // read; without it the constructor's values decide.
        if (optionsAction != null)
        {
            optionsAction.Invoke(registrationOptions);
        }

        // The lifetime applies to both services together; this method cannot mix them.
        if (registrationOptions.ServiceAsSingleton)
        {
            services.AddSingleton<DRANOZA.Rfu.Service.Client.Interfaces.IRfuClientService, RfuClientService>();
            services.AddSingleton<DRANOZA.Rfu.Service.Client.Interfaces.IRfuPackageService, Updates.FW.Services.Common.RfuPackageService>();
        }
        else
        {
            services.AddScoped<DRANOZA.Rfu.Service.Client.Interfaces.IRfuClientService, RfuClientService>();
            services.AddScoped<DRANOZA.Rfu.Service.Client.Interfaces.IRfuPackageService, Updates.FW.Services.Common.RfuPackageService>();
        }

        return services;
    }
}
