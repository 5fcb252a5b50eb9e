using System;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using Prism.Regions;
using Prism.Events;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.FittingInfrastructure.Models;

namespace CyveZo.Fuse2.Cros.ViewModels
{
    public class CrosMainWindowViewModel : BaseViewModel, INavigationAware
    {
        /// <summary>
        /// Static, so the single connection attempt is shared by every instance until one of them
        /// is disposed.
        /// </summary>
        private static bool _IsConnectionAlreadyAttempted;
        private readonly IFittingAPICrosBiCrosHandler _CrosHandler;
        private readonly ICyveZoLogger _Logger;
        private readonly IEventAggregator _EventAggregator;
        private readonly ICloudServices _CloudServices;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IRegionManager _RegionManager;

        /// <summary>
        /// Set when a connection is wanted before host load completes; the host load handler then
        /// acts on it once and clears it.
        /// </summary>
        private bool _RequestConnectionAfterHostLoadCompleted;

        private FittingContext? _FittingContext;
        /// <summary>
        /// Gets the fitting context
        /// </summary>
        public FittingContext? FittingContext
        {
            get { return _FittingContext; }
            set { SetProperty(ref _FittingContext, value); }
        }


        private bool _IsCloudMajorFirmwareVersionSupported;
        /// <summary>
        /// Gets or sets whether or not the current firmware version is supported by the current Cloud service
        /// </summary>
        public bool IsCloudMajorFirmwareVersionSupported
        {
            get { return _IsCloudMajorFirmwareVersionSupported; }
            set { SetProperty(ref _IsCloudMajorFirmwareVersionSupported, value); }
        }

        private bool _CanNavigate;
        /// <summary>
        /// Gets or sets if it's safe to navigate to other tabs
        /// </summary>
        public bool CanNavigate
        {
            get { return _CanNavigate; }
            set { SetProperty(ref _CanNavigate, value); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CrosMainWindowViewModel"/> class.
        /// </summary>
        public CrosMainWindowViewModel(IFittingAPISessionPropertiesHandler sessionHandler, IFittingAPICrosBiCrosHandler crosHandler, IRegionManager regionManager,
                                      ICyveZoLogger logger, IEventAggregator eventAggregator, ICloudServices cloudServices, IStringServiceManager stringService) : base(stringService)
        {
            _SessionHandler = sessionHandler;
            _RegionManager = regionManager;
            _Logger = logger;
            _EventAggregator = eventAggregator;
            _CloudServices = cloudServices;
            _CrosHandler = crosHandler;

            // Get the Context from the MainSystemContent region
            if (_RegionManager.Regions.ContainsRegionWithName("MainSystemContent"))
            {
                // The fitting context is shared through the region, so all views in it use the
                // same object; one is created and stored when the region has none yet.
                FittingContext = _RegionManager.Regions["MainSystemContent"].Context as FittingContext;

                if (FittingContext == null)
                {
                    FittingContext = new FittingContext();
                    _RegionManager.Regions["MainSystemContent"].Context = FittingContext;
                }
            }
            // Read once at construction; later changes to the session are not picked up here.
            CanModify = _SessionHandler.CanModifySession;
        }

        /// <summary>
        /// Guarded so that repeated calls do not add duplicate event subscriptions.
        /// </summary>
        public override void Initialize()
        {
            // Only initialize once
            if (!IsInitialized)
            {
                base.Initialize();
                _EventAggregator.GetEvent<HostLoadCompletedEvent>().Subscribe(OnHostLoadCompleted);
                // The null check allows for the event not being found; the same check is used when
                // unsubscribing.
                _EventAggregator.GetEvent<ModulesLoadedEvent>()?.Subscribe(OnModulesLoadedEvent);
                IsInitialized = true;
            }
        }

        #region INavigationAware
        /// <inheritdoc />
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Empty.
        }

        /// <inheritdoc />
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // CrosMainWindowViewModel can navigate to any view
            return true;
        }

        /// <inheritdoc />
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Empty.
        }
        #endregion INavigationAware

        /// <summary>
        /// Handles the HostLoadCompleted event
        /// Connection is requested on this event (so it can be requested in one place)
        /// Whether or not HostLoadCompleted occurs before the model is loaded depends upon other loaded components 
        /// </summary>
        /// <param name="obj">Not used</param>
        private void OnHostLoadCompleted(EventArgs obj)
        {
            // Has a connection been requested before the host load completed?
            // If so, here's the event that may be used to connect
            if (_RequestConnectionAfterHostLoadCompleted)
            {
                // Cleared before connecting so a later host load event does not request again.
                _RequestConnectionAfterHostLoadCompleted = false;
                AttemptConnection();
            }
        }

        /// <summary>
        /// Makes the single attempt to connect
        /// This call is short lived so it is AccessControlled with _IsConnectionAlreadyAttempted
        /// </summary>
        private void AttemptConnection()
        {
            // Only the first call per static flag publishes the request; later calls do nothing
            // until dispose resets it.
            if (!_IsConnectionAlreadyAttempted)
            {
                _IsConnectionAlreadyAttempted = true;
                _EventAggregator.GetEvent<RequestConnectionEvent>().Publish();
            }

        }

        /// <summary>
        /// Handles the ModulesLoadedEvent event
        /// Now it's safe to navigate to other tabs
        /// </summary>
        /// <param name="obj">Not used</param>
        private void OnModulesLoadedEvent(object obj)
        {
            CanNavigate = true;
        }

        /// <summary>
        /// Unsubscribes and clears both flags, so a new instance can initialize again and make a
        /// fresh connection attempt.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            _EventAggregator.GetEvent<HostLoadCompletedEvent>().Unsubscribe(OnHostLoadCompleted);
            _EventAggregator.GetEvent<ModulesLoadedEvent>()?.Unsubscribe(OnModulesLoadedEvent);
            _IsConnectionAlreadyAttempted = false;
            IsInitialized = false;
        }
    }
}
