/*
 * Backs the main screen's content area: it exposes the main-screen navigation items, the hamburger
 * menu, a notification badge summed from the menu items, and a single IsDisabled flag for the
 * view. The constructor builds this state, subscribes to three aggregator events, and then
 * publishes MainSystemContentLoadedEvent. Menu item changes refresh the badge, a modules-loaded
 * signal clears the loading flags, and access changes toggle navigation, the menu and
 * ShouldDisableControls. OnPropertyChanged folds the loading and control state into IsDisabled.
 * Dispose undoes the subscriptions and disposes the UiBlockingViewModel this class created.
 */
using Prism.Events;
using Prism.Modularity;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Prism.PrismExtension;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Theme.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace CyveZo.Fuse2.JALLERIX.ViewModels
{
    public sealed class MainSystemContentViewModel : BaseViewModel
    {
        /// <summary>
        /// This class contains definition of string used in this class - MainSystemContentViewModel
        /// The strings will be utilized by RunTimeStringService(tm)
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string MENU = "9947";
            public const string BACK = "7617";
            public const string DisabledToolTip = "10973";
        }

        #region Private Fields
        private readonly IEventAggregator _EventAggregator;
        private readonly ISyneNia _SyneNia;
        private readonly IMenuService _MenuService;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        /// <summary>
        /// Derived state: within this class it is set only by OnPropertyChanged, from the loading
        /// flags and _ShouldDisableControls.
        /// </summary>
        private bool _IsDisabled = false;
        /// <summary>
        /// Holds the inverse of the last access value received in
        /// OnNavigationAndControlsAccessChanged; it starts false, so controls are enabled until an
        /// event says otherwise.
        /// </summary>
        private bool _ShouldDisableControls = false;
        #endregion

        #region Public Properties
        public ObservableCollection<NavigationItem> NavigationItems { get; private set; }

        public ObservableCollection<ICyveZoMenuItem> HamburgerMenuItems => _MenuService.HamburgerMenuItems;
        public UiBlockingViewModel UiBlockingViewModel { get; private set; }

        /// <summary>
        /// Computed on every read with no backing field, so OnCyveZoMenuItemChangedEvent raises
        /// this name together with NotificationCount.
        /// </summary>
        public bool IsNotificationsVisible
        {
            get
            {
                return NotificationCount > 0;
            }
        }

        
        public int NotificationCount
        {
            get
            {
                // The sum only covers items that are CyveZoMenuItem. Other ICyveZoMenuItem
                // implementations add nothing, so an empty menu gives 0. For example, items with
                // counts 2 and 3 give 5.
                var res = HamburgerMenuItems.OfType<CyveZoMenuItem>().Sum(rmi => rmi.NotificationCount);
                return res;
            }
        }

        public bool IsDisabled
        {
            get
            {
                return _IsDisabled;
            }

            set
            {
                SetProperty(ref _IsDisabled, value);
            }
        }



        public bool ShouldDisableControls
        {
            get
            {
                return _ShouldDisableControls;
            }

            set
            {
                SetProperty(ref _ShouldDisableControls, value);
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Only menuService, syneNia and hostHandler are checked. A null config passes a null
        /// string service manager to both the base and UiBlockingViewModel. hostHandler is
        /// validated but not stored.
        /// </summary>
        public MainSystemContentViewModel(
            IMenuService menuService,
            ISyneNia syneNia,
            IEventAggregator eventAggregator,
            IFittingAPIHostHandler hostHandler,
            IFittingAPISessionPropertiesHandler sessionHandler, IConfigMan config, ICyveZoLogger logger,
            ICyveZoDialogService cyvezoDialogService, IModuleCatalog moduleCatalog)
            : base(config?.StrServiceManager, null)
        {
            if (menuService == null)
            {
                throw new ArgumentNullException(nameof(menuService), "MainSystemContentViewModel: IMenuService should not be null");
            }
            if (syneNia == null)
            {
                throw new ArgumentNullException(nameof(syneNia), "MainSystemContentViewModel: ISyneNia should not be null");
            }
            if (hostHandler == null)
            {
                throw new ArgumentNullException(nameof(hostHandler), "MainSystemContentViewModel: IFittingAPIHostHandler should not be null");
            }
            #region Initialize Private Properties
            _MenuService = menuService;
            _EventAggregator = eventAggregator;
            _SyneNia = syneNia;
            _SessionHandler = sessionHandler;
            #endregion

            AddStrings(typeof(RunTimeStringIDs));
            UiBlockingViewModel = new UiBlockingViewModel(config?.StrServiceManager, sessionHandler, _EventAggregator, logger, cyvezoDialogService);
            // The ObservableCollection copies the items returned for "MainScreenNavigation", the
            // same key that access changes enable and disable.
            NavigationItems = new ObservableCollection<NavigationItem>(syneNia.GetNavigationItems("MainScreenNavigation"));

            // Subscribing before the catalog check lets the subscription handle a later
            // ModulesLoadedEvent, while the check below covers loading that has already finished.
            SubscribeToEvents();

            // If the catalog already reports every module as loaded, the handler is called
            // directly with null so the loading flags clear without waiting for the event. Any
            // other catalog type leaves this to ModulesLoadedEvent.
            if (moduleCatalog is CyveZoModuleConfigurationCatalog rsmc && rsmc.AreAllModulesLoaded)
            {
                OnModulesLoadedEvent(null);
            }
            IsInitialized = true;
            // Published last, after IsInitialized is set, so listeners react to a fully built view
            // model.
            _EventAggregator.GetEvent<MainSystemContentLoadedEvent>().Publish();
        }
        #endregion

        #region Private Methods


        /// <summary>
        /// Both badge properties are computed on read, so raising their names is what makes
        /// bindings re-query the menu items.
        /// </summary>
        private void OnCyveZoMenuItemChangedEvent(object obj)
        {
            RaisePropertyChanged(nameof(NotificationCount));
            RaisePropertyChanged(nameof(IsNotificationsVisible));
        }


        private void OnModulesLoadedEvent(object obj)
        {
            // Clearing both flags feeds IsDisabled through OnPropertyChanged whenever the base
            // raises a change for IsLoadingOrLoadingAsync.
            IsLoading = IsLoadingAsync = false;
        }

        private void OnNavigationAndControlsAccessChanged(bool access)
        {
            if (access)
            {
                _SyneNia.EnableNavigation("MainScreenNavigation");
                _MenuService.EnableMenu(null);
                // A null session handler counts as no TA session, so only the general enable
                // applies.
                Boolean isTAInSession = (_SessionHandler?.IsTAInSession) ?? (false);
                if (isTAInSession)
                {
                    // Home is disabled after EnableMenu(null), so this later call stays in effect
                    // while a TA session is active.
                    _MenuService?.DisableMenu("Home");
                }
            }
            else
            {
                _SyneNia.DisableNavigation("MainScreenNavigation");
                _MenuService.DisableMenu(null);
            }
            // Setting this triggers OnPropertyChanged. For example, access false with loading
            // finished gives ShouldDisableControls true and IsDisabled true; a later access true
            // sets both back to false.
            ShouldDisableControls = !access;
        }

        private void SubscribeToEvents()
        {
            if (_EventAggregator is not null)
            {
                _EventAggregator.GetEvent<CyveZoMenuItemChangedEvent>()?.Subscribe(OnCyveZoMenuItemChangedEvent);
                _EventAggregator.GetEvent<ModulesLoadedEvent>()?.Subscribe(OnModulesLoadedEvent);
                _EventAggregator.GetEvent<NavigationAndControlsAccessChangedEvent>().Subscribe(OnNavigationAndControlsAccessChanged);
            }
        }

        /// <summary>
        /// Prism removes a subscription by matching the delegate, so these must be the same
        /// handlers passed in SubscribeToEvents.
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            if (_EventAggregator is not null)
            {
                _EventAggregator.GetEvent<CyveZoMenuItemChangedEvent>()?.Unsubscribe(OnCyveZoMenuItemChangedEvent);
                _EventAggregator.GetEvent<ModulesLoadedEvent>()?.Unsubscribe(OnModulesLoadedEvent);
                _EventAggregator.GetEvent<NavigationAndControlsAccessChangedEvent>().Unsubscribe(OnNavigationAndControlsAccessChanged);
            }
        }

        #endregion

        #region Overridden Methods
        /// <summary>
        /// Recomputes IsDisabled only when one of its two inputs changes. Setting IsDisabled raises
        /// its own name, which matches neither check, so there is no recursion. Example: loading
        /// true with ShouldDisableControls false still gives IsDisabled true.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);
            if (args.PropertyName == nameof(IsLoadingOrLoadingAsync) || args.PropertyName == nameof(ShouldDisableControls))
            {
                IsDisabled = IsLoadingOrLoadingAsync || ShouldDisableControls;
            }
        }
        #endregion Overridden Methods

        #region Public methods

        /// <summary>
        /// This class does not subscribe to MenuVisibilityEvent itself; it only publishes the flag
        /// for other listeners.
        /// </summary>
        public void RaiseMenuVisibilityEvent(bool isMenuVisible)
        {
            _EventAggregator.GetEvent<MenuVisibilityEvent>().Publish(isMenuVisible);
        }

        public override void Dispose()
        {
            UnsubscribeFromEvents();
            // Disposed here because the constructor created it.
            UiBlockingViewModel.Dispose();
            IsInitialized = false;
        }
        #endregion
    }
}
