/*
 * Registers the dialog service with scoped lifetime and returns the collection so registrations
 * can be chained.
 */
using Microsoft.Extensions.DependencyInjection;

namespace DRANOZA.Web.CommonComponents;

public static class ServiceRegistration
{
    public static IServiceCollection AddWebComponents(this IServiceCollection services)
    {
        services.AddScoped<IDialogService, DialogService>();

        return services;
    }
}
