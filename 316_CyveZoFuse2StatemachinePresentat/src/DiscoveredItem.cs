/*
 * Holds the list-entry state for one discovered device. It wraps an IDeviceInformation object and
 * tracks the current and fitted ear side, a single current error, beep availability, the
 * side-choice buttons and push-button selection. SetDeviceInformation subscribes to the device's
 * events and seeds the sides. InitializeAsync then loads strings, reads the push-to-select
 * preference and builds side buttons, so device information must be set first. Each device event
 * re-evaluates one error and then recomputes CanBeep. Side choices from the buttons,
 * AssignToDefaultSide and button pushes all go to the one callback stored by
 * SetSideSelectionAction.
 */
using DRANOZA.Fitting.Preferences;
using Prism.Commands;
using Prism.Events;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveZo.Fuse3.Automation.Connection;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse3.Dispatch.Interfaces;


namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    public class DiscoveredItem : DiscoveredListItem
    {
        #region Fields

        /// <summary>
        /// Read only inside InitializeAsync, for the "PushToSelect" preference.
        /// </summary>
        private readonly IPreferenceService _PreferenceService;

        private bool _CanSelectSide = true;

        /// <summary>
        /// Starts true but is overwritten in InitializeAsync, and again whenever EvaluateCanBeep
        /// runs while beeping is available.
        /// </summary>
        private bool _CanBeep = true;

        /// <summary>
        /// Starts true; InitializeAsync sets it false when a session is active, and nothing else in
        /// this class changes it.
        /// </summary>
        private bool _IsBeepAvailable = true;

        private IBindableButtonViewModel<ObjectName> _LeftSideOption;

        private IBindableButtonViewModel<ObjectName> _RightSideOption;

        private readonly IEventAggregator _EventAggregator;

        /// <summary>
        /// Cached once in InitializeAsync, so OnButtonPushed does not see later preference changes
        /// unless the item is initialized again.
        /// </summary>
        private bool _IsPushToSelectEnabled;

        /// <summary>
        /// Side is the side the item currently offers for selection; SetSide and SetupSideOptions
        /// change it, while FittedSide changes only in SetDeviceInformation.
        /// </summary>
        private EarSide _Side;

        private EarSide _FittedSide;

        private bool _IndicateFittedSide;

        private MaterialSnackbarItem _MaterialSnackbarItem;

        /// <summary>
        /// Only one error is kept at a time; SetDiscoveredItemError replaces whatever error was
        /// there before.
        /// </summary>
        private DiscoveredItemError _DiscoveredItemError;

        /// <summary>
        /// Becomes true only through SetPairedItem and is never reset in this class.
        /// </summary>
        private bool _IsPaired;

        /// <summary>
        /// Receives every side selection: button commands, AssignToDefaultSide and accepted button
        /// pushes; when null, those requests do nothing.
        /// </summary>
        private Action<DiscoveredItem, EarSide> _SideSelectedAction;
        #endregion

        #region CTOR
        public DiscoveredItem( IStringServiceManager stringService, IFittingAPIConnectionHandler connectionHandler, IFittingAPISessionPropertiesHandler sessionHandler, IStatemachinePresentationFactory presentationFactory, IEventAggregator eventAggregator,
            IPreferenceService preferenceService) : base(stringService)
        {
            _EventAggregator = eventAggregator;
            ConnectionHandler = connectionHandler;
            SessionHandler = sessionHandler;
            PresentationFactory = presentationFactory;
            _PreferenceService = preferenceService;

            // ObservesProperty makes the command re-query CanExecuteBeep whenever any of these
            // three properties raises a change, so toggling CanBeep during a beep disables and
            // re-enables the bound control.
            BeepCommand = new AnalyticsDelegateCommand(() => OnBeepRequested().Await(), CanExecuteBeep, WirelessAutomationIds.BeepAction)
                                                       .ObservesProperty(() => DiscoveredItemError)
                                                       .ObservesProperty(() => CanBeep)
                                                       .ObservesProperty(() => IsBeepAvailable);

            // SideOptions stays null when no factory is passed.
            this.SideOptions = presentationFactory?.CreateItemsControlViewModel<IBindableButtonViewModel<ObjectName>>();
        }
        #endregion

        #region Properties

        protected IFittingAPIConnectionHandler ConnectionHandler { get; private set; }

        protected IFittingAPISessionPropertiesHandler SessionHandler { get; private set; }

        protected IStatemachinePresentationFactory PresentationFactory { get; private set; }

        /// <summary>
        /// Optional gate that CanSelectDeviceOnButtonPush calls with the current Side; when null,
        /// pushes that pass the device-state check are accepted.
        /// </summary>
        public Func<EarSide, bool> IsPushToSelectAllowed { get; set; }

        /// <summary>
        /// Raised from EvaluateUnpairingRequiredError only while the device reports
        /// IsPhonePairedNotConnectible; nothing is raised when that flag clears.
        /// </summary>
        public event Action<DiscoveredItem> OnIphonePairStatusChanged;

        /// <summary>
        /// Raised after SetDiscoveredItemError stores an error and after ClearError removes the
        /// matching one.
        /// </summary>
        public event Action ErrorStateChanged;

        public IBindableItemsControlViewModel<IBindableButtonViewModel<ObjectName>> SideOptions { get; }

        public EarSide Side
        {
            get { return _Side; }
            protected set { SetProperty(ref _Side, value); }
        }

        public EarSide FittedSide
        {
            get { return _FittedSide; }
            protected set { SetProperty(ref _FittedSide, value); }
        }

        public IProduct Product { get; set; }

        public IDeviceInformation DeviceInformation { get; private set; }

        public bool IsAssigned { get; set; }

        public bool CanSelectSide
        {
            get { return _CanSelectSide; }
            set { SetProperty(ref _CanSelectSide, value); }
        }

        public bool IndicateFittedSide
        {
            get { return _IndicateFittedSide; }
            set { SetProperty(ref _IndicateFittedSide, value); }
        }

        public MaterialSnackbarItem MaterialSnackbarItem
        {
            get { return _MaterialSnackbarItem; }
            set { SetProperty(ref _MaterialSnackbarItem, value); }
        }

        public DiscoveredItemError DiscoveredItemError
        {
            get { return _DiscoveredItemError; }
            set { SetProperty(ref _DiscoveredItemError, value); }
        }

        /// <summary>
        /// Set one way by SetPairedItem; the other item is not linked back here.
        /// </summary>
        public DiscoveredItem PairedItem { get; private set; }

        public ICommand BeepCommand { get; private set; }

        public IDetectableReceiverViewModel DetectableReceiverViewModel { get; set; }

        public IHearingInstrumentViewModel HearingInstrumentViewModel { get; set; }

        public IObjectItemsViewModel HearingInstrumentDetailsViewModel { get; set; }

        public bool IsPaired
        {
            get { return _IsPaired; }
            private set { SetProperty(ref _IsPaired, value); }
        }

        public bool CanBeep
        {
            get { return _CanBeep; }
            set { SetProperty(ref _CanBeep, value); }
        }

        public bool IsBeepAvailable
        {
            get { return _IsBeepAvailable; }
            set { SetProperty(ref _IsBeepAvailable, value); }
        }

        /// <summary>
        /// False when no Product is set.
        /// </summary>
        public bool IsPushToSelectSupported => Product?.IsPushToSelectSupported ?? false;

        /// <summary>
        /// Any side other than Left, including None, yields the Right string; for example, Side =
        /// None gives the Right text.
        /// </summary>
        public ObjectName OriginalSideName => GetString(Side == EarSide.Left ? RuntimeStrings.Left : RuntimeStrings.Right);

        /// <summary>
        /// When this returns true, a button push is still recorded for analytics, but the
        /// side-selection callback is skipped.
        /// </summary>
        public Func<bool> IsPushSelectionIntercepted { get; set; }

        #endregion

        #region helpers

        /// <summary>
        /// String ids that GetString resolves after InitializeAsync registers this class through
        /// AddStrings.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string SelectDevice = "8967";
            public const string Beep = "7627";
            public const string Right = "7618";
            public const string Left = "7619";
            public const string BothEars = "7568";
            public const string RightEar = "7569";
            public const string LeftEar = "7570";
            public const string RebootTooltip = "9733";
            public const string RebootMessage = "9734";
            public const string RebootMessageForRechargable = "9961";
            public const string RebootTooltipForRechargable = "9962";
            public const string MobileDevicePairedTooltip = "9699";
            public const string MobileDevicePairedMessage = "9700";
            public const string DeviceChargingMessage = "9898";
            public const string AssignLeft = "10817";
            public const string AssignRight = "10818";
        }
        #endregion

        public override string ToString()
        {
            return $" {Product} s/n: {DeviceInformation?.SerialNumber}";
        }

        /// <summary>
        /// True only when each device's OtherNetworkAddress names the other's NetworkAddress. For
        /// example, with this A/other B and the argument B/other A, the result is true. A null
        /// argument gives false, as does an empty argument NetworkAddress or an empty own
        /// OtherNetworkAddress.
        /// </summary>
        public bool IsPairTo(IDeviceInformation deviceInformation)
        {
            bool isPaired = false;
            if (deviceInformation != null)
            {
                // cache the check for if the other device has BLE network address set
                var otherDeviceHasBleNetworkAddress = !String.IsNullOrEmpty(deviceInformation.NetworkAddress) && !string.IsNullOrEmpty(this.DeviceInformation.OtherNetworkAddress);
                // if both devies have the other devices network address set
                // the one pointing to other device as other network address should point to the other device as network address
                isPaired = otherDeviceHasBleNetworkAddress 
                           && (deviceInformation.NetworkAddress == this.DeviceInformation.OtherNetworkAddress && this.DeviceInformation.NetworkAddress == deviceInformation.OtherNetworkAddress);
            }
            return isPaired;
        }

        /// <summary>
        /// Replaces any earlier callback; passing null turns off all side-selection requests.
        /// </summary>
        public void SetSideSelectionAction(Action<DiscoveredItem, EarSide> onSideSelected)
        {
            _SideSelectedAction = onSideSelected;
        }

        public virtual void UseOriginalSide()
        {
            // A device that is paired to a phone but not connectible gets EarSide.None instead of
            // its reported connected side.
            EarSide originalSide = DeviceInformation.IsPhonePairedNotConnectible ? EarSide.None : DeviceInformation.ConnectedSide;
            SetSide(originalSide);
        }

        /// <summary>
        /// Changes only Side; FittedSide keeps the value taken from the device information.
        /// </summary>
        public virtual void SetSide(EarSide side)
        {
            Side = side;
        }

        public bool HasCriticalErrors()
        {
            // False when there is no current error.
            return DiscoveredItemError?.IsCritical ?? false;
        }

        /// <summary>
        /// Detaches from the previous device first, so its events stop reaching this item. Passing
        /// null only detaches, and both Side and FittedSide are reset to the new device's connected
        /// side.
        /// </summary>
        public virtual void SetDeviceInformation(IDeviceInformation deviceInformation)
        {
            if (DeviceInformation != null)
            {
                UnsubscribeFromDeviceInformationEvents();
            }

            DeviceInformation = deviceInformation;

            if (DeviceInformation != null)
            {
                DeviceInformation.ChargingStatusChanged += OnChargingStatusChanged;
                DeviceInformation.PhonePairingStatusChanged += OnPhonePairingStatusChanged;
                DeviceInformation.BootStatusChanged += OnBootStatusChanged;
                DeviceInformation.ButtonPushed += OnButtonPushed;

                Side = FittedSide = DeviceInformation.ConnectedSide;
            }
        }

        /// <summary>
        /// Must remove exactly the four handlers that SetDeviceInformation adds; a handler left
        /// attached would keep the device object calling into this item.
        /// </summary>
        protected virtual void UnsubscribeFromDeviceInformationEvents()
        {
            DeviceInformation.ChargingStatusChanged -= OnChargingStatusChanged;
            DeviceInformation.PhonePairingStatusChanged -= OnPhonePairingStatusChanged;
            DeviceInformation.BootStatusChanged -= OnBootStatusChanged;
            DeviceInformation.ButtonPushed -= OnButtonPushed;
        }

        /// <summary>
        /// Does not call SetPairedItem on the other item; each side must be set separately.
        /// </summary>
        public void SetPairedItem(DiscoveredItem pairedItem)
        {
            PairedItem = pairedItem;
            IsPaired = true;
        }

        /// <summary>
        /// CanBeep is recomputed only after all error checks finish, so it reflects the final
        /// error.
        /// </summary>
        public async Task EvaluateErrors()
        {
            await CheckErrors();
            EvaluateCanBeep();
        }

        /// <summary>
        /// Order decides which error remains. Boot-required is set first and charging last, so a
        /// device that needs a reboot and is also charging ends with the Charging error. When the
        /// device is not charging, ClearError(Charging) leaves a BootRequired error in place.
        /// </summary>
        protected virtual async Task CheckErrors()
        {
            if (DeviceInformation != null)
            {
                await EvaluateBootRequiredError();
                await EvaluateUnpairingRequiredError();
                await EvaluateDeviceChargingError();
            }
        }

        /// <summary>
        /// The IsInitialized guard makes repeat calls no-ops until Dispose resets the flag;
        /// ConfigureAwait(true) resumes on the captured context before touching bound properties.
        /// </summary>
        public override async Task InitializeAsync()
        {
            if (!IsInitialized)
            {
                await base.InitializeAsync().ConfigureAwait(true);

                AddStrings(typeof(RuntimeStrings));

                Preference pushToSelectPreference = _PreferenceService.GetPreference("PushToSelect");
                // A missing preference counts as enabled; otherwise its stored bool decides.
                _IsPushToSelectEnabled = pushToSelectPreference is null || _PreferenceService.GetValue<bool>("PushToSelect");

                bool sessionHasSetupSideOptions = SessionHandler.IsTAInSession;

                // While a session is active, no side buttons are built here, and SideOptions stays
                // empty.
                if (!sessionHasSetupSideOptions)
                {
                    SetupSideOptions();
                }

                // Beeping is unavailable during a session; CanBeep may still be set below, but
                // CanExecuteBeep and EvaluateCanBeep both require IsBeepAvailable.
                IsBeepAvailable = !SessionHandler.IsTAInSession;

                // The flag connectionHandler.IsCommunicationDeviceWireless.. will be true
                // if you are trying to the fit a wireless instrument wirelessly.
                CanBeep = ConnectionHandler.IsCommunicationDeviceWireless;
            }
        }

        private void EvaluateCanBeep()
        {
            // When beeping is unavailable, CanBeep is left as it is.
            if (IsBeepAvailable)
            {
                CanBeep = !(DiscoveredItemError?.IsCritical ?? false) && ConnectionHandler.IsCommunicationDeviceWireless;
            }
        }

        /// <summary>
        /// Each device event re-evaluates only its own error and hands EvaluateCanBeep to Await, so
        /// the beep state is refreshed after that evaluation.
        /// </summary>
        private void OnBootStatusChanged()
        {
            EvaluateBootRequiredError().Await(EvaluateCanBeep);
        }

        private void OnPhonePairingStatusChanged()
        {
            EvaluateUnpairingRequiredError().Await(EvaluateCanBeep);
        }

        private void OnChargingStatusChanged()
        {
            EvaluateDeviceChargingError().Await(EvaluateCanBeep);
        }

        public override bool Equals(object obj)
        {
            DiscoveredItem deviceItemViewModel = obj as DiscoveredItem;

            // Items compare equal by device serial number alone, so side, error and pairing state
            // are ignored; GetHashCode uses the same key.
            return deviceItemViewModel?.DeviceInformation != null && deviceItemViewModel.DeviceInformation.SerialNumber == DeviceInformation.SerialNumber;
        }

        public override int GetHashCode()
        {
            // Falls back to the base hash when no device information is set.
            return DeviceInformation?.SerialNumber.GetHashCode() ?? base.GetHashCode();
        }

        /// <summary>
        /// CanBeep is cleared for the duration of the beep so the command cannot be run again until
        /// the device call returns. If BeepAsync throws, CanBeep and the in-progress event are still
        /// reset.
        /// </summary>
        private async Task OnBeepRequested()
        {
            CanBeep = false;
            // Subscribers to BeepInProgressEvent receive true here and false in the finally block,
            // so each beep is bracketed even when BeepAsync throws.
            _EventAggregator.GetEvent<BeepInProgressEvent>().Publish(true);
            try
            {
                await ConnectionHandler.BeepAsync(DeviceInformation).ConfigureAwait(true);
            }
            finally
            {
                _EventAggregator.GetEvent<BeepInProgressEvent>().Publish(false);
                CanBeep = true;
            }
        }

        private bool CanExecuteBeep()
        {
            // A critical error blocks beeping even while CanBeep and IsBeepAvailable are both
            // true.
            return CanBeep && IsBeepAvailable && !(DiscoveredItemError?.IsCritical ?? false);
        }

        /// <summary>
        /// Charging sets a critical error with no tooltip. The else branch clears only a Charging
        /// error, so an unrelated current error survives.
        /// </summary>
        private Task EvaluateDeviceChargingError()
        {
            return RunOnUIThread(() =>
            {
                if (DeviceInformation.IsDeviceCharging)
                {
                    SetDiscoveredItemError(DeviceError.Charging, RuntimeStrings.DeviceChargingMessage, true);
                }
                else
                {
                    ClearError(DeviceError.Charging);
                }
            });
        }

        /// <summary>
        /// Sets and clears no error; it only notifies listeners while the device is phone-paired
        /// and not connectible.
        /// </summary>
        private Task EvaluateUnpairingRequiredError()
        {
            return RunOnUIThread(() =>
            {
                if (DeviceInformation.IsPhonePairedNotConnectible)
                {
                    OnIphonePairStatusChanged?.Invoke(this);
                }
            });
        }

        private Task EvaluateBootRequiredError()
        {
            return RunOnUIThread(() =>
            {
                if (DeviceInformation.IsTimedOutNotConnectible)
                {
                    // Rechargeable products get their own message and tooltip ids; Product must be
                    // set before a boot-status change arrives.
                    var message = Product.IsRechargeable ? RuntimeStrings.RebootMessageForRechargable : RuntimeStrings.RebootMessage;
                    var toolTip = Product.IsRechargeable ? RuntimeStrings.RebootTooltipForRechargable : RuntimeStrings.RebootTooltip;
                    SetDiscoveredItemError(DeviceError.BootRequired, message, true, toolTip);
                }
                else
                {
                    ClearError(DeviceError.BootRequired);
                }
            });
        }

        /// <summary>
        /// Resets Side to the device's connected side and builds one button per ear. Each button is
        /// disabled while ConnectionHandler.ConnectedSide already contains that side. The right
        /// button is added before the left.
        /// </summary>
        protected virtual void SetupSideOptions()
        {
            Side = DeviceInformation.ConnectedSide;

            ICommand leftSideCommand = new DelegateCommand<EarSide?>(OnSideSelected, x => !ConnectionHandler.ConnectedSide.ContainsSide(EarSide.Left));
            _LeftSideOption = PresentationFactory.CreateBindableButtonViewModel(leftSideCommand, EarSide.Left, GetString(RuntimeStrings.AssignLeft), EarSide.Left);

            ICommand rightSideCommand = new DelegateCommand<EarSide?>(OnSideSelected, x => !ConnectionHandler.ConnectedSide.ContainsSide(EarSide.Right));
            _RightSideOption = PresentationFactory.CreateBindableButtonViewModel(rightSideCommand, EarSide.Right, GetString(RuntimeStrings.AssignRight), EarSide.Right);

            SideOptions.AddItems(_RightSideOption, _LeftSideOption);
        }

        protected void OnSideSelected(EarSide? selectedSide)
        {
            // A null parameter becomes default(EarSide), the enum's zero value, before reaching
            // the callback.
            _SideSelectedAction?.Invoke(this, selectedSide.GetValueOrDefault());
        }

        public void AssignToDefaultSide()
        {
            // Sends the current Side through the same callback that button choices use.
            _SideSelectedAction?.Invoke(this, Side);
        }

        public void UnAssign()
        {
            IsAssigned = false;
        }

        public void Assign()
        {
            IsAssigned = true;
        }

        protected virtual bool IsCurrentError(DeviceError deviceError)
        {
            // False when there is no current error.
            return DiscoveredItemError?.DeviceError == deviceError;
        }

        protected virtual bool DeviceStateSupportsPushToSelect()
        {
            // If the device is a SRT device show the push to select dialog.
            return Product.IsCustomDevice() && Side.IsMonaural();
        }

        /// <summary>
        /// Builds a new error from string ids resolved through GetString and replaces any current
        /// error of any kind. ErrorStateChanged fires after the property is set, so listeners read
        /// the new value.
        /// </summary>
        protected void SetDiscoveredItemError(DeviceError deviceError, string messageId, bool isCritical, string toolTipId = null, ProgressStates progress = ProgressStates.Error)
        {
            var error = new DiscoveredItemError(deviceError, GetString(messageId)) { ErrorState = progress, IsCritical = isCritical };

            if (!string.IsNullOrEmpty(toolTipId))
            {
                error.ErrorToolTip = GetString(toolTipId);
            }

            DiscoveredItemError = error;
            ErrorStateChanged?.Invoke();
        }

        /// <summary>
        /// Clears only an error of the given kind; for example, ClearError(Charging) does nothing
        /// while BootRequired is current.
        /// </summary>
        protected virtual void ClearError(DeviceError deviceError)
        {
            if (IsCurrentError(deviceError))
            {
                DiscoveredItemError = null;
                ErrorStateChanged?.Invoke();
            }
        }

        /// <summary>
        /// Disposes the base first, then detaches from and disposes the device information, and
        /// drops the error and push-gate delegates. Resetting IsInitialized lets InitializeAsync
        /// run again.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            UnsubscribeFromDeviceInformationEvents();
            DeviceInformation.Dispose();

            ErrorStateChanged = null;
            IsPushToSelectAllowed = null;

            IsInitialized = false;
        }

        /// <summary>
        /// Checks in order: the device-state gate first, then the optional IsPushToSelectAllowed
        /// predicate, and accepts the push if neither rejects it.
        /// </summary>
        private bool CanSelectDeviceOnButtonPush()
        {
            // Checking if device is a srt device then show the side selection view
            if (!DeviceStateSupportsPushToSelect())
            {
                return false;
            }

            // If the device is not supported for push to select or the filtered eardipswitch position is the same as the current position, don't allow the push to select.
            if (IsPushToSelectAllowed != null)
            {
                return IsPushToSelectAllowed(Side);
            }

            // If the above conditions don't satisfy, let the push to select.
            return true;
        }

        private void OnButtonPushed()
        {
            CyveZoLogger.Instance.Log($"PushToSelect:: Event received in UI {nameof(DiscoveredItem)} and Preference {"PushToSelect"} is ${(_IsPushToSelectEnabled ? "On" : "Off")}");

            // With the preference off, a push is only logged and otherwise ignored.
            if (_IsPushToSelectEnabled)
            {
                RunOnUIThread(() =>
                {
                    if (CanSelectDeviceOnButtonPush())
                    {
                        // Analytics are recorded before the interception check, so intercepted
                        // pushes are still counted.
                        AnalyticsDelegateCommand.ExecuteAnalytics(WirelessAutomationIds.PushAction);

                        // The side selection and onboarding view should not be interrupted  and side selection action should not be executed
                        if (IsPushSelectionIntercepted?.Invoke() != true)
                        {
                            _SideSelectedAction?.Invoke(this, Side);
                        }
                    }
                }).Await();
            }
        }
    }
}
