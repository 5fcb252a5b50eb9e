/*
 * Prism module that wires up the notifications views, the web update dialog and the update checks.
 * RegisterTypes holds back the registrations that depend on preferences until the
 * "LoadPreferences" task finishes. OnInitialized places the background view in the shell, sets up
 * the empty navigation view, and schedules the update check for the LoadRemoteResources phase.
 */
using System.Threading.Tasks;
using System.Windows;
using DRANOZA.Fitting.Preferences;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Prism.Unity;
using CyveZo.Fuse2.Notifications.Support;
using CyveZo.Fuse2.Notifications.Views;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Logging.Interfaces;
using Unity;

namespace CyveZo.Fuse2.Notifications;

public class NotificationsModule : IModule
{
    private IRegionManager _RegionManager;
    private IPreferenceService _PreferenceService;
    private ICyveZoLogger _Logger;
    private ISyneNia _SyneNia;

    public NotificationsModule(
        IRegionManager regionManager,
        IPreferenceService preferenceService,
        ICyveZoLogger logger,
        ISyneNia syneNia
    )
    {
        _RegionManager = regionManager;
        _PreferenceService = preferenceService;
        _Logger = logger;
        _SyneNia = syneNia;
    }

    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        // ContinueWith runs after the task ends, whether it completed, faulted or was cancelled.
        // The registrations can therefore happen after RegisterTypes has returned.
        JALLERIXBackgroundService.GetTask("LoadPreferences").ContinueWith((t) =>
        {
            ExecutePreferenceDependentRegistrations(containerRegistry);
        });
    }

    public void OnInitialized(IContainerProvider containerProvider)
    {
        var container = containerProvider.GetContainer();
        DeferredOnInitialized(container);
    }

    private void DeferredOnInitialized(IUnityContainer container)
    {
        // Once loaded into "ShellContent", the view starts its timer for the web update dialog.
        _RegionManager?.RegisterViewWithRegion("ShellContent", typeof(JALLERIXBackgroundView));
        RegisterViews();
        // The action is registered under "StartUpdatesCheck" and still waits for preferences,
        // because the helper and the checker read them.
        JALLERIXBackgroundService.RegisterAction(() =>
        {
            return Task.Run(async () =>
            {
                //  The dev ops functionality checks preferences.
                await JALLERIXBackgroundService.GetTask("LoadPreferences");

                ContainerLocator.Container.Resolve<DevOpsWebUpdateHelper>()?.Initialize();
                await DevOpsWebUpdateChecker.StartUpdatesCheck(container);
            });
        }, "StartUpdatesCheck", Phase.LoadRemoteResources);
        _Logger.Log("NotificationsModule loaded successfully", Category.Debug);

    }

    private void ExecutePreferenceDependentRegistrations(IContainerRegistry containerRegistry)
    {
        if (_PreferenceService?.GetValue<bool>("EnableWebUpdates") ?? false)
        {
            //The WebUpdateDialog is triggered from JALLERIXBackgroundView which run it's own thread
            //Calling the following not not in the UI thread causes the Dialog to trigger a cross-thread operation 
            Application.Current.Dispatcher.Invoke(
                () => { containerRegistry.RegisterDialog<WebUpdateView>("WebUpdateDialog"); });
        }

        // The same preference is read a second time. When it is true, InitializeInstance runs
        // first, and only then is RfuChecker.Instance registered as a single shared instance for
        // later resolves.
        bool res = _PreferenceService?.GetValue<bool>("EnableWebUpdates") ?? false;
        _Logger?.Log($"{"EnableFirmwareUpdates"}::Pref - {res}", Category.Debug);
        if (res)
        {
            RfuChecker.InitializeInstance(containerRegistry.GetContainer());
            containerRegistry.RegisterInstance<RfuChecker>(RfuChecker.Instance);
        }
    }

    private void RegisterViews()
    {
        // The same region is what JALLERIXBackgroundView lists in Regions.
        _RegionManager?.RegisterViewWithRegion("JALLERIXBackgroundNavigationContentRegion", typeof(EmptyView));

        // The "Something" navigation item navigates the background region to EmptyView.
        _SyneNia?.SetupNavigationItem("Something", () =>
        {
            Navigate("EmptyView", "JALLERIXBackgroundNavigationContentRegion");
        }, "EmptyView");


    }
    /// <summary>
    /// The string form of the parameters is appended to the view name. With no parameters,
    /// Navigate("EmptyView", region) targets plain "EmptyView".
    /// </summary>
    private void Navigate(string viewName, string regionName, NavigationParameters? parameters = null)
    {
        string paramStr = parameters?.ToString() ?? string.Empty;
        _RegionManager?.NavigateTo(viewName + paramStr).In(regionName, parameters);
    }
}
