/*
 * Prism module that registers XMLHostSwitcher as the IHostSwitcher and logs once the module is
 * initialized.
 */
namespace CyveZo.Fuse2.XML;

using Prism.Ioc;
using Prism.Modularity;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;

public class XMLHostSwitcherModule : IModule
{
    private readonly ICyveZoLogger _Logger;
    public XMLHostSwitcherModule(ICyveZoLogger logger)
    {
        _Logger = logger;
    }

    public void OnInitialized(IContainerProvider containerProvider)
    {
        _Logger.Log("XMLHostSwitcherModule loaded successfully", Category.Info);
    }

    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        // Registered as transient, so each resolve gets a new switcher with its own legacy host
        // and no captured host.
        containerRegistry.Register<IHostSwitcher, XMLHostSwitcher>();
    }
}
