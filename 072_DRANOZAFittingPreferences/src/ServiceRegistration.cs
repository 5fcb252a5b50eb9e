using Microsoft.Extensions.DependencyInjection;
using System.IO.Abstractions;

namespace DRANOZA.Fitting.Preferences;

public static class ServiceRegistration
{
    /// <summary>
    /// The caller supplies the service instance, so every resolution returns that same object.
    /// </summary>
    public static IServiceCollection RegisterPreferences(this IServiceCollection services, IPreferenceService preferenceService)
    {
        // register as singleton so that state is maintained between invocations
        services.AddSingleton(preferenceService);

        // Scoped: each DI scope receives its own FileSystem wrapper.
        services.AddScoped<IFileSystem, FileSystem>();
        return services;
    }
}
