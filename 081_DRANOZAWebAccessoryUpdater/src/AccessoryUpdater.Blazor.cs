/*
 * Registers the accessory updater services for dependency injection. One scoped invoker is
 * registered and also exposed as the context provider, so both interfaces resolve to the same
 * instance within a scope.
 */
using DRANOZA.Web.Invokers;
using DRANOZA.Web.Machine;
using DRANOZA.Web.AccessoryUpdater.StateMachine;
using Microsoft.Extensions.DependencyInjection;

namespace DRANOZA.Web.AccessoryUpdater
{
    public static class ServiceRegistration
    {
        public static IServiceCollection AddAccessoryUpdater(this IServiceCollection services)
        {
            services.AddScoped<IAccessoryUpdaterInvoker, AccessoryUpdaterInvoker>();
            services.AddScoped<IContextProvider<AccessoryUpdaterContext>>(e =>
            {
                IAccessoryUpdaterInvoker? updaterInvoker = e.GetRequiredService<IAccessoryUpdaterInvoker>();
                // The cast throws InvalidCastException at resolution time if the registered
                // invoker does not implement the context provider interface.
                return (IContextProvider<AccessoryUpdaterContext>)updaterInvoker;
            });
            return services;
        }
    }
}
