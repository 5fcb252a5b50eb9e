namespace CyveZo.Fuse2.XML;

using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;

using CyveZo.Fuse2.HostData;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;

using Unity;
using Unity.Lifetime;

public class XMLModule : IModule
{
    private readonly ICyveZoLogger _Logger;
	public XMLModule(ICyveZoLogger logger)
    {
        _Logger = logger;
    }

    public void OnInitialized(IContainerProvider containerProvider)
    {
        _Logger.Log("XMLModule loaded successfully", Category.Info);
    }

    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        // XMLHost is registered only when no other module has registered an IHost, so an existing
        // host is never replaced.
        // The host reads and writes the fitting through the hosts' helper.
        if (!containerRegistry.IsRegistered<IHostHelper>())
        {
            containerRegistry.RegisterSingleton<IHostHelper, HostHelper>();
        }
        if (!containerRegistry.IsRegistered<IHost>())
        {
            // The container-controlled lifetime makes every resolve return the same instance,
            // which keeps its loaded document and initialized flag.
            containerRegistry.GetContainer().RegisterType<IHost, XMLHost>(new ContainerControlledLifetimeManager());
        }
    }
}
