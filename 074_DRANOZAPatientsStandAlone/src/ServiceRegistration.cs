/*
 * Registers the stand-alone patient services with dependency injection. It adds one configuration
 * singleton and scoped data contexts, patient manager and patient factory built on it.
 */
using DRANOZA.Business.Packages.Common;
using DRANOZA.Patients.Interfaces;
using DRANOZA.Patients.StandAlone.SQL;
using Microsoft.Extensions.DependencyInjection;

namespace DRANOZA.Patients.StandAlone;

public static class ServiceRegistration
{
    public static IServiceCollection UseStandAlone(this IServiceCollection services,
        Action<RegistrationOptions>? optionsAction = null)
    {
        var opts = new RegistrationOptions();
        optionsAction?.Invoke(opts);

        services.AddSingleton<IPatientDataConfiguration, PatientDataConfiguration>();

        // The plain context reads ConnectionString from the singleton when first resolved in a
        // scope, so the configuration must be filled in before then.
        services.AddScoped<ISQLDataContext>(provider => new SQLDataContext(provider.GetRequiredService<IPatientDataConfiguration>().ConnectionString));
        services.AddScoped<IPatientSQLDataContext, PatientSQLDataContext>();

        services.AddScoped<IPatientManager, PatientManager>();
        services.AddScoped<IPatientFactory, PatientFactory>();

        return services;
    }
}
