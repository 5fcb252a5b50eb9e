/*
 * Contract for a handler that adds web types to a service collection using configuration, and then
 * registers types from a service provider in the Unity container.
 */
using Microsoft.Extensions.DependencyInjection;
using CyveZo.Fuse3.Configuration.Interfaces;
using System;

namespace CyveZo.Fuse3.WebHost
{
    public interface IWebJALLERIXInterfaceHandler
    {
        void RegisterTypes(IServiceCollection services, IConfigMan configMan);
        void RegisterWebTypesInUnityContainer(IServiceProvider serviceProvider);
    }
}
