/*
 * Turns the menu on or off as the application navigates. Initialize subscribes to
 * RegionManagerExtension.Navigating and Dispose unsubscribes. Each navigation request is checked
 * on the UI dispatcher, where its region name and view-name prefix decide between EnableMenu and
 * DisableMenu on the menu service. Menu items come straight from that service.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Theme.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using System.Windows.Threading;

namespace CyveZo.Fuse2.Menu.ViewModels
{
    public class MenuViewModel : BaseViewModel
    {
        #region Properties

        // Backing fields
        private readonly IMenuService _MenuService;

        /// <summary>
        /// Returns the service's own collection, so items the service adds or removes reach
        /// bindings directly.
        /// </summary>
        public ObservableCollection<ICyveZoMenuItem> MenuItems => _MenuService.MenuItems;

        #endregion Properties

        public MenuViewModel(IMenuService menuService, IStringServiceManager stringService) : base(stringService)
        {
            _MenuService = menuService;
        }

        public override void Initialize()
        {
            base.Initialize();
            RegionManagerExtension.Navigating += RegionManagerExtension_Navigating;
        }

        public override void Dispose()
        {
            base.Dispose();
            // Unsubscribing is required because the event is reached through the type rather than
            // an instance; a subscription left in place keeps this view model referenced and its
            // handler running.
            RegionManagerExtension.Navigating -= RegionManagerExtension_Navigating;
        }

        private async void RegionManagerExtension_Navigating(object sender, NavigationRequestEventArgs e)
        {
            await RunOnUIThread(() =>
            {
                // A request with no region or view name is ignored, which leaves the menu as it
                // was.
                if (e?.NavigationRequest != null && e.NavigationRequest.RegionName != null && e.NavigationRequest.ViewName != null)
                {
                    if (e.NavigationRequest.RegionName.Equals("ShellContent"))
                    {
                        // This is a prefix match, so "MainViewSettings" enables the menu as well,
                        // while any other ShellContent view disables it.
                        if ((e.NavigationRequest.ViewName.StartsWith("MainView")) || (e.NavigationRequest.ViewName.StartsWith("MainConnectionView")))
                        {
                            _MenuService.EnableMenu();
                        }
                        else
                        {
                            _MenuService.DisableMenu();
                        }
                    }
                    else
                    {
                        // Navigation in any other region leaves the menu state unchanged.
                        if (e.NavigationRequest.RegionName.Equals("MainSystemContent"))
                        {
                            if (e.NavigationRequest.ViewName.StartsWith("MainSystemContentView"))
                            {
                                _MenuService.EnableMenu();
                            }
                            else
                            {
                                _MenuService.DisableMenu();
                            }
                        }
                    }
                }
            }, DispatcherPriority.Background);
        }

        async Task RunOnUIThread(Action action, DispatcherPriority priority = DispatcherPriority.Background)
        {
            if (action != null)
            {
                // On the UI thread the action runs at once, so the priority applies only when the
                // call is marshalled.
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    action();
                }
                else
                {
                    // Awaiting the dispatcher operation finishes only after the action has run.
                    await Application.Current.Dispatcher.BeginInvoke(action, priority);
                }
            }
        }
    }
}
