/*
 * Captures the registry and provider that Prism passes in while loading the module, and logs an
 * info message once initialization completes. Its private helpers work only on those stored
 * references: registration uses the registry from RegisterTypes, and resolution uses the provider
 * from OnInitialized, which Prism calls afterwards.
 */
using System;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using Unity;
using Unity.Lifetime;

namespace CyveZo.Fuse3.LayersAssembler;

public class LayersAssemblerModule : IModule
{

    private readonly ICyveZoLogger _Logger;
    private IContainerRegistry _ContainerRegistry;
    private IContainerProvider _ContainerProvider;

    public LayersAssemblerModule(ICyveZoLogger logger)
    {
        _Logger = logger;
    }

    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        _ContainerRegistry = containerRegistry;
    }

    public void OnInitialized(IContainerProvider containerProvider)
    {
        _ContainerProvider = containerProvider;
        _Logger.Log($"LayersAssemblerModule loaded successfully", Category.Info);
    }

    private object ResolveType(Type type)
    {
        // Fails with a null reference if called before OnInitialized has stored the provider.
        return _ContainerProvider.Resolve(type);
    }

    private void RegisterTypes(Type interfaceType, Type implementationType, bool isSingleton)
    {
        // Singleton means one shared instance per container; otherwise each resolve creates a new
        // instance.
        ITypeLifetimeManager lifetimeManager;
        if (isSingleton)
            lifetimeManager = new ContainerControlledLifetimeManager();
        else
            lifetimeManager = new TransientLifetimeManager();

        // Goes through the underlying Unity container because that overload accepts an explicit
        // lifetime manager.
        _ContainerRegistry.GetContainer().RegisterType
            (interfaceType, implementationType, lifetimeManager);
    }
}
