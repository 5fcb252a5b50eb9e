/*
 * Backs a per-ear tap-control settings panel. It loads each ear's accelerometer toggles from one
 * of three sources: the live instrument, a first-fitting default, or the flags stored in the
 * active product's AccelerometerOptions. Changes to the enable, program-change and call toggles
 * are written back to that product. Event-aggregator subscriptions made in the constructor rerun
 * InitTapControlFeature on product, connection and domain-data events, and re-evaluate the
 * session-state flag and the half-connection card states on sign-in, teleaudiology and
 * remote-service events. The per-side reading flags are shared state that stops OnPropertyChanged
 * from writing options back while a side is loading. A DispatcherTimer delays the hover callback,
 * and Dispose must be called to unsubscribe and drop the timer.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using DRANOZA.Fitting.Preferences;
using Prism.Commands;
using Prism.Events;
using CyveZo.Fuse2.BeepsVC.ViewModels.Common;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;

namespace CyveZo.Fuse2.BeepsVC.ViewModels
{
    public class TapControlViewModel : BaseViewModel
    {
        private IEventAggregator _EventAggregator;
        private IPreferenceService _PreferenceService;
        /// <summary>
        /// Supplies the left and right active products whose AccelerometerOptions this class reads
        /// and writes, plus the session-state queries used for the enable flag and the card states.
        /// </summary>
        private IFittingAPISessionPropertiesHandler _Session;
        private IFittingAPIFeaturesHandler _Features;
        private IFittingAPIHostHandler _HostHandler;
        private IFittingAPIConnectionValidation _ConnectionValidation;
        /// <summary>
        /// True while a side's values are being loaded. OnPropertyChanged then skips writing that
        /// side's AccelerometerOptions, so loaded values are not re-encoded and pushed back
        /// mid-load.
        /// </summary>
        private bool _IsReadingLeftSide;
        private bool _IsReadingRightSide;
        /// <summary>
        /// Loaded from the EnableTapControl preference in Initialize, and false until then or when
        /// there is no preference service. It decides whether InitTapControlFeature loads sides or
        /// clears their options.
        /// </summary>
        private bool _IsEnabledInPreference;
        /// <summary>
        /// Side captured by StartMovie and handed to MouseEnter when the hover timer fires.
        /// </summary>
        private EarSide _MovieEarSide;

        /// <summary>
        /// The Allowed properties mirror what the instrument or the stored options permit. The
        /// Enabled properties are the user's toggles that feed SetAccelerometerOptions.
        /// </summary>
        private bool _IsRightTapControlCallAllowed;
        private bool _IsRightTapControlCallEnabled;
        private bool _IsLeftTapControlCallAllowed;
        private bool _IsLeftTapControlCallEnabled;
        private bool _IsRightTapControlProgramChangeAllowed;
        private bool _IsRightTapControlProgramChangeEnabled;
        private bool _IsLeftTapControlProgramChangedAllowed;
        private bool _IsLeftTapControlProgramChangeEnabled;
        /// <summary>
        /// Per-side master switch. Changing it cascades to the call toggle, the
        /// ChangeProgramAndCall flag and the product options in OnPropertyChanged.
        /// </summary>
        private bool _IsRightEnableChecked;
        private bool _IsLeftEnableChecked;
        /// <summary>
        /// Becomes true only after the side's product reports accelerometer support and its values
        /// have been synced.
        /// </summary>
        private bool _IsRightTapControlAvailable;
        private bool _IsLeftTapControlAvailable;
        /// <summary>
        /// Recomputed by EvaluateIsEnableStatus, whose log treats true as tap control being
        /// disabled.
        /// </summary>
        private bool _IsSessionInRFTorRSRorTA;
        private bool _IsLeftEnableEnabled;
        private bool _IsRightEnableEnabled;

        /// <summary>
        /// These mirror each side's enable checkbox and are set both while loading and in
        /// OnPropertyChanged.
        /// </summary>
        private bool _LeftChangeProgramAndCallIsEnabled;
        private bool _RightChangeProgramAndCallIsEnabled;

        /// <summary>
        /// Both are reset to true on each UpdateUIForHalfConnectionMode call. In half-connection
        /// mode the card of the side that is not connected is then turned off.
        /// </summary>
        private bool _LeftMaterialCardIsEnabled;
        private bool _RightMaterialCardIsEnabled;

        public ICommand MouseEnterCommand { get; private set; }
        public ICommand MouseLeaveCommand { get; private set; }
        /// <summary>
        /// Supplied by the owner. MouseEnter is invoked from the hover timer tick, and MouseLeave
        /// is called directly from StopMovie.
        /// </summary>
        public Action<MouseCallbackArgs> MouseEnter { get; }
        public Action<EarSide> MouseLeave { get; }

        /// <summary>
        /// Recreated by each StartMovie and dropped by DisposeTimer, so it is null before the first
        /// hover.
        /// </summary>
        private DispatcherTimer PlayMovieTimer { get; set; }

        public bool IsRightTapControlCallAllowed
        {
            get { return _IsRightTapControlCallAllowed; }
            set { SetProperty(ref _IsRightTapControlCallAllowed, value); }
        }

        public bool IsRightTapControlCallEnabled
        {
            get { return _IsRightTapControlCallEnabled; }
            set { SetProperty(ref _IsRightTapControlCallEnabled, value); }
        }

        public bool IsLeftTapControlCallAllowed
        {
            get { return _IsLeftTapControlCallAllowed; }
            set { SetProperty(ref _IsLeftTapControlCallAllowed, value); }
        }

        public bool IsLeftTapControlCallEnabled
        {
            get { return _IsLeftTapControlCallEnabled; }
            set { SetProperty(ref _IsLeftTapControlCallEnabled, value); }
        }

        public bool IsRightTapControlProgramChangeAllowed
        {
            get { return _IsRightTapControlProgramChangeAllowed; }
            set { SetProperty(ref _IsRightTapControlProgramChangeAllowed, value); }
        }

        public bool IsRightTapControlProgramChangeEnabled
        {
            get { return _IsRightTapControlProgramChangeEnabled; }
            set { SetProperty(ref _IsRightTapControlProgramChangeEnabled, value); }
        }

        public bool IsLeftTapControlProgramChangeAllowed
        {
            get { return _IsLeftTapControlProgramChangedAllowed; }
            set { SetProperty(ref _IsLeftTapControlProgramChangedAllowed, value); }
        }

        public bool IsLeftTapControlProgramChangeEnabled
        {
            get { return _IsLeftTapControlProgramChangeEnabled; }
            set { SetProperty(ref _IsLeftTapControlProgramChangeEnabled, value); }
        }

        public bool IsRightEnableChecked
        {
            get { return _IsRightEnableChecked; }
            set { SetProperty(ref _IsRightEnableChecked, value); }
        }

        public bool IsLeftEnableChecked
        {
            get { return _IsLeftEnableChecked; }
            set { SetProperty(ref _IsLeftEnableChecked, value); }
        }

        public bool IsRightTapControlAvailable
        {
            get { return _IsRightTapControlAvailable; }
            set { SetProperty(ref _IsRightTapControlAvailable, value); }
        }

        public bool IsLeftTapControlAvailable
        {
            get { return _IsLeftTapControlAvailable; }
            set { SetProperty(ref _IsLeftTapControlAvailable, value); }
        }

        public bool IsSessionInRFTorRSRorTA
        {
            get
            {
                return _IsSessionInRFTorRSRorTA;
            }
            set { SetProperty(ref _IsSessionInRFTorRSRorTA, value); }
        }

        public bool IsLeftEnableEnabled
        {
            get { return _IsLeftEnableEnabled; }
            set { SetProperty(ref _IsLeftEnableEnabled, value); }
        }
        public bool IsRightEnableEnabled
        {
            get { return _IsRightEnableEnabled; }
            set { SetProperty(ref _IsRightEnableEnabled, value); }
        }

        public bool LeftChangeProgramAndCallIsEnabled
        {
            get { return _LeftChangeProgramAndCallIsEnabled; }
            set { SetProperty(ref _LeftChangeProgramAndCallIsEnabled, value); }
        }

        public bool RightChangeProgramAndCallIsEnabled
        {
            get { return _RightChangeProgramAndCallIsEnabled; }
            set { SetProperty(ref _RightChangeProgramAndCallIsEnabled, value); }
        }

        public bool LeftMaterialCardIsEnabled
        {
            get { return _LeftMaterialCardIsEnabled; }
            set { SetProperty(ref _LeftMaterialCardIsEnabled, value); }
        }

        public bool RightMaterialCardIsEnabled
        {
            get { return _RightMaterialCardIsEnabled; }
            set { SetProperty(ref _RightMaterialCardIsEnabled, value); }
        }

        #region Constructor
        /// <summary>
        /// Stores the services and wires the hover commands to StartMovie and StopMovie. It
        /// subscribes to all twelve aggregator events right away, so handlers can run before
        /// Initialize; Dispose removes the subscriptions.
        /// </summary>
        public TapControlViewModel(IStringServiceManager stringServiceManager, IFittingAPIFeaturesHandler fittingAPIFeaturesHandler, IFittingAPIHostHandler fittingAPIHostHandler, IPreferenceService preferenceService, IFittingAPIConnectionValidation connectionValidation, IEventAggregator eventAggregator,
                                      IFittingAPISessionPropertiesHandler session, Action<MouseCallbackArgs> mouseEnterCallback, Action<EarSide> mouseLeaveCallback)
            : base(stringServiceManager, null)
        {
            _Session = session;
            _Features = fittingAPIFeaturesHandler;
            _HostHandler = fittingAPIHostHandler;
            _PreferenceService = preferenceService;
            _ConnectionValidation = connectionValidation;
            _EventAggregator = eventAggregator;
            MouseEnter = mouseEnterCallback;
            MouseLeave = mouseLeaveCallback;
            // The commands take a nullable side. A null parameter makes StartMovie do nothing, and
            // StopMovie then only stops any running timer.
            MouseEnterCommand = new DelegateCommand<EarSide?>(StartMovie);
            MouseLeaveCommand = new DelegateCommand<EarSide?>(StopMovie);

            SubscribeToEvents();
        }
        #endregion Constructor

        #region Public overriden methods

        /// <summary>
        /// Evaluates the session flag by fitting mode, then reads the preference that
        /// InitTapControlFeature branches on, then sets the card states. The preference must be
        /// read before any InitTapControlFeature call for sides to be loaded rather than cleared.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            EvaluateIsEnableStatus();
            // A missing preference service yields false, which sends every later init into the
            // clearing branch.
            _IsEnabledInPreference = _PreferenceService?.GetValue<bool>("EnableTapControl") ?? false;
            UpdateUIForHalfConnectionMode();
        }

        /// <summary>
        /// Loads both sides once; InitTapControlFeature splits Both into Left and Right.
        /// </summary>
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            await InitTapControlFeature(EarSide.Both);
        }

        /// <summary>
        /// Copies the three toggles from one side to the other, but only when both sides are
        /// available; otherwise nothing changes. A fromEarSide containing Left copies left to
        /// right, and anything else copies right to left. The enable box is copied first because
        /// its handler overwrites the target's call toggle with the enable value. For example, left
        /// enable true with call false first turns the right call toggle true, and the last
        /// assignment sets it back to false. Each assignment also rewrites the target product's
        /// options.
        /// </summary>
        public Task CopySideToSide(EarSide fromEarSide, EarSide toEarSide)
        {
            if (IsLeftTapControlAvailable && IsRightTapControlAvailable)
            {
                if (fromEarSide.ContainsSide(EarSide.Left))
                {
                    IsRightEnableChecked = IsLeftEnableChecked;
                    IsRightTapControlProgramChangeEnabled = IsLeftTapControlProgramChangeEnabled;
                    IsRightTapControlCallEnabled = IsLeftTapControlCallEnabled;
                }
                else
                {
                    IsLeftEnableChecked = IsRightEnableChecked;
                    IsLeftTapControlProgramChangeEnabled = IsRightTapControlProgramChangeEnabled;
                    IsLeftTapControlCallEnabled = IsRightTapControlCallEnabled;
                }
            }
            return Task.CompletedTask;
        }
        #endregion

        #region Event Subscriptions

        /// <summary>
        /// Handlers are passed as method groups so that UnSubscribeFromEvents can remove the same
        /// delegates.
        /// </summary>
        private void SubscribeToEvents()
        {
            _EventAggregator.GetEvent<ConnectionLostEvent>().Subscribe(OnConnectionLost);
            _EventAggregator.GetEvent<ConnectionEstablishedEvent>().Subscribe(OnConnectionEstablished);
            _EventAggregator.GetEvent<InitialFitCompletedEvent>().Subscribe(OnInitialFitCompleted);
            _EventAggregator.GetEvent<ProductActivatedEvent>().Subscribe(OnProductActivated);
            _EventAggregator.GetEvent<ProductClearedEvent>().Subscribe(OnProductClearedEvent);
            _EventAggregator.GetEvent<DomainDataLoadingEventCompleted>().Subscribe(OnDomainDataLoadingCompleted);
            _EventAggregator.GetEvent<IndicateRFTChangedEvent>().Subscribe(OnIndicateRFTChanged);
            _EventAggregator.GetEvent<RemoteServiceRequestLaunched>().Subscribe(OnRemoteServiceRequestLaunched);
            _EventAggregator.GetEvent<TeleaudiologyStatusChangedEvent>().Subscribe(OnTeleaudiologyStatusChanged);
            _EventAggregator.GetEvent<TeleaudiologySessionEvent>().Subscribe(OnTeleaudiologySession);
            _EventAggregator.GetEvent<UserSignedInEvent>().Subscribe(OnUserSignedIn);
            _EventAggregator.GetEvent<UserSignedOutEvent>().Subscribe(OnUserSignedOut);
        }

        private void UnSubscribeFromEvents()
        {
            _EventAggregator.GetEvent<ConnectionLostEvent>().Unsubscribe(OnConnectionLost);
            _EventAggregator.GetEvent<ConnectionEstablishedEvent>().Unsubscribe(OnConnectionEstablished);
            _EventAggregator.GetEvent<InitialFitCompletedEvent>().Unsubscribe(OnInitialFitCompleted);
            _EventAggregator.GetEvent<ProductActivatedEvent>().Unsubscribe(OnProductActivated);
            _EventAggregator.GetEvent<ProductClearedEvent>().Unsubscribe(OnProductClearedEvent);
            _EventAggregator.GetEvent<DomainDataLoadingEventCompleted>().Unsubscribe(OnDomainDataLoadingCompleted);
            _EventAggregator.GetEvent<IndicateRFTChangedEvent>().Unsubscribe(OnIndicateRFTChanged);
            _EventAggregator.GetEvent<RemoteServiceRequestLaunched>().Unsubscribe(OnRemoteServiceRequestLaunched);
            _EventAggregator.GetEvent<TeleaudiologyStatusChangedEvent>().Unsubscribe(OnTeleaudiologyStatusChanged);
            _EventAggregator.GetEvent<TeleaudiologySessionEvent>().Unsubscribe(OnTeleaudiologySession);
            _EventAggregator.GetEvent<UserSignedInEvent>().Unsubscribe(OnUserSignedIn);
            _EventAggregator.GetEvent<UserSignedOutEvent>().Unsubscribe(OnUserSignedOut);
        }

        /// <summary>
        /// After an initial fit, resets each available side's checkbox to the preference value; the
        /// event argument is not used. The reading flag is cleared first so the handler writes
        /// options to the product. The explicit notification makes that write happen whether or not
        /// the setter raised one.
        /// </summary>
        private void OnInitialFitCompleted(EventArgs<EarSide> obj)
        {
            if (IsLeftTapControlAvailable)
            {
                _IsReadingLeftSide = false;
                IsLeftEnableChecked = _IsEnabledInPreference;
                OnPropertyChanged(new PropertyChangedEventArgs($"{nameof(IsLeftEnableChecked)}"));
            }

            if (IsRightTapControlAvailable)
            {
                _IsReadingRightSide = false;
                IsRightEnableChecked = _IsEnabledInPreference;
                OnPropertyChanged(new PropertyChangedEventArgs($"{nameof(IsRightEnableChecked)}"));
            }
        }

        /// <summary>
        /// Reinitializes the side named in the event, or default(EarSide) when the event carries no
        /// argument, waiting through Await.
        /// </summary>
        private void OnProductActivated(EventArgs<EarSide> side)
        {
            if (side != null)
            {
                InitTapControlFeature(side.Value).Await();
            }
            else
            {   /// @startuml FittingStart_Carbon_connection
                /// LE -> TCVM: ProductActivatedEvent
                /// 
                /// @enduml
                InitTapControlFeature(default(EarSide)).Await();
            }

        }

        /// <summary>
        /// Same pattern as OnProductActivated, run when a product is cleared.
        /// </summary>
        private void OnProductClearedEvent(EventArgs<EarSide> side)
        {
            if (side != null)
            {
                InitTapControlFeature(side.Value).Await();
            }
            else
            {   /// @startuml FittingStop_virtual_connected
                /// LE -> TCVM: ProductClearedEvent
                /// 
                /// @enduml
                InitTapControlFeature(default(EarSide)).Await();
            }
        }

        /// <summary>
        /// Same pattern, run once domain data has finished loading.
        /// </summary>
        private void OnDomainDataLoadingCompleted(EventArgs<EarSide> side)
        {
            if (side != null)
            {   /// @startuml Domain_Data_Send_Receive
                /// LE -> TCVM: DomainDataLoadingEventCompleted
                /// 
                /// @enduml
                InitTapControlFeature(side.Value).Await();
            }
            else
            {   /// @startuml Domain_Data_Receive
                /// LE -> TCVM: DomainDataLoadingEventCompleted
                /// 
                /// @enduml
                InitTapControlFeature(default(EarSide)).Await();
            }
        }

        /// <summary>
        /// Loads or clears tap-control state for one side. With the preference on, the side is
        /// marked unavailable first. If its product supports the accelerometer, values are synced
        /// under the reading flag and the side becomes available, and the enable box's enabled
        /// state then follows availability. With the preference off, each supporting product's
        /// options are reset to None and its toggles cleared, for both ears whatever side was
        /// passed.
        /// </summary>
        private async Task InitTapControlFeature(EarSide side)
        {
            // For a side covering Both, each ear is handled separately first. Execution then
            // continues with Both itself, which matches neither the Left nor the Right test below.
            if (side.ContainsSide(EarSide.Both))
            {
                await InitTapControlFeature(EarSide.Left);
                await InitTapControlFeature(EarSide.Right);
            }

            // A first fitting means the instrument reports fresh and the host has no valid fitting
            // session. With no host, the session check counts as valid, so isFirstFitting is
            // false.
            var isFirstFitting = _ConnectionValidation.GetIsFreshInstrument(side, true) && !await (_HostHandler.Host?.HasValidFittingSession() ?? Task.FromResult(true));
            if (_IsEnabledInPreference)
            {
                if (side == EarSide.Left)
                {
                    // Clearing availability before the check leaves the side unavailable when the
                    // product is missing or unsupported.
                    IsLeftTapControlAvailable = false;
                    if (_Session.LeftActiveProduct != null && _Session.LeftActiveProduct.ProductStore.IsAccelerometerSupported)
                    {
                        // The flag is set before syncing so property changes made while loading do
                        // not write options back. It is cleared only after availability is set.
                        _IsReadingLeftSide = true;
                        await SyncWithDatabaseOrDevice(side, isFirstFitting);
                        IsLeftTapControlAvailable = true;
                        _IsReadingLeftSide = false;
                    }
                    // Assigned even when the side stays unavailable, so an unsupported product
                    // leaves the box disabled.
                    IsLeftEnableEnabled = IsLeftTapControlAvailable;
                }

                if (side == EarSide.Right)
                {
                    IsRightTapControlAvailable = false;
                    if (_Session.RightActiveProduct != null && _Session.RightActiveProduct.ProductStore.IsAccelerometerSupported)
                    {
                        _IsReadingRightSide = true;
                        await SyncWithDatabaseOrDevice(side, isFirstFitting);
                        IsRightTapControlAvailable = true;
                        _IsReadingRightSide = false;
                    }
                    IsRightEnableEnabled = IsRightTapControlAvailable;
                }
            }
            else
            {
                // Writes None straight to the product. Once the last toggle is cleared, the
                // handler's own encoding of the all-false toggles is also None.
                if (_Session.LeftActiveProduct != null && _Session.LeftActiveProduct.ProductStore.IsAccelerometerSupported)
                {
                    _Session.LeftActiveProduct.AccelerometerOptions = AccelerometerOptions.None;
                    IsLeftEnableChecked = false;
                    IsLeftTapControlProgramChangeEnabled = false;
                    IsLeftTapControlCallEnabled = false;
                }

                if (_Session.RightActiveProduct != null && _Session.RightActiveProduct.ProductStore.IsAccelerometerSupported)
                {
                    _Session.RightActiveProduct.AccelerometerOptions = AccelerometerOptions.None;
                    IsRightEnableChecked = false;
                    IsRightTapControlProgramChangeEnabled = false;
                    IsRightTapControlCallEnabled = false;
                }
            }
        }

        /// <summary>
        /// Fills a side's toggles from one of three sources, tried in this order: live instrument
        /// features while the session is reading the device, a first-fitting default, then the
        /// flags stored in the product's AccelerometerOptions. In the device and stored cases the
        /// enable box follows the call-control Allowed value. The work is synchronous, and the
        /// method returns a completed task.
        /// </summary>
        private Task SyncWithDatabaseOrDevice(EarSide side, bool isFirstFitting)
        {
            if (_Session.RightActiveProduct != null && side.ContainsSide(EarSide.Right))
            {
                if (_Session.IsReadingDevice)
                {
                    IsRightTapControlProgramChangeAllowed = GetFeatureValue(EarSide.Right, "AccelerometerProgramChange.Allowed");
                    IsRightTapControlCallAllowed = GetFeatureValue(EarSide.Right, "AccelerometerCallControl.Allowed");
                    IsRightTapControlCallEnabled = GetFeatureValue(EarSide.Right, "AccelerometerCallControl.Enabled");
                    IsRightEnableChecked = IsRightTapControlCallAllowed;
                    RightChangeProgramAndCallIsEnabled = IsRightEnableChecked;
                }
                else if (isFirstFitting)
                {
                    // Clearing the reading flag before checking the box lets the handler run if
                    // the box was unchecked. The call toggle and ChangeProgramAndCall become true
                    // and options are written. With program change off, the product gets
                    // ProgramChangeAllowed, CallControlAllowed and CallControlEnabled.
                    _IsReadingRightSide = false;
                    IsRightEnableChecked = true;
                }
                else
                {
                    // A flag counts as set when the masked value is nonzero. For example, stored
                    // ProgramChangeAllowed | CallControlAllowed gives both Allowed toggles true,
                    // the call toggle false and a checked enable box. The reading flag set by the
                    // caller keeps these from being written back.
                    var options = _Session.RightActiveProduct.AccelerometerOptions;
                    IsRightTapControlProgramChangeAllowed = (options & AccelerometerOptions.ProgramChangeAllowed) > 0;
                    IsRightTapControlCallAllowed = (options & AccelerometerOptions.CallControlAllowed) > 0;
                    IsRightTapControlCallEnabled = (options & AccelerometerOptions.CallControlEnabled) > 0;
                    IsRightEnableChecked = IsRightTapControlCallAllowed;
                    RightChangeProgramAndCallIsEnabled = IsRightEnableChecked;
                }
            }

            if (_Session.LeftActiveProduct != null && side.ContainsSide(EarSide.Left))
            {
                if (_Session.IsReadingDevice)
                {
                    IsLeftTapControlProgramChangeAllowed = GetFeatureValue(EarSide.Left, "AccelerometerProgramChange.Allowed");
                    IsLeftTapControlCallAllowed = GetFeatureValue(EarSide.Left, "AccelerometerCallControl.Allowed");
                    IsLeftTapControlCallEnabled = GetFeatureValue(EarSide.Left, "AccelerometerCallControl.Enabled");
                    IsLeftEnableChecked = IsLeftTapControlCallAllowed;
                    LeftChangeProgramAndCallIsEnabled = IsLeftEnableChecked;
                }
                else if (isFirstFitting)
                {
                    _IsReadingLeftSide = false;
                    IsLeftEnableChecked = true;
                }
                else
                {
                    var options = _Session.LeftActiveProduct.AccelerometerOptions;
                    IsLeftTapControlProgramChangeAllowed = (options & AccelerometerOptions.ProgramChangeAllowed) > 0;
                    IsLeftTapControlCallAllowed = (options & AccelerometerOptions.CallControlAllowed) > 0;
                    IsLeftTapControlCallEnabled = (options & AccelerometerOptions.CallControlEnabled) > 0;
                    IsLeftEnableChecked = IsLeftTapControlCallAllowed;
                    LeftChangeProgramAndCallIsEnabled = IsLeftEnableChecked;
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Reads a boolean instrument feature for a side. A missing features handler or a null
        /// feature value both yield false; a non-null value is cast straight to bool.
        /// </summary>
        private bool GetFeatureValue(EarSide side, string featureId)
        {
            bool value = false;
            if (_Features != null)
            {
                var val = _Features.GetRatatoskInstrumentFeature(side, featureId);
                if (val != null)
                {
                    value = (bool)val;
                }
            }

            return value;
        }

        /// <summary>
        /// On connect, sets the session flag from the teleaudiology state alone, refreshes the card
        /// states, then reloads the connecting side.
        /// </summary>
        private void OnConnectionEstablished(EarSide connectingSide)
        {
            CyveZoLogger.Instance.Log($"Connecting Side = {connectingSide}", Category.Debug);

            EvaluateIsEnableStatus(true);
            UpdateUIForHalfConnectionMode();
            InitTapControlFeature(connectingSide).Await();
        }

        /// <summary>
        /// On disconnect, the flag depends on sign-in and half-connection state. Sides are not
        /// reloaded, so their toggles keep their last values.
        /// </summary>
        private void OnConnectionLost(EarSide disconnectingSide)
        {
            CyveZoLogger.Instance.Log($"Disconnecting Side = {disconnectingSide}", Category.Debug);
            EvaluateIsEnableStatus(false);
            UpdateUIForHalfConnectionMode();
        }

        /// <summary>
        /// The event value is only logged; the flag is re-evaluated from the session's fitting
        /// mode.
        /// </summary>
        private void OnIndicateRFTChanged(EventArgs<bool> isRftOn)
        {
            CyveZoLogger.Instance.Log($"Is RFT On = {isRftOn?.Value}", Category.Debug);
            EvaluateIsEnableStatus();
        }

        private void OnTeleaudiologyStatusChanged(TeleaudiologyStatus status)
        {
            CyveZoLogger.Instance.Log($"Teleaudiology Status = {status}", Category.Debug);
            CyveZoLogger.Instance.Log($"IsTAinSession = {_Session.IsTAInSession}", Category.Debug);
            EvaluateIsEnableStatus();
        }

        /// <summary>
        /// The view model's details are logged only when an argument is supplied, but the
        /// evaluation runs either way.
        /// </summary>
        private void OnTeleaudiologySession(ITeleAudiologyViewModel arg)
        {
            if (arg != null)
            {
                CyveZoLogger.Instance.Log($"IsTAinSession = {_Session.IsTAInSession}", Category.Debug);
                CyveZoLogger.Instance.Log($"Session.TeleaudiologyStatus = {_Session.TeleaudiologyStatus}", Category.Debug);
                CyveZoLogger.Instance.Log($"Weblink Status = {arg.WeblinkStatus}", Category.Debug);
            }
            EvaluateIsEnableStatus();
        }

        private void OnRemoteServiceRequestLaunched(RemoteServiceRequestModel obj)
        {
            CyveZoLogger.Instance.Log($"Is User Signed In = {_Session.IsUserSignedIn}", Category.Debug);
            EvaluateIsEnableStatus();
        }

        /// <summary>
        /// Sign-in changes affect both the session flag and the half-connection card states, so
        /// both are refreshed.
        /// </summary>
        private void OnUserSignedOut(bool isUserSignedIn)
        {
            CyveZoLogger.Instance.Log($"Is User Signed In = {isUserSignedIn}", Category.Debug);
            EvaluateIsEnableStatus();
            UpdateUIForHalfConnectionMode();
        }

        private void OnUserSignedIn(bool isUserSignedIn)
        {
            CyveZoLogger.Instance.Log($"Is User Signed In = {isUserSignedIn}", Category.Debug);
            EvaluateIsEnableStatus();
            UpdateUIForHalfConnectionMode();
        }

        #endregion

        /// <summary>
        /// Computes IsSessionInRFTorRSRorTA with one of three rules picked by connecting. True uses
        /// only the teleaudiology state, false requires sign-in without a half-simulated pair, and
        /// null decides by fitting mode. In Remote mode a sign-in or a pending remote service
        /// request sets it; in RemoteFineTuning, sign-in, teleaudiology and a full connection are
        /// all needed. Other modes leave the previous value unchanged.
        /// </summary>
        private void EvaluateIsEnableStatus(bool? connecting = null)
        {
            if (connecting != null)
            {
                if (connecting == true)
                {
                    IsSessionInRFTorRSRorTA = _Session.IsTAInSession ? true : false;
                }
                else
                {
                    IsSessionInRFTorRSRorTA = _Session.IsUserSignedIn && !_Session.IsOneSideConnectedOneSideSimulated();
                }
            }
            else
            {
                if (_Session.Mode == FittingMode.Remote)
                {
                    IsSessionInRFTorRSRorTA = _Session.IsUserSignedIn || _Session?.GetRemoteServiceRequestModel() != null;
                }
                else if (_Session.Mode == FittingMode.RemoteFineTuning)
                {
                    IsSessionInRFTorRSRorTA = _Session.IsUserSignedIn && _Session.IsTAInSession && !_Session.IsOneSideConnectedOneSideSimulated();
                }
            }

            CyveZoLogger.Instance.Log($"Is User Signed In = {_Session.IsUserSignedIn}", Category.Debug);
            CyveZoLogger.Instance.Log($"Is TA in Session = {_Session.IsTAInSession}", Category.Debug);
            // Reports tap control as enabled when the flag is false.
            CyveZoLogger.Instance.Log($"Tap Control is Enabled = {!IsSessionInRFTorRSRorTA}", Category.Debug);
        }

        /// <summary>
        /// Re-enables both material cards. Then, only when one side is connected while the other is
        /// simulated and the user is signed in, it disables the card of the side that is not
        /// connected. A connected side containing Left matches the first test, so only the right
        /// card is turned off then.
        /// </summary>
        private void UpdateUIForHalfConnectionMode()
        {
            RightMaterialCardIsEnabled = true;
            LeftMaterialCardIsEnabled = true;
            if (_Session.IsOneSideConnectedOneSideSimulated() && _Session.IsUserSignedIn)
            {
                CyveZoLogger.Instance.Log($"Is User Signed In = {_Session.IsUserSignedIn}", Category.Debug);
                var side = _Session.GetConnectedSide();
                if (side.ContainsSide(EarSide.Left))
                {
                    RightMaterialCardIsEnabled = false;
                }
                else if (side.ContainsSide(EarSide.Right))
                {
                    LeftMaterialCardIsEnabled = false;
                }
                CyveZoLogger.Instance.Log($"Connected Side = {side}", Category.Debug);
            }
        }

        /// <summary>
        /// Encodes the requested side's toggles into a flag set. The enable box alone grants both
        /// ProgramChangeAllowed and CallControlAllowed, and each Enabled toggle adds its own flag.
        /// For example, left enable checked, program change off and call on give
        /// ProgramChangeAllowed | CallControlAllowed | CallControlEnabled. Callers here pass a
        /// single side.
        /// </summary>
        private AccelerometerOptions SetAccelerometerOptions(EarSide side)
        {
            AccelerometerOptions options = AccelerometerOptions.None;
            // Set AccelerometerOptions for the left side.
            if (side.ContainsSide(EarSide.Left))
            {
                if (IsLeftEnableChecked) { options |= AccelerometerOptions.ProgramChangeAllowed; }
                if (IsLeftTapControlProgramChangeEnabled) { options |= AccelerometerOptions.ProgramChangeEnabled; }
                if (IsLeftEnableChecked) { options |= AccelerometerOptions.CallControlAllowed; }
                if (IsLeftTapControlCallEnabled) { options |= AccelerometerOptions.CallControlEnabled; }
            }

            // Set AccelerometerOptions for the right side.
            if (side.ContainsSide(EarSide.Right))
            {
                if (IsRightEnableChecked) { options |= AccelerometerOptions.ProgramChangeAllowed; }
                if (IsRightTapControlProgramChangeEnabled) { options |= AccelerometerOptions.ProgramChangeEnabled; }
                if (IsRightEnableChecked) { options |= AccelerometerOptions.CallControlAllowed; }
                if (IsRightTapControlCallEnabled) { options |= AccelerometerOptions.CallControlEnabled; }
            }

            return options;
        }

        /// <summary>
        /// Fires once, 333 ms after hover starts. It reports the hovered side with the call-control
        /// feature id, then stops the timer so it does not repeat.
        /// </summary>
        private void OnPlayMovieTimerTick(object sender, System.EventArgs e)
        {
            MouseEnter?.Invoke(new MouseCallbackArgs(_MovieEarSide, "AccelerometerCallControl.Allowed"));
            PlayMovieTimer.Stop();
        }

        /// <summary>
        /// Restarts the hover delay. Any previous timer is detached and discarded first, so only
        /// one tick can be pending, then a new timer is armed for the given side. A null side is
        /// ignored.
        /// </summary>
        private void StartMovie(EarSide? es)
        {
            if (es != null)
            {
                DisposeTimer();
                PlayMovieTimer = new DispatcherTimer();
                PlayMovieTimer.Interval = TimeSpan.FromMilliseconds(333.0);
                PlayMovieTimer.Tick += OnPlayMovieTimerTick;
                _MovieEarSide = es.Value;
                PlayMovieTimer.Start();
            }
        }

        /// <summary>
        /// Cancels a pending hover tick. The leave callback runs only if a timer exists and a side
        /// is given. The tick handler is detached, but the timer object is kept until the next
        /// StartMovie or DisposeTimer.
        /// </summary>
        private void StopMovie(EarSide? es)
        {
            PlayMovieTimer?.Stop();
            if (PlayMovieTimer != null && es != null && MouseLeave != null)
            {
                MouseLeave(es.Value);
                PlayMovieTimer.Tick -= OnPlayMovieTimerTick;
            }
        }

        /// <summary>
        /// Detaches, stops and drops the timer. Calling it again, or when there is no timer, does
        /// nothing.
        /// </summary>
        public void DisposeTimer()
        {
            if (PlayMovieTimer != null)
            {
                PlayMovieTimer.Tick -= OnPlayMovieTimerTick;
                PlayMovieTimer.Stop();
                PlayMovieTimer = null;
            }

        }

        #region overriden methods

        /// <summary>
        /// Intercepts notifications for the toggle properties and pushes each change to the
        /// matching product's AccelerometerOptions, unless that side's reading flag is set. An
        /// enable-box change forces the call toggle to the same value. That change re-enters this
        /// method and writes options, and options are written once more after ChangeProgramAndCall
        /// is updated.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(IsRightEnableChecked):
                    if (_IsReadingRightSide) { break; }
                    IsRightTapControlCallEnabled = IsRightEnableChecked;
                    // Disable changing program and call control if the right enable is not checked.
                    RightChangeProgramAndCallIsEnabled = IsRightEnableChecked;
                    _Session.RightActiveProduct.AccelerometerOptions = SetAccelerometerOptions(EarSide.Right);
                    break;
                case nameof(IsLeftEnableChecked):
                    if (_IsReadingLeftSide) { break; }
                    // same as IsRightEnableChecked
                    IsLeftTapControlCallEnabled = IsLeftEnableChecked;
                    // Disable changing program and call control if the left enable is not checked.
                    LeftChangeProgramAndCallIsEnabled = IsLeftEnableChecked;
                    _Session.LeftActiveProduct.AccelerometerOptions = SetAccelerometerOptions(EarSide.Left);
                    break;
                // Either toggle of the right side re-encodes the full right-side option set, not
                // only its own flag.
                case nameof(IsRightTapControlProgramChangeEnabled):
                case nameof(IsRightTapControlCallEnabled):
                    if (_IsReadingRightSide) { break; }
                    _Session.RightActiveProduct.AccelerometerOptions = SetAccelerometerOptions(EarSide.Right);
                    break;
                case nameof(IsLeftTapControlProgramChangeEnabled):
                case nameof(IsLeftTapControlCallEnabled):
                    if (!_IsReadingLeftSide)
                    {   // same as IsRightTapControlCallEnabled
                        _Session.LeftActiveProduct.AccelerometerOptions = SetAccelerometerOptions(EarSide.Left);
                    }
                    break;
            }
            // The base call runs for every property, including those handled above, so listeners
            // still receive the notification.
            base.OnPropertyChanged(args);
        }
        #endregion overriden methods

        /// <summary>
        /// Stops the hover timer and removes every event subscription made in the constructor, so
        /// the aggregator no longer calls into this instance.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            DisposeTimer();
            UnSubscribeFromEvents();
        }

    }
}
