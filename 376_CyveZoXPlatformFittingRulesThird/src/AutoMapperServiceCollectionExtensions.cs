/*
 * Registers the AutoMapper mapping profiles defined in this assembly, either in a Microsoft
 * dependency-injection service collection or through a caller-supplied callback that pairs a
 * service type with its instance.
 */
using System;
using System.Reflection;

using AutoMapper;

using Microsoft.Extensions.DependencyInjection;

namespace CyveZo.XPlatform.FittingRules.ThirdParty
{
    public static class AutoMapperServiceCollectionExtensions
    {
        public static IServiceCollection RegisterFittingRule(this IServiceCollection services)
        {
            services.AddAutoMapper(
                cfg => { },
                new[] { Assembly.GetExecutingAssembly() }
            );
            return services;
        }

        public static void RegisterFittingRule(Action<Type,object> register)
        {
            var configuration = new MapperConfiguration(cfg => cfg.AddMaps(new[] { Assembly.GetExecutingAssembly() }));
            // Validation runs before anything is registered, so an incomplete map throws here
            // instead of at its first use.
            configuration.AssertConfigurationIsValid();
            register(typeof(MapperConfiguration), configuration);
            register(typeof(IMapper), configuration.CreateMapper());
        }
    }
}
