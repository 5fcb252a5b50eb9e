/*
 * Builds the selectable list of communication devices and keeps it in step with the connection
 * handler's selected device. Initialize subscribes to event-aggregator events and fills the combo
 * box, and Dispose unsubscribes and empties it. Normally the list holds the regular devices, with
 * the fitting dongle included only when a preference allows it, and the selection follows the
 * handler's current device. While a teleaudiology session runs, the list is replaced by a single
 * WebLink item, and the earlier device is stored on the handler so it can be restored when the
 * session ends. The list's enabled state is refreshed from the handler's connection state on
 * connection, product-cleared and remote-channel events.
 */
using System;
using System.Linq;
using System.Reflection;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UICommon.Interfaces;
using CyveZo.Fuse3.Automation.Connection;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Extensions;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;



namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class CommunicationInterfaceViewModel : CyveZo.Fuse3.Presentation.BaseViewModel, ICommunicationInterfaceViewModel, INavigationAware
    {
        private readonly IBindableFactory _BindableFactory;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPIHostHandler _HostHandler;
        private readonly IEventAggregator _EventAggregator;
        private readonly CyveZo.Fuse2.ContextClient.ISystemStateService _SystemStateService;
        private readonly IPreferenceService _PreferenceService;
        /// <summary>
        /// Set when the list has been switched to WebLink, either at startup during a TA session or
        /// on a session event. It stops a second switch while the session runs and tells a
        /// session-end event whether the regular devices must be restored.
        /// </summary>
        private bool _IsLiveAssistanceStarted;

        public IBindableSimpleComboBoxViewModel<CommunicationDeviceTypes> CommunicationInterfaces { get; }

        /// <summary>
        /// Kept separate from CommunicationInterfaces.IsEnabled and driven by navigation parameters
        /// and search-for-HI events, so either can block selection independently of the connection
        /// state.
        /// </summary>
        public bool CanSelectCommunicationDevice
        {
            get { return _CanSelectCommunicationDevice; }
            set { SetProperty(ref _CanSelectCommunicationDevice, value); }
        }

        private bool _CanSelectCommunicationDevice = true;

        public CommunicationInterfaceViewModel(IStringServiceViewModel stringServiceViewModel,
            IBindableFactory bindableFactory,
            IFittingAPIConnectionHandler connectionHandler,
            IEventAggregator eventAggregator,
            IFittingAPISessionPropertiesHandler sessionHandler, 
            IFittingAPIHostHandler hostHandler,
            CyveZo.Fuse2.ContextClient.ISystemStateService systemStateService,
            IPreferenceService preferenceService) : base(stringServiceViewModel)
        {
            _BindableFactory = bindableFactory;
            _ConnectionHandler = connectionHandler;
            _EventAggregator = eventAggregator;
            _SessionHandler = sessionHandler;
            _HostHandler = hostHandler;
            _SystemStateService = systemStateService;
            _PreferenceService = preferenceService;
            // The combo box is created here so the property is never null, but items are added
            // only in Initialize.
            CommunicationInterfaces = _BindableFactory.CreateBindableSimpleComboBoxViewModel<CommunicationDeviceTypes>();
        }

        public override void Initialize()
        {
            base.Initialize();
            SubscribeToEvents();
            // Strings must be registered before the list is filled, because CommunicationDevice
            // resolves each display text through GetString with these ids.
            AddStrings(typeof(RuntimeStrings));
            InitializeCommunicationInterfaces();
        }
        
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            UnsubscribeFromEvents();
            CommunicationInterfaces.ItemsSource.Clear();
            // IsInitialized is cleared so the instance no longer reports itself as initialized
            // after disposal.
            IsInitialized = false;
        }

        private void SubscribeToEvents()
        {
            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(OnConnectionStatusChanged);
            _EventAggregator.GetEvent<ProductClearedEvent>().Subscribe(OnProductCleared);
            _EventAggregator.GetEvent<TeleaudiologySessionEvent>().Subscribe(OnTeleaudiologySession);
            _EventAggregator.GetEvent<RemoteChannelStatusChangedEvent>().Subscribe(RemoteChannelStatusChanged);
            _EventAggregator.GetEvent<SearchForHiEvent>().Subscribe(SearchForHiHandler);
        }

        private void UnsubscribeFromEvents()
        {
            // Each Unsubscribe passes the same method group that SubscribeToEvents registered, so
            // the matching subscription is removed.
            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(OnConnectionStatusChanged);
            _EventAggregator.GetEvent<ProductClearedEvent>().Unsubscribe(OnProductCleared);
            _EventAggregator.GetEvent<TeleaudiologySessionEvent>().Unsubscribe(OnTeleaudiologySession);
            _EventAggregator.GetEvent<RemoteChannelStatusChangedEvent>().Unsubscribe(RemoteChannelStatusChanged);
            _EventAggregator.GetEvent<SearchForHiEvent>().Unsubscribe(SearchForHiHandler);
        }

        private void InitializeCommunicationInterfaces()
        {
            CommunicationInterfaces.AutomationId = ConnectionAutomationIds.CommunicationInterfaceItems;

            AddCommunicationInterfaces();

            // The command can always execute, and its analytics parameter is the selected item's
            // automation id, or null when nothing is selected.
            CommunicationInterfaces.SelectionChangedCommand = new AnalyticsDelegateCommand(
                executeMethod: OnCommunicationDeviceSelected,
                canExecuteMethod: () => true,
                automationId: CommunicationInterfaces.AutomationId,
                category: Category.UserInteraction,
                parametersFunction: AnalyticsExtensions.CreateParametersFunction(() => CommunicationInterfaces.SelectedItem?.AutomationId));

            // The list is disabled while the handler reports a connection, so the device cannot be
            // changed under an open connection.
            CommunicationInterfaces.IsEnabled = !_ConnectionHandler.IsConnected;
        }

        /// <summary>
        ///     Add communication devices to the selectable items in the communication interface list
        /// </summary>
        private void AddCommunicationInterfaces()
        {
            // A null session handler counts as no TA session. During a session the regular devices
            // are skipped entirely and the list gets only the WebLink item.
            var isTAInSessionMode = _SessionHandler?.IsTAInSession ?? false;
            if (isTAInSessionMode)
            {
                _IsLiveAssistanceStarted = true;
                SetCommunicationDeviceToWebLink();
                return;
            }

            // The dongle is added first and only when this preference is true. Order matters,
            // because the selection fallback picks the first item.
            var showNoahlinkWireless = _PreferenceService.GetValue<bool>("ShowNoahlinkWireless");
            
            if (showNoahlinkWireless)
            {
                CommunicationInterfaces.AddItem(CommunicationDevice(CommunicationDeviceTypes.FittingDongle, RuntimeStrings.FittingDongle));
            }
            CommunicationInterfaces.AddItem(CommunicationDevice(CommunicationDeviceTypes.SpeedLink, RuntimeStrings.SpeedLink));
            CommunicationInterfaces.AddItem(CommunicationDevice(CommunicationDeviceTypes.Hipro, RuntimeStrings.Hipro2));
            CommunicationInterfaces.AddItem(CommunicationDevice(CommunicationDeviceTypes.NoahLink,RuntimeStrings.NoahLink));

            SetDefaultCommunicationDeviceSelection();
        }

        /// <summary>
        /// Content holds the enum used to match against the handler's current device,
        /// DisplayContent holds the localized text, and the automation id is derived from the
        /// enum's name.
        /// </summary>
        private IBindableContentControlViewModel<CommunicationDeviceTypes> CommunicationDevice(CommunicationDeviceTypes communicationDevice, string stringId)
        {
            var communicationInterface = _BindableFactory.CreateBindableContentControlViewModel<CommunicationDeviceTypes>();
            communicationInterface.Content = communicationDevice;
            communicationInterface.DisplayContent = GetString(stringId);
            communicationInterface.AutomationId = ConnectionAutomationIds.GetCommunicationInterfaceItemsAutomationIds(communicationDevice.ToString());
            return communicationInterface;
        }

        private void SetDefaultCommunicationDeviceSelection()
        {
            var timestampHostData = _HostHandler?.TimestampHostData;
            // Host data counts as missing when the timestamp is absent or converts to zero.
            var noHostDataAvailable = !timestampHostData.HasValue || timestampHostData.Value.ToUInt32() == 0;
            
            // Only when disconnected, and with no host data or no device set, is the current
            // device reloaded from preferences. Otherwise the handler's current device is kept as
            // it is.
            if (!_ConnectionHandler.IsConnected)
            {
                if (noHostDataAvailable || _ConnectionHandler.CurrentCommunicationDevice == CommunicationDeviceTypes.NotSet)
                {
                    _ConnectionHandler?.SetCommunicationDeviceFromPreference();
                }
            }

            CommunicationInterfaces.SelectedItem = CommunicationInterfaces.ItemsSource.FirstOrDefault(x => x.Content == _ConnectionHandler.CurrentCommunicationDevice); 

            // Example: if the preference hides the dongle but the current device is FittingDongle,
            // nothing matches, so SpeedLink is selected and a warning is logged.
            if (CommunicationInterfaces.SelectedItem == null)
            {
                CommunicationInterfaces.SelectedItem = CommunicationInterfaces.ItemsSource.FirstOrDefault();

                CyveZoLogger.Instance.Log($"Could not find communication device in the list {_ConnectionHandler.CurrentCommunicationDevice}. " +
                                           $"Setting to first available {CommunicationInterfaces.SelectedItem?.Content ?? CommunicationDeviceTypes.NotSet}.",
                                            Category.Warning);
            }

            // The final selection is pushed back to the handler, so the handler and the list agree
            // even after the fallback.
            _ConnectionHandler.SetSelectedCommunicationDevice(CommunicationInterfaces.SelectedItem.Content);
        }

        private bool ShouldDefaultToWirelessCommunicationDevice()
        {
            bool isWirelessAndInSession =
                _SystemStateService.IsInFittingSession
                && (CommunicationInterfaces?.ItemsSource?.Count ?? 0) > 1
                && _SessionHandler.HasValidFittedProduct()
                && _SessionHandler.IsWirelessSupported
                && _SessionHandler.IsRechargeableSupported
                && !_ConnectionHandler.IsConnected;

            return isWirelessAndInSession;
        }

        private void OnCommunicationDeviceSelected()
        {
            // A selection that equals the handler's current device is not forwarded. This covers
            // programmatic selections already set by SetDefaultCommunicationDeviceSelection.
            if (IsCommunicationDeviceSelectionValid())
            {
                _ConnectionHandler.SetSelectedCommunicationDevice(CommunicationInterfaces.SelectedItem.Content);
            }
        }
        
        private bool IsCommunicationDeviceSelectionValid()
        {
            return CommunicationInterfaces?.SelectedItem is not null && CommunicationInterfaces.SelectedItem.Content != _ConnectionHandler.CurrentCommunicationDevice;
        }

        /// <summary>
        /// Null events are ignored. Session start switches to WebLink only once, and session end
        /// restores the regular list only if this instance made the switch.
        /// </summary>
        private void OnTeleaudiologySession(ITeleAudiologyViewModel e)
        {
            if (e != null)
            {
                if (e.IsSessionInProgress)
                {
                    if (!_IsLiveAssistanceStarted)
                    {
                        _IsLiveAssistanceStarted = true;
                        SetCommunicationDeviceToWebLink();
                    }
                }
                else if (_IsLiveAssistanceStarted)
                {
                    _IsLiveAssistanceStarted = false;
                    SetCommunicationDevicesToRegular();
                }
            }
        }

        /// <summary>
        ///     When Live assistance is closed, COM interface will be reset to former value to re-enable previous COM devices.
        /// </summary>
        private void SetCommunicationDevicesToRegular()
        {
            // The previous device is restored from the handler, or from preferences if none was
            // remembered, before the list is rebuilt. AddCommunicationInterfaces then re-runs the
            // default selection against that device. If the session handler still reports a TA
            // session, AddCommunicationInterfaces switches back to WebLink.
            CommunicationInterfaces.ItemsSource.Clear();
            if (_ConnectionHandler.CommunicationDeviceBeforeWeblink != null)
            {
                _ConnectionHandler.SetSelectedCommunicationDevice(
                    (CommunicationDeviceTypes)_ConnectionHandler.CommunicationDeviceBeforeWeblink);
            }
            else
            {
                _ConnectionHandler.SetCommunicationDeviceFromPreference();
            }

            // The remembered device is cleared so a later session starts from the device current
            // at that time.
            _ConnectionHandler.CommunicationDeviceBeforeWeblink = null;
            AddCommunicationInterfaces();
        }

        private void SetCommunicationDeviceToWebLink()
        {
            // The previous device is saved only when the current one is not already WebLink, so a
            // repeated switch cannot overwrite the saved device with WebLink itself.
            if (_ConnectionHandler.CurrentCommunicationDevice != CommunicationDeviceTypes.WebLink)
            {
                _ConnectionHandler.CommunicationDeviceBeforeWeblink =
                    _ConnectionHandler.CurrentCommunicationDevice;
            }
            
            CommunicationInterfaces.ItemsSource.Clear();
            CommunicationInterfaces.AddItem(
                CommunicationDevice(CommunicationDeviceTypes.WebLink, RuntimeStrings.WebLink));
            _ConnectionHandler.SetSelectedCommunicationDevice(CommunicationDeviceTypes.WebLink);
            // The only item is WebLink, so it ends up selected in every case. If the preference
            // reload replaced the current device, the fallback path selects WebLink and logs a
            // warning.
            SetDefaultCommunicationDeviceSelection();
        }

        private void OnProductCleared(EventArgs<EarSide> e)
        {
            CommunicationInterfaces.IsEnabled = !_ConnectionHandler.IsConnected;
        }

        private void OnConnectionStatusChanged(EarSide e)
        {
            CommunicationInterfaces.IsEnabled = !_ConnectionHandler.IsConnected;
        }

        private void RemoteChannelStatusChanged(RemoteChannelStatus status)
        {
            // The enabled state is refreshed only once the remote channel reports Initialized, and
            // other statuses leave it unchanged.
            if (status == RemoteChannelStatus.Initialized)
            {
                CommunicationInterfaces.IsEnabled = !_ConnectionHandler.IsConnected;
            }
        }

        private void SearchForHiHandler(bool searchingForHi)
        {
            // Selection is allowed only while no hearing-instrument search runs, no TA session is
            // active and no connection is open.
            CanSelectCommunicationDevice = !searchingForHi && !_SessionHandler.IsTAInSession && !_ConnectionHandler.IsConnected;
        }
        
        
        #region OnNavigated

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            NavigationParameters parameters = navigationContext.Parameters;

            // If disableCommunicationSelection is true, then we should disable communication selection
            parameters.TryGetValue("disableCommunicationSelection", out bool disableCommunicationSelection);

            CanSelectCommunicationDevice = !disableCommunicationSelection;
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true makes Prism reuse this existing instance for every navigation request
            // to its view.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        #endregion
        
        /// <summary>
        /// String ids passed to GetString and registered through AddStrings in Initialize.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string FittingDongle = "9022";

            public const string Hipro2 = "828";

            public const string NoahLink = "829";

            public const string SpeedLink = "830";

            public const string WebLink = "10337";
            public const string Info = "9769";
        }
    }
}
