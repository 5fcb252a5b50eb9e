/*
 * Registers the device session, the fitting session adapter and the communication device monitor
 * with the dependency injection container, using one lifetime for all three.
 */
using DRANOZA.Business.Packages.Common;
using DRANOZA.Fitting.DeviceAccess.DeviceCommunicators;
using Microsoft.Extensions.DependencyInjection;

namespace DRANOZA.Fitting.DeviceAccess;

[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public static class ServiceRegistration
{
    /// <summary>
    /// DeviceSession lifetime can be changed by the options callback; its fitting session and
    /// monitor take the same lifetime.
    /// </summary>
    public static IServiceCollection UseDeviceAccess(this IServiceCollection services, Action<RegistrationOptions>? options  = null)
    {
        RegistrationOptions registrationOptions = new RegistrationOptions();
        options?.Invoke(registrationOptions);

        // The singleton branch is taken only when the callback set ServiceAsSingleton. Otherwise
        // each scope gets its own session, fitting session and monitor, which stay together within
        // that scope.
        if (registrationOptions?.ServiceAsSingleton == true)
        {
            services.AddSingleton<IDeviceSession, DeviceSession>();
            services.AddSingleton<IFittingSession, GNFittingSession>();
            services.AddSingleton<ICommunicationDeviceMonitor, CommunicationDeviceMonitor>();
        }
        else
        {
            services.AddScoped<IDeviceSession, DeviceSession>();
            services.AddScoped<IFittingSession, GNFittingSession>();
            services.AddScoped<ICommunicationDeviceMonitor, CommunicationDeviceMonitor>();
        }
        
        return services;
    }
}
