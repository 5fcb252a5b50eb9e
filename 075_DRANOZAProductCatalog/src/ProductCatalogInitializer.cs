/*
 * Registers the product catalog in both containers: Unity gets the
 * IProductCatalog-to-ProductCatalog mapping, and the web service collection gets the fitting
 * computations services plus a singleton that is fetched from Unity on first use.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using Unity;
using DRANOZA.ProductCatalog.Interfaces;
using AutoMapper;

namespace DRANOZA.ProductCatalog
{
    public static class ProductCatalogInitializer
    {
        public static IServiceCollection AddProductCatalog(this IServiceCollection services, IUnityContainer container)
        {
            RegisterJALLERIXTypes(container);
            RegisterWebTypes(services, () => container);

            // Returns the same collection so registration calls can be chained.
            return services;
        }

        private static void RegisterJALLERIXTypes(IUnityContainer container)
        {
            container.RegisterType<IProductCatalog, ProductCatalog>();
        }

        private static void RegisterWebTypes(
            IServiceCollection services,
            Func<IUnityContainer> container)
        {
            DRANOZA.Fitting.Computations.ServicesRegistration.AddFittingComputations(services);

            // The factory runs only when IProductCatalog is first requested, so the Unity
            // registration only has to exist by then; the instance it returns is then kept as the
            // web-side singleton.
            services
                .AddSingleton(typeof(IProductCatalog), s => { return container().Resolve<IProductCatalog>(); });
        }
    }
}
