/*
 * Holds the hands-free on/off state of each ear for a fitting screen and keeps it in step with the
 * session. Each aggregator event re-runs some of three checks. The support check uses the
 * ShowHandsFree preference and the product stores. The lock check uses sign-in, teleaudiology and
 * fitting mode. The half-connection check greys out the card of the side that is not connected.
 * SetEnabledFlags reads each side's value from the device or the product, and OnPropertyChanged
 * writes any change of a checked flag back into that side's active product.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using DRANOZA.Fitting.Preferences;
using Prism.Events;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.BeepsVC.ViewModels
{
    /// <summary>
    /// View model for  HandsFree.
    /// </summary>
    public class HandsFreeViewModel : BaseViewModel
    {
        #region Class_Attributes

        private readonly IEventAggregator _EventAggregator;
        private readonly IPreferenceService _PreferenceService;
        private readonly IFittingAPISessionPropertiesHandler _Session;
        private readonly IFittingAPIFeaturesHandler _Features;

        /// <summary>
        /// Backs IsSupportedAndEnabled, which is true only when the ShowHandsFree preference is on
        /// and an active product's store supports hands-free.
        /// </summary>
        private bool _IsSupported;
        private bool _IsRightEnableChecked;
        private bool _IsLeftEnableChecked;
        private bool _LeftMaterialCardIsEnabled;
        private bool _RightMaterialCardIsEnabled;
        /// <summary>
        /// When true the feature is locked: EvaluateIsEnableStatus logs hands-free as enabled for
        /// the negation of this flag.
        /// </summary>
        private bool _IsSessionInRFTorIXDETOR;
        /// <summary>
        /// Set only by SetEnabledFlags, true when that side has an active product whose store
        /// supports hands-free; OnInitialFitCompleted writes only to sides marked available here.
        /// </summary>
        private bool _IsRightSideAvailable;
        private bool _IsLeftSideAvailable;

        #endregion

        #region Class_Properties
        
        public bool IsSupportedAndEnabled
        {
            get => _IsSupported;
            set => SetProperty(ref _IsSupported, value);
        }

        public bool IsRightEnableChecked
        {
            get => _IsRightEnableChecked;
            set => SetProperty(ref _IsRightEnableChecked, value);
        }

        public bool IsLeftEnableChecked
        {
            get => _IsLeftEnableChecked;
            set => SetProperty(ref _IsLeftEnableChecked, value);
        }


        public bool LeftMaterialCardIsEnabled
        {
            get => _LeftMaterialCardIsEnabled;
            set => SetProperty(ref _LeftMaterialCardIsEnabled, value);
        }

        public bool RightMaterialCardIsEnabled
        {
            get => _RightMaterialCardIsEnabled;
            set => SetProperty(ref _RightMaterialCardIsEnabled, value);
        }

        public bool IsSessionInRFTorIXDETOR
        {
            get => _IsSessionInRFTorIXDETOR;
            set => SetProperty(ref _IsSessionInRFTorIXDETOR, value);
        }

        public bool IsRightSideAvailable
        {
            get => _IsRightSideAvailable;
            set => SetProperty(ref _IsRightSideAvailable, value);
        }

        public bool IsLeftSideAvailable
        {
            get => _IsLeftSideAvailable;
            set => SetProperty(ref _IsLeftSideAvailable, value);
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Subscribing here means aggregator events can arrive before Initialize has run the first
        /// support and lock checks.
        /// </summary>
        public HandsFreeViewModel(IStringServiceManager stringServiceManager,
            IFittingAPIFeaturesHandler fittingAPIFeaturesHandler,
            IPreferenceService preferenceService,
            IEventAggregator eventAggregator,
            IFittingAPISessionPropertiesHandler session) : base(stringServiceManager)
        {
            _Session = session;
            _Features = fittingAPIFeaturesHandler;
            _PreferenceService = preferenceService;
            _EventAggregator = eventAggregator;
            SubscribeToEvents();
        }

        #endregion
        #region lifecycle
        /// <summary>
        /// Runs the support check, the lock check and the card check in that order; the per-side
        /// checked and available flags are filled later by InitializeAsync.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            IsSupportedAndEnabled = VerifyMarketPreferenceAndProductStore();
            EvaluateIsEnableStatus();
            UpdateUIForHalfConnectionMode();
        }

        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            SetEnabledFlags();
        }

        /// <summary>
        /// The direction follows fromEarSide: if it includes Left the left value is copied to the
        /// right, otherwise right is copied to left. The assignment raises a change notification,
        /// so OnPropertyChanged stores the copied value in the target side's product.
        /// </summary>
        public Task CopySideToSide(EarSide fromEarSide, EarSide toEarSide)
        {
            if (fromEarSide.ContainsSide(EarSide.Left))
            {
                IsRightEnableChecked = IsLeftEnableChecked;
            }
            else
            {
                IsLeftEnableChecked = IsRightEnableChecked;
            }

            return Task.CompletedTask;
        }
        #endregion

        #region Private_Methods

        /// <summary>
        /// Every handler added here has a matching removal in UnSubscribeFromEvents, which Dispose
        /// calls.
        /// </summary>
        private void SubscribeToEvents()
        {
            _EventAggregator.GetEvent<ConnectionLostEvent>().Subscribe(OnConnectionLost);
            _EventAggregator.GetEvent<ConnectionEstablishedEvent>().Subscribe(OnConnectionEstablished);
            _EventAggregator.GetEvent<InitialFitCompletedEvent>().Subscribe(OnInitialFitCompleted);
            _EventAggregator.GetEvent<ProductActivatedEvent>().Subscribe(OnProductActivated);
            _EventAggregator.GetEvent<ProductClearedEvent>().Subscribe(OnProductClearedEvent);
            _EventAggregator.GetEvent<DomainDataLoadingEventCompleted>().Subscribe(OnDomainDataLoadingCompleted);
            _EventAggregator.GetEvent<TeleaudiologyStatusChangedEvent>().Subscribe(OnTeleaudiologyStatusChanged);
            _EventAggregator.GetEvent<TeleaudiologySessionEvent>().Subscribe(OnTeleaudiologySession);
            _EventAggregator.GetEvent<UserSignedInEvent>().Subscribe(OnUserSignedIn);
            _EventAggregator.GetEvent<UserSignedOutEvent>().Subscribe(OnUserSignedOut);
            _EventAggregator.GetEvent<IndicateRFTChangedEvent>().Subscribe(OnIndicateRFTChanged);
            _EventAggregator.GetEvent<RemoteServiceRequestLaunched>().Subscribe(OnRemoteServiceRequestLaunched);

        }

        private void UnSubscribeFromEvents()
        {
            _EventAggregator.GetEvent<ConnectionLostEvent>().Unsubscribe(OnConnectionLost);
            _EventAggregator.GetEvent<ConnectionEstablishedEvent>().Unsubscribe(OnConnectionEstablished);
            _EventAggregator.GetEvent<InitialFitCompletedEvent>().Unsubscribe(OnInitialFitCompleted);
            _EventAggregator.GetEvent<ProductActivatedEvent>().Unsubscribe(OnProductActivated);
            _EventAggregator.GetEvent<ProductClearedEvent>().Unsubscribe(OnProductClearedEvent);
            _EventAggregator.GetEvent<DomainDataLoadingEventCompleted>().Unsubscribe(OnDomainDataLoadingCompleted);
            _EventAggregator.GetEvent<TeleaudiologyStatusChangedEvent>().Unsubscribe(OnTeleaudiologyStatusChanged);
            _EventAggregator.GetEvent<TeleaudiologySessionEvent>().Unsubscribe(OnTeleaudiologySession);
            _EventAggregator.GetEvent<UserSignedInEvent>().Unsubscribe(OnUserSignedIn);
            _EventAggregator.GetEvent<UserSignedOutEvent>().Unsubscribe(OnUserSignedOut);
            _EventAggregator.GetEvent<IndicateRFTChangedEvent>().Unsubscribe(OnIndicateRFTChanged);
            _EventAggregator.GetEvent<RemoteServiceRequestLaunched>().Unsubscribe(OnRemoteServiceRequestLaunched);

        }


        #endregion

        #region Events_Handlers

        /// <summary>
        /// Re-checks support; the side flags are refreshed only when the feature is supported,
        /// otherwise they keep their previous values.
        /// </summary>
        private void OnDomainDataLoadingCompleted(EventArgs<EarSide> side)
        {
            IsSupportedAndEnabled = VerifyMarketPreferenceAndProductStore();

            if (IsSupportedAndEnabled)
                SetEnabledFlags();
        }

        /// <summary>
        /// Same steps as OnDomainDataLoadingCompleted, run when a product is activated.
        /// </summary>
        private void OnProductActivated(EventArgs<EarSide> side)
        {
            IsSupportedAndEnabled = VerifyMarketPreferenceAndProductStore();

            if (IsSupportedAndEnabled)
                SetEnabledFlags();
        }

        private void OnProductClearedEvent(EventArgs<EarSide> side)
        {
            // Side flags are refreshed first, whether or not the feature is supported, so a
            // cleared side is no longer available and the initial-fit handler does not write
            // to its missing product.
            SetEnabledFlags();

            // Support is re-checked only when it was true, so clearing a product can switch the
            // feature off but never on.
            if (IsSupportedAndEnabled)
            {
                IsSupportedAndEnabled = VerifyMarketPreferenceAndProductStore();
            }
        }

        /// <summary>
        /// After an initial fit each available side is switched on exactly when the feature is
        /// supported, for example both sides available and supported gives both checked.
        /// </summary>
        private void OnInitialFitCompleted(EventArgs<EarSide> side)
        {
            if (IsLeftSideAvailable)
            {
                IsLeftEnableChecked = IsSupportedAndEnabled;
                // The explicit notification sends the value through OnPropertyChanged into the
                // left product even when the setter raised no notification because the value was
                // unchanged.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsLeftEnableChecked)));
            }

            if (IsRightSideAvailable)
            {
                IsRightEnableChecked = IsSupportedAndEnabled;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsRightEnableChecked)));
            }
        }

        /// <summary>
        /// Unlike OnConnectionLost, a new connection also re-runs SetEnabledFlags, so each side's
        /// availability and value are read again.
        /// </summary>
        private void OnConnectionEstablished(EarSide connectingSide)
        {
            CyveZoLogger.Instance.Log($"Connecting Side = {connectingSide}", CyveZo.XPlatform.Logging.Interfaces.Category.HandsFree);

            EvaluateIsEnableStatus(connecting: true);
            UpdateUIForHalfConnectionMode();
            SetEnabledFlags();
        }

        private void OnConnectionLost(EarSide disconnectingSide)
        {
            CyveZoLogger.Instance.Log($"Disconnecting Side = {disconnectingSide}", CyveZo.XPlatform.Logging.Interfaces.Category.HandsFree);

            EvaluateIsEnableStatus(connecting: false);
            UpdateUIForHalfConnectionMode();
        }

        /// <summary>
        /// Sign-out and sign-in run the same steps; the lock reads sign-in state from the session,
        /// not from the event argument.
        /// </summary>
        private void OnUserSignedOut(bool isUserSignedIn)
        {
            CyveZoLogger.Instance.Log($"Is User Signed In = {isUserSignedIn}", CyveZo.XPlatform.Logging.Interfaces.Category.HandsFree);

            EvaluateIsEnableStatus();
            UpdateUIForHalfConnectionMode();
        }

        private void OnUserSignedIn(bool isUserSignedIn)
        {
            CyveZoLogger.Instance.Log($"Is User Signed In = {isUserSignedIn}", CyveZo.XPlatform.Logging.Interfaces.Category.HandsFree);

            EvaluateIsEnableStatus();
            UpdateUIForHalfConnectionMode();
        }

        /// <summary>
        /// The RFT, remote service request and teleaudiology handlers only recompute the lock; the
        /// cards and side flags keep their values.
        /// </summary>
        private void OnIndicateRFTChanged(EventArgs<bool> isRftOn)
        {
            CyveZoLogger.Instance.Log($"Is RFT On = {isRftOn?.Value}", CyveZo.XPlatform.Logging.Interfaces.Category.HandsFree);

            EvaluateIsEnableStatus();
        }

        private void OnRemoteServiceRequestLaunched(RemoteServiceRequestModel obj)
        {
            CyveZoLogger.Instance.Log($"Is User Signed In = {_Session.IsUserSignedIn}", CyveZo.XPlatform.Logging.Interfaces.Category.HandsFree);

            EvaluateIsEnableStatus();
        }

        private void OnTeleaudiologyStatusChanged(TeleaudiologyStatus status)
        {
            CyveZoLogger.Instance.Log($"Teleaudiology Status = {status}", CyveZo.XPlatform.Logging.Interfaces.Category.HandsFree);
            CyveZoLogger.Instance.Log($"IsTAinSession = {_Session.IsTAInSession}", CyveZo.XPlatform.Logging.Interfaces.Category.HandsFree);

            EvaluateIsEnableStatus();
        }
        
        private void OnTeleaudiologySession(ITeleAudiologyViewModel arg)
        {
            if (arg != null)
            {
                CyveZoLogger.Instance.Log($"IsTAinSession = {_Session.IsTAInSession}", CyveZo.XPlatform.Logging.Interfaces.Category.HandsFree);
                CyveZoLogger.Instance.Log($"Session.TeleaudiologyStatus = {_Session.TeleaudiologyStatus}", CyveZo.XPlatform.Logging.Interfaces.Category.HandsFree);
                CyveZoLogger.Instance.Log($"Weblink Status = {arg.WeblinkStatus}", CyveZo.XPlatform.Logging.Interfaces.Category.HandsFree);
            }

            EvaluateIsEnableStatus();
        }
        
        #endregion

        /// <summary>
        /// A non-null connecting argument takes priority over the fitting mode. With no argument,
        /// only Remote and RemoteFineTuning modes change the flag; any other mode leaves it as it
        /// was.
        /// </summary>
        private void EvaluateIsEnableStatus(bool? connecting = null)
        {
            if (connecting != null)
            {
                if ((bool)connecting)
                {
                    // Teleaudiology has Higher priority and should lock the feature
                    IsSessionInRFTorIXDETOR = _Session.IsTAInSession ? true : false;
                }
                else
                {
                    // On disconnect a signed-in user locks the feature unless one side is
                    // connected and the other simulated; for example, signed in with both sides
                    // real gives true.
                    IsSessionInRFTorIXDETOR = _Session.IsUserSignedIn && !_Session.IsOneSideConnectedOneSideSimulated();
                }
            }
            else if (_Session.Mode == FittingMode.Remote)
            {
                // In Remote mode the lock holds when the user is signed in or the session has a
                // remote service request model.
                IsSessionInRFTorIXDETOR = _Session.IsUserSignedIn || _Session?.GetRemoteServiceRequestModel() != null;
            }
            else if (_Session.Mode == FittingMode.RemoteFineTuning)
            {
                // In RemoteFineTuning all three must hold: signed in, teleaudiology in session,
                // and not one side connected with the other simulated.
                IsSessionInRFTorIXDETOR = _Session.IsUserSignedIn && _Session.IsTAInSession && !_Session.IsOneSideConnectedOneSideSimulated();
            }
            CyveZoLogger.Instance.Log($"Is User Signed In = {_Session.IsUserSignedIn}", CyveZo.XPlatform.Logging.Interfaces.Category.HandsFree);
            CyveZoLogger.Instance.Log($"Is TA in Session = {_Session.IsTAInSession}", CyveZo.XPlatform.Logging.Interfaces.Category.HandsFree);
            CyveZoLogger.Instance.Log($"Hands Free is Enabled = {!IsSessionInRFTorIXDETOR}", CyveZo.XPlatform.Logging.Interfaces.Category.HandsFree);
        }

        /// <summary>
        /// Both sides are marked unavailable first, so a side whose product is missing or whose
        /// store lacks support ends unavailable, and its checked flag keeps its old value.
        /// </summary>
        private void SetEnabledFlags()
        {
            IsRightSideAvailable = false;
            IsLeftSideAvailable = false;

            if (_Session.RightActiveProduct != null && _Session.RightActiveProduct.ProductStore.IsHandsFreeSupported)
            {
                if (_Session.IsReadingDevice)
                {
                    // While reading the device the value comes from the instrument feature; a null
                    // result, or a null _Features, gives false. The setter's change notification
                    // then stores it in the right product through OnPropertyChanged.
                    IsRightEnableChecked = (bool?)_Features?.GetRatatoskInstrumentFeature(EarSide.Right, "Os.IsMFIV2OwnVoicePickupEnabled") ?? false;
                }
                else
                {
                    IsRightEnableChecked = _Session.RightActiveProduct.HandsFreeEnabled;
                }

                IsRightSideAvailable = true;
            }

            if (_Session.LeftActiveProduct != null && _Session.LeftActiveProduct.ProductStore.IsHandsFreeSupported)
            {
                if (_Session.IsReadingDevice)
                {
                    IsLeftEnableChecked = (bool?)_Features?.GetRatatoskInstrumentFeature(EarSide.Left, "Os.IsMFIV2OwnVoicePickupEnabled") ?? false;
                }
                else
                {
                    IsLeftEnableChecked = _Session.LeftActiveProduct.HandsFreeEnabled;
                }

                IsLeftSideAvailable = true;
            }
        }

        /// <summary>
        /// For example, with the preference on and a binaural fit where only the right store
        /// supports hands-free, the result is true. With the preference off, or neither a binaural
        /// nor a monaural product set, it is false.
        /// </summary>
        private bool VerifyMarketPreferenceAndProductStore()
        {
            bool isEnabled = false;
            if (_PreferenceService?.GetValue<bool>("ShowHandsFree") == true)
            {
                var products = _Session.GetActiveProductSide();
                if (products.IsBinaural())
                {
                    isEnabled = _Session.LeftActiveProduct.ProductStore.IsHandsFreeSupported
                                || _Session.RightActiveProduct.ProductStore.IsHandsFreeSupported;
                }
                else if (products.IsMonaural())
                {
                    isEnabled = _Session.GetActiveProduct(products).ProductStore.IsHandsFreeSupported;
                }
            }

            return isEnabled;
        }

        /// <summary>
        /// Both cards are re-enabled first, so leaving half-connection mode or signing out always
        /// restores them.
        /// </summary>
        private void UpdateUIForHalfConnectionMode()
        {
            RightMaterialCardIsEnabled = true;
            LeftMaterialCardIsEnabled = true;
            if (_Session.IsOneSideConnectedOneSideSimulated() && _Session.IsUserSignedIn)
            {
                CyveZoLogger.Instance.Log($"Is User Signed In = {_Session.IsUserSignedIn}", CyveZo.XPlatform.Logging.Interfaces.Category.HandsFree);

                EarSide connectedSide = _Session.GetConnectedSide();

                // The left test runs first, so a connected side that includes Left disables the
                // right card; only a right-only connection disables the left card.
                if (connectedSide.ContainsSide(EarSide.Left))
                {
                    RightMaterialCardIsEnabled = false;
                }
                else if (connectedSide.ContainsSide(EarSide.Right))
                {
                    LeftMaterialCardIsEnabled = false;
                }
                CyveZoLogger.Instance.Log($"Connected Side = {connectedSide}", CyveZo.XPlatform.Logging.Interfaces.Category.HandsFree);
            }
        }

        #region BaseLivecycle
        /// <summary>
        /// Every change notification for a checked flag is written into that side's active product
        /// before the base class raises it.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(IsRightEnableChecked):
                    _Session.RightActiveProduct.HandsFreeEnabled = IsRightEnableChecked;
                    break;

                case nameof(IsLeftEnableChecked):
                    _Session.LeftActiveProduct.HandsFreeEnabled = IsLeftEnableChecked;
                    break;

                default:
                    break;
            }
            base.OnPropertyChanged(args);
        }
        /// <summary>
        /// Removing the subscriptions stops later events from running handlers that write to the
        /// session's products.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            UnSubscribeFromEvents();
        }
        #endregion
    }
}
