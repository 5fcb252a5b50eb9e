/*
 * Registers the receiver recommendation as a scoped service, so each dependency-injection scope
 * gets its own instance.
 */
using Microsoft.Extensions.DependencyInjection;

namespace DRANOZA.Fitting.Computations;

public static class ServicesRegistration
{
    public static IServiceCollection AddFittingComputations(this IServiceCollection services)
    {
        services.AddScoped<IReceiverRecommendation, ReceiverRecommendation>();

        return services;
    }
}
