/*
 * Registers the firmware update services so that, within one DI scope, the invoker and the context
 * provider resolve to the same object.
 */
using DRANOZA.Web.FirmwareUpdate.StateMachine;
using DRANOZA.Web.Interfaces;
using DRANOZA.Web.Machine;
using Microsoft.Extensions.DependencyInjection;

namespace DRANOZA.Web.FirmwareUpdate;

public static class ServiceRegisteration
{
    public static void AddFirmwareUpdateServices(this IServiceCollection services)
    {
        services.AddScoped<IFirmwareUpdateInvoker, FirmwareUpdateInvoker>();
        // The invoker is cast to the provider interface, so resolving this throws
        // InvalidCastException if the registered invoker does not implement it.
        services.AddScoped<IContextProvider<FirmwareUpdateContext>>(
            d => (IContextProvider<FirmwareUpdateContext>)d.GetRequiredService<IFirmwareUpdateInvoker>()
        );
    }
}
