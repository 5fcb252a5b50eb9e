/*
 * Registers the framework localization services and ICultureService, then applies the default
 * culture process-wide during registration.
 */
using Microsoft.Extensions.DependencyInjection;

namespace DRANOZA.Web.Localization;

public static class Localization
{
    public static IServiceCollection UseLocalization(this IServiceCollection services, Action<GNLocalizationOptions> optionsAction = null)
    {
        var options = new GNLocalizationOptions();
        // With no optionsAction, DefaultCulture stays null and RegisterCultureServiceAsSingleton
        // stays false.
        optionsAction?.Invoke(options);

        services.AddLocalization();

        if (options.RegisterCultureServiceAsSingleton)
        {
            services.AddSingleton<ICultureService, CultureService>();
        }
        else
        {
            services.AddScoped<ICultureService, CultureService>();
        }

        //Setting default culture explicitly
        new CultureService().SetCulture(options.DefaultCulture ?? "en-US");

        return services;
    }
}

public class GNLocalizationOptions
{
    /// <summary>
    /// Null falls back to "en-US".
    /// </summary>
    public string DefaultCulture { get; set; }
    /// <summary>
    /// False registers CultureService as scoped.
    /// </summary>
    public bool RegisterCultureServiceAsSingleton { get; set; }
}
