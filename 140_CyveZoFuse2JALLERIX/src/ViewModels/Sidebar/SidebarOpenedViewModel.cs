/*
 * Keeps the state of the opened sidebar: whether each of its four regions is still loading,
 * whether the GPS region is shown, and whether teleaudiology is available, enabled and in
 * progress. The region container reports progress through the IRegionsContainerLoaded callbacks,
 * which clear the matching loading flag. Teleaudiology state is recomputed by
 * UpdateTeleaudiologyStatus from the session handler each time a subscribed event fires.
 * Initialize must run for those subscriptions to exist, and Dispose removes them. A teleaudiology
 * session event separately decides IsEnabled, which greys the sidebar out during sessions that do
 * not match the connected side.
 */
using System;
using System.Collections.Generic;

using Prism.Events;
using Prism.Modularity;
using Prism.Regions;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.JALLERIX.ViewModels.Sidebar
{
    public sealed class SidebarOpenedViewModel : BaseViewModel, IRegionsContainerLoaded
    {
        #region Private Fields

        /// <summary>
        /// Source of sign-in, session, licence, firmware and side information used by every status
        /// calculation here.
        /// </summary>
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IEventAggregator _EventAggregator;
        private readonly IModuleManager _ModuleManager;
        private readonly IRegionManager _RegionManager;
        private bool _IsTeleaudiologyAvailable;
        private bool _IsTeleaudiologyEnabled;
        private bool _TeleaudiologySessionInProgress;

        // Code changes for Firmware_SecurityUpdates Story starts here.
        private bool _IsCloudMajorFirmwareVersionSupported;
        // Code changes for Firmware_SecurityUpdates Story ends here.

        // Re-designed tooltip for Firmware compatibility
        private ObjectName _CloudMajorFirmwareVersionNotSupportedToolTip;

        #endregion

        #region Properties

        /// <summary>
        /// Each region loading flag starts true and is set false only by OnRegionLoaded when the
        /// region of that name reports in.
        /// </summary>
        private bool _IsSidebarOpenedPatientInfoRegionLoading = true;
        public bool IsSidebarOpenedPatientInfoRegionLoading
        {
            get => _IsSidebarOpenedPatientInfoRegionLoading;
            set => SetProperty(ref _IsSidebarOpenedPatientInfoRegionLoading, value);
        }

        private bool _IsSidebarOpenedTeleAudiologyRegionLoading = true;
        public bool IsSidebarOpenedTeleAudiologyRegionLoading
        {
            get => _IsSidebarOpenedTeleAudiologyRegionLoading;
            set => SetProperty(ref _IsSidebarOpenedTeleAudiologyRegionLoading, value);
        }

        private bool _IsSidebarOpenedMediaPlayerRegionLoading = true;
        public bool IsSidebarOpenedMediaPlayerRegionLoading
        {
            get => _IsSidebarOpenedMediaPlayerRegionLoading;
            set => SetProperty(ref _IsSidebarOpenedMediaPlayerRegionLoading, value);
        }

        private bool _IsSidebarOpenedGpsRegionLoading = true;
        public bool IsSidebarOpenedGpsRegionLoading
        {
            get => _IsSidebarOpenedGpsRegionLoading;
            set => SetProperty(ref _IsSidebarOpenedGpsRegionLoading, value);
        }

        /// <summary>
        /// Starts true, but the constructor calls UpdateGpsState, which sets it false before any
        /// binding reads it.
        /// </summary>
        private bool _IsSidebarOpenedGpsRegionVisible = true;
        public bool IsSidebarOpenedGpsRegionVisible
        {
            get => _IsSidebarOpenedGpsRegionVisible;
            set => SetProperty(ref _IsSidebarOpenedGpsRegionVisible, value);
        }

        public bool IsTeleaudiologyAvailable
        {
            get => _IsTeleaudiologyAvailable;
            set => SetProperty(ref _IsTeleaudiologyAvailable, value);
        }

        public bool IsTeleaudiologyEnabled
        {
            get => _IsTeleaudiologyEnabled;
            set => SetProperty(ref _IsTeleaudiologyEnabled, value);
        }

        public bool TeleaudiologySessionInProgress
        {
            get => _TeleaudiologySessionInProgress;
            set => SetProperty(ref _TeleaudiologySessionInProgress, value);
        }

        private bool _IsEnabled = true;
        public bool IsEnabled
        {
            get => _IsEnabled;
            set => SetProperty(ref _IsEnabled, value);
        }

        // Code changes for Firmware_SecurityUpdates Story starts here.
        public bool IsCloudMajorFirmwareVersionSupported
        {
            get => _IsCloudMajorFirmwareVersionSupported;
            set => SetProperty(ref _IsCloudMajorFirmwareVersionSupported, value);
        }
        // Code changes for Firmware_SecurityUpdates Story ends here.

        // Re-designed tooltip for Firmware compatibility
        public ObjectName CloudMajorFirmwareVersionNotSupportedToolTip
        {
            get => _CloudMajorFirmwareVersionNotSupportedToolTip;
            set => SetProperty(ref _CloudMajorFirmwareVersionNotSupportedToolTip, value);
        }

        #endregion

        #region ctor

        /// <summary>
        /// Wires the region callbacks to private handlers and starts with an empty RegionsLoaded
        /// map; event subscriptions wait for Initialize.
        /// </summary>
        public SidebarOpenedViewModel(IStringServiceManager stringServiceManager, IEventAggregator eventAggregator, IFittingAPISessionPropertiesHandler sessionHandler, IModuleManager moduleManager, IRegionManager regionManager) : base(stringServiceManager)
        {
            _SessionHandler = sessionHandler;
            _EventAggregator = eventAggregator;
            _ModuleManager = moduleManager;
            _RegionManager = regionManager;
            RegionsLoaded = new Dictionary<string, bool>();
            RegionLoaded = (region) => OnRegionLoaded(region);
            RegionLoadedCompleted = () => OnRegionLoadedCompleted();
            UpdateGpsState();
        }

        public override void Initialize()
        {
            // Section: Initialize
            if (!IsInitialized)
            {
                base.Initialize();

                // Strings
                AddStrings(typeof(RuntimeStrings));

                // Event Subscription
                SubscribeToEvents();

                IsInitialized = true;
            }

            UpdateTeleaudiologyStatus();
        }

        private void UpdateTeleaudiologyStatus()
        {
            // An active session takes the first branch even when signed out, and only the loading
            // flag decides availability; in this branch and the signed-out one,
            // IsTeleaudiologyEnabled keeps whatever value it last had.
            if (_SessionHandler.IsTAInSession)
            {
                IsTeleaudiologyAvailable = !IsSidebarOpenedTeleAudiologyRegionLoading;
            }
            else if (!_SessionHandler.IsUserSignedIn)
            {
                IsTeleaudiologyAvailable = false;
            }
            else
            {
                var teleaudiologyStatus = _SessionHandler?.TeleaudiologyStatus ?? default(TeleaudiologyStatus);
                switch (teleaudiologyStatus)
                {
                    // These three statuses make teleaudiology unavailable whatever
                    // CanPerformLiveAssist returns.
                    case TeleaudiologyStatus.InvalidLicensePLink:
                    case TeleaudiologyStatus.UnknownState:
                    case TeleaudiologyStatus.NotInSetting:
                        IsTeleaudiologyAvailable = false;
                        break;
                    // Example: signed in, status Connected, CanPerformLiveAssist true and the
                    // teleaudiology region loaded gives available true; if that region is still
                    // loading, availability is false.
                    default:
                        IsTeleaudiologyAvailable = _SessionHandler.CanPerformLiveAssist() && !IsSidebarOpenedTeleAudiologyRegionLoading;
                        break;
                }

                // CanPerformLiveAssist is called again for this log line, so the logged value
                // comes from a separate call.
                CyveZoLogger.Instance.Log($"Sidebar.UpdateTeleaudiologyStatus Session.TeleaudiologyStatus: {teleaudiologyStatus}; CanPerformLiveAssist: {_SessionHandler.CanPerformLiveAssist()}; IsSidebarOpenedTeleAudiologyRegionLoading: {IsSidebarOpenedTeleAudiologyRegionLoading}", XPlatform.Logging.Interfaces.Category.Debug);

                // Code changes for Firmware_SecurityUpdates Story starts here.
                IsCloudMajorFirmwareVersionSupported = _SessionHandler?.IsCloudMajorFirmwareVersionSupported() ?? false;
                // The tooltip is refreshed only when the firmware is unsupported; when supported,
                // it keeps its previous text.
                if (IsCloudMajorFirmwareVersionSupported == false)
                {
                    SetCloudMajorFirmwareVersionNotSupportedTooltip();
                }

                // Enabled needs all three conditions. Example: available and Connected but
                // unsupported firmware gives false, and the tooltip set above explains why.
                IsTeleaudiologyEnabled = IsTeleaudiologyAvailable && teleaudiologyStatus == TeleaudiologyStatus.Connected && IsCloudMajorFirmwareVersionSupported;
                // Code changes for Firmware_SecurityUpdates Story ends here.
            }

            CyveZoLogger.Instance.Log($"Sidebar.UpdateTeleaudiologyStatus IsTeleaudiologyAvailable: {IsTeleaudiologyAvailable}; IsTeleaudiologyEnabled: {IsTeleaudiologyEnabled}", XPlatform.Logging.Interfaces.Category.Debug);
        }

        // Re-designed tooltip for Firmware compatibility
        private void SetCloudMajorFirmwareVersionNotSupportedTooltip()
        {
            // Reduces the unsupported side to a single EarSide for the lookups below. A binaural
            // result is queried as Binaural, and any side that is neither monaural nor
            // binaural leaves the tooltip untouched.
            var unsupportedSide = _SessionHandler.GetCloudMajorFirmwareVersionNotSupportedSide();
            var monoUnsupportedSide = EarSide.None; // Initial value
            if (unsupportedSide.IsMonaural())
            {
                monoUnsupportedSide = unsupportedSide;
            }
            else if (unsupportedSide.IsBinaural())
            {
                monoUnsupportedSide = EarSide.Both;
            }

            // If the side is neither monaural nor binaural, the tooltip keeps its previous value.
            if (monoUnsupportedSide != EarSide.None)
            {
                Version cloudMajorFirmwareVersionNotSupported = _SessionHandler.GetCloudHIFirmwareVersion(monoUnsupportedSide);
                Version deviceMajorFirmwareVersionNotSupported = _SessionHandler.GetDeviceFirmwareVersion(monoUnsupportedSide);
                // The localized format string gets the device version as its first argument and
                // the cloud version as its second.
                CloudMajorFirmwareVersionNotSupportedToolTip = GetString(GetString(RuntimeStrings.CloudMajorFirmwareVersionNotSupportedInfo), deviceMajorFirmwareVersionNotSupported, cloudMajorFirmwareVersionNotSupported);
            }
        }

        #endregion

        #region Local Methods

        /// <summary>
        /// Without an aggregator no events are subscribed, and status then changes only through
        /// Initialize and the teleaudiology region loading.
        /// </summary>
        private void SubscribeToEvents()
        {
            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<TeleaudiologySessionEvent>().Subscribe(OnTeleaudiologySession);
                _EventAggregator.GetEvent<UserSignedInEvent>().Subscribe(OnUserSignedIn);
                _EventAggregator.GetEvent<UserSignedOutEvent>().Subscribe(OnUserSignedOut);
                _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(OnConnectionStatusChanged);
                _EventAggregator.GetEvent<TeleaudiologyStatusChangedEvent>().Subscribe(OnTeleaudiologyStatusChanged);
                _EventAggregator.GetEvent<ProductActivatedEvent>().Subscribe(OnProductActivated);

                _EventAggregator.GetEvent<HostLoadCompletedEvent>().Subscribe(HandleHostLoadCompleted);
            }
        }

        /// <summary>
        /// This list has to match SubscribeToEvents handler for handler so that Dispose leaves no
        /// subscription behind.
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<TeleaudiologySessionEvent>().Unsubscribe(OnTeleaudiologySession);
                _EventAggregator.GetEvent<UserSignedInEvent>().Unsubscribe(OnUserSignedIn);
                _EventAggregator.GetEvent<UserSignedOutEvent>().Unsubscribe(OnUserSignedOut);
                _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(OnConnectionStatusChanged);
                _EventAggregator.GetEvent<TeleaudiologyStatusChangedEvent>().Unsubscribe(OnTeleaudiologyStatusChanged);
                _EventAggregator.GetEvent<ProductActivatedEvent>().Unsubscribe(OnProductActivated);

                _EventAggregator.GetEvent<HostLoadCompletedEvent>().Unsubscribe(HandleHostLoadCompleted);
            }
        }

        private void OnTeleaudiologyStatusChanged(TeleaudiologyStatus arg)
        {
            UpdateTeleaudiologyStatus();
        }

        /// <summary>
        /// Activation can change both the teleaudiology state and GPS visibility, so both are
        /// recomputed.
        /// </summary>
        private void OnProductActivated(EventArgs<EarSide> obj)
        {
            UpdateTeleaudiologyStatus();
            UpdateGpsState();
        }

        private void HandleHostLoadCompleted(EventArgs obj)
        {
            UpdateTeleaudiologyStatus();
        }

        private void OnConnectionStatusChanged(EarSide side)
        {
            UpdateTeleaudiologyStatus();
        }

        /// <summary>
        /// Only a true payload triggers a refresh; sign-out is handled by OnUserSignedOut.
        /// </summary>
        private void OnUserSignedIn(bool isSignedIn)
        {
            if (isSignedIn)
            {
                UpdateTeleaudiologyStatus();
            }
        }

        private void OnUserSignedOut(bool obj)
        {
            UpdateTeleaudiologyStatus();
        }

        /// <summary>
        /// A null view model is ignored and IsEnabled keeps its current value.
        /// </summary>
        private void OnTeleaudiologySession(ITeleAudiologyViewModel arg)
        {
            if (arg != null)
            {
                TeleaudiologySessionInProgress = _SessionHandler?.IsTAInSession ?? false;

                if (TeleaudiologySessionInProgress)
                {
                    // With no active product side the sidebar is disabled right away, and the
                    // connected side is never queried.
                    var activeSide = _SessionHandler.GetActiveProductSide();

                    if (activeSide == EarSide.None)
                    {
                        IsEnabled = false;
                        return;
                    }

                    var connectedSide = _SessionHandler.GetConnectedSide();

                    // Specify when the sidebar on tele-audiology page is enabled
                    switch (arg.WeblinkStatus)
                    {
                        // Monaural session
                        case WeblinkStatus.Connected:
                            // In a monaural session the sidebar is usable only when its side
                            // reports as connected.
                            IsEnabled = connectedSide != EarSide.None;
                            break;

                        // Binaural session
                        case WeblinkStatus.ConnectedBothClient:
                            // Example: active Left with connected Left enables the sidebar; active
                            // Left with connected Both disables it, because the values differ.
                            IsEnabled = activeSide == connectedSide;
                            break;

                        // This is to make sure Sidebar is greyed out in every scenario except the two cases above
                        default:
                            IsEnabled = false;
                            break;
                    }
                }
                else
                {
                    // Outside a session the sidebar is always enabled.
                    IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Region names that match none of the four constants are ignored.
        /// </summary>
        private void OnRegionLoaded(string region)
        {
            if (region == SidebarRegionNames.SidebarOpenedPatientInfoRegion)
            {
                IsSidebarOpenedPatientInfoRegionLoading = false;
            }
            else if (region == SidebarRegionNames.SidebarOpenedTeleAudiologyRegion)
            {
                IsSidebarOpenedTeleAudiologyRegionLoading = false;
                // Availability depends on this loading flag, so the status is recomputed once the
                // teleaudiology region is ready.
                UpdateTeleaudiologyStatus();
            }
            else if (region == SidebarRegionNames.SidebarOpenedMediaPlayerRegion)
            {
                IsSidebarOpenedMediaPlayerRegionLoading = false;
            }
            else if (region == SidebarRegionNames.SidebarOpenedGpsRegion)
            {
                IsSidebarOpenedGpsRegionLoading = false;
            }
        }

        private void OnRegionLoadedCompleted()
        {
            // Clears both base loading flags together when the container reports that all regions
            // are done.
            IsLoading = IsLoadingAsync = false;
        }

        private void UpdateGpsState()
        {
            // Sets visibility false unconditionally, so the GPS region stays hidden after
            // construction and after each product activation.
            IsSidebarOpenedGpsRegionVisible = false;
        }

        #endregion

        #region IDisposable

        public override void Dispose()
        {
            // Handlers are removed before base disposal so no event reaches a disposed view model.
            UnsubscribeFromEvents();
            base.Dispose();
        }

        #endregion

        #region Interface Implementation IRegionsContainerLoaded

        /// <summary>
        /// Created empty in the constructor; this class never adds entries to it.
        /// </summary>
        public IDictionary<string, bool> RegionsLoaded { get; }

        /// <summary>
        /// Called by the region container with a region name and routed to OnRegionLoaded.
        /// </summary>
        public Action<string> RegionLoaded { get; }

        public Action RegionLoadedCompleted { get; }
        #endregion

        #region RuntimeStrings
        /// <summary>
        /// String keys handed to AddStrings in Initialize; the first key is the one looked up as
        /// the tooltip format.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string CloudMajorFirmwareVersionNotSupportedInfo = "10751";

            public const string CurrentFirmwareVersion = "10748";
            public const string NewFirmwareVersion = "10747";
        }
        #endregion
    }
}
