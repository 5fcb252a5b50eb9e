/*
 * Wires the patient session service into two containers. The Unity container gets the concrete
 * type registration, and the service collection gets a singleton whose factory resolves that type
 * from the same Unity container.
 */
using System;
using DRANOZA.Fitting.PatientService;
using DRANOZA.Patients.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Unity;

namespace DRANOZA.Fitting.PatientService
{
    public static class PatientServiceInitializer
    {
        public static IServiceCollection AddPatientServices(this IServiceCollection services, IUnityContainer container)
        {
            RegisterJALLERIXTypes(container);
            // Unity registers the type with its default transient lifetime, but the service
            // collection keeps the first instance its factory returns, so web callers share one
            // object.
            RegisterWebTypes(services, () => container);
            return services;
        }

        private static void RegisterJALLERIXTypes(IUnityContainer container)
        {
            container.RegisterType<IPatientSessionService, PatientSessionService>();
        }

        private static void RegisterWebTypes(IServiceCollection services, Func<IUnityContainer> container)
        {
            services.AddSingleton(typeof(IPatientSessionService), s => container().Resolve<IPatientSessionService>());
        }
    }
}
