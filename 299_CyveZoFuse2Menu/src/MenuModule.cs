using System;
using System.Windows;
using System.Windows.Threading;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Prism.Unity;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Presentation.Interfaces;
using Cyvezo.Fuse2.Menu;
using Unity;
using Unity.Lifetime;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.Menu;

/// <summary>
/// Exposes main classes and methods used for module loading by Prism.
/// </summary>
/// <seealso cref="Prism.Modularity.IModule" />
public class MenuModule : IModule
{
    #region Constructor(s)

    /// <summary>
    /// Initializes a new instance of the <see cref="MenuModule" /> class.
    /// </summary>
    /// <param name="regionManager">The region manager.</param>
    /// <param name="logger">The logger.</param>
    public MenuModule(IRegionManager regionManager, ICyveZoLogger logger)
    {
        _RegionManager = regionManager;
        _Logger = logger;
    }

    #endregion

    #region Public Methods

    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        var container = containerRegistry.GetContainer();

        try
        {
            // The registry is a container-controlled singleton, so every resolve shares the same
            // provider list.
            container.RegisterType<IMenuProviderRegistry, MenuProviderRegistry>(new ContainerControlledLifetimeManager());
        }
        catch (Exception e)
        {
            CyveZoLogger.Instance.LogException(e);
        }

        try
        {
            // IMenuService is registered before RegisterTypes returns, so the singleton
            // registration is in place before any resolve of IMenuService.
            container.RegisterType<IMenuService, MenuService>(new ContainerControlledLifetimeManager());
        }
        catch (Exception e)
        {
            CyveZoLogger.Instance.LogException(e);
        }
    }

    /// <summary>
    /// Called when initialized.
    /// </summary>
    /// <param name="containerProvider">The container provider.</param>
    public void OnInitialized(IContainerProvider containerProvider)
    {
        // THis could have done in Background, but Dispatcher has to be used because of UI Regions registration
        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
        {
            // Region registration touches UI state, so it runs on the dispatcher at Background
            // priority after module initialization returns.
            _RegionManager.RegisterViewWithRegion("Menu", typeof(Views.MenuView));
            _Logger.Log("MenuModule loaded successfully", Category.Info);
        }), DispatcherPriority.Background);
    }

    #endregion

    #region Private Members

    private readonly IRegionManager _RegionManager;
    private readonly ICyveZoLogger _Logger;

    #endregion
}
