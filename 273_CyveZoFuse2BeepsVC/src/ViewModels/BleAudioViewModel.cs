/*
 * Tracks, for each ear, whether BLE audio can be offered and whether it is switched on, and writes
 * each checkbox change back to that side's active product through the OnPropertyChanged override.
 * Initialize subscribes once to connection, product, fit and domain-loading events, and Dispose
 * removes the same subscriptions. Product, clearing, domain-loading and connection-established
 * events recompute availability through SetEnabledFlags. Connection changes also recompute which
 * side's card is enabled when one side is connected and the other simulated. InitializeAsync runs
 * SetEnabledFlags once more after base initialization, so the checkboxes start from the products'
 * stored values.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using Prism.Events;

namespace CyveZo.Fuse2.BeepsVC.ViewModels
{
    public class BleAudioViewModel : BaseViewModel
    {
        #region private variable

        private IEventAggregator _EventAggregator;
        private IFittingAPISessionPropertiesHandler _Session;
        private IFittingAPIConnectionValidation _ConnectionValidation; 

        #endregion

        #region Public Properties

        /// <summary>
        /// Checkbox state for each side; changes are pushed into the matching product's
        /// BleAudioEnabled by OnPropertyChanged.
        /// </summary>
        private bool _IsRightEnableChecked;
        public bool IsRightEnableChecked
        {
            get => _IsRightEnableChecked;
            set => SetProperty(ref _IsRightEnableChecked, value);
        }

        private bool _IsLeftEnableChecked;
        public bool IsLeftEnableChecked
        {
            get => _IsLeftEnableChecked;
            set => SetProperty(ref _IsLeftEnableChecked, value);
        }

        /// <summary>
        /// False only for the simulated side while the other side is really connected; set by
        /// UpdateUIForHalfConnectionMode.
        /// </summary>
        private bool _LeftMaterialCardIsEnabled;
        public bool LeftMaterialCardIsEnabled
        {
            get => _LeftMaterialCardIsEnabled;
            set => SetProperty(ref _LeftMaterialCardIsEnabled, value);
        }

        private bool _RightMaterialCardIsEnabled;
        public bool RightMaterialCardIsEnabled
        {
            get => _RightMaterialCardIsEnabled;
            set => SetProperty(ref _RightMaterialCardIsEnabled, value);
        }

        /// <summary>
        /// True only when that side has an active product whose store supports BLE audio;
        /// recomputed from scratch by SetEnabledFlags.
        /// </summary>
        private bool _IsRightSideAvailable;

        public bool IsRightSideAvailable
        {
            get => _IsRightSideAvailable;
            set
            {
                SetProperty(ref _IsRightSideAvailable, value);
            }
        }

        private bool _IsLeftSideAvailable;

        public bool IsLeftSideAvailable
        {
            get => _IsLeftSideAvailable;
            set
            {
                SetProperty(ref _IsLeftSideAvailable, value);
            }
        }

        #endregion

        #region constructor
        public BleAudioViewModel(
            IStringServiceManager stringServiceManager,
            IFittingAPIConnectionValidation fittingAPIConnectionValidation,
            IEventAggregator eventAggregator,
            IFittingAPISessionPropertiesHandler session) : base(stringServiceManager)
        {
            _Session = session;
            _EventAggregator = eventAggregator;
            _ConnectionValidation = fittingAPIConnectionValidation;
        }

        #endregion

        #region UICommon methods

        public override void Initialize()
        {
            // The guard keeps a second Initialize call from subscribing the handlers twice.
            if (IsInitialized)
            {
                return;
            }
            base.Initialize();
            SubscribeToEvents();
            // Card state is computed here, but availability waits for InitializeAsync or a later
            // event.
            UpdateUIForHalfConnectionMode();
        }

        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            SetEnabledFlags();
        }

        /// <summary>
        /// Direction comes from fromEarSide alone: a value containing Left copies the left checkbox
        /// to the right, and any other value copies right to left. The work is synchronous and the
        /// returned task is already complete.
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

        #region private methods

        private void SubscribeToEvents()
        {
            // Each subscription here has a matching Unsubscribe in UnSubscribeFromEvents, which
            // Dispose calls.
            _EventAggregator.GetEvent<ConnectionLostEvent>().Subscribe(OnConnectionLost);
            _EventAggregator.GetEvent<ConnectionEstablishedEvent>().Subscribe(OnConnectionEstablished);
            _EventAggregator.GetEvent<InitialFitCompletedEvent>().Subscribe(OnInitialFitCompleted);
            _EventAggregator.GetEvent<ProductActivatedEvent>().Subscribe(OnProductActivated);
            _EventAggregator.GetEvent<ProductClearedEvent>().Subscribe(OnProductClearedEvent);
            _EventAggregator.GetEvent<DomainDataLoadingEventCompleted>().Subscribe(OnDomainDataLoadingCompleted);
        }

        private void UnSubscribeFromEvents()
        {
            _EventAggregator.GetEvent<ConnectionLostEvent>().Unsubscribe(OnConnectionLost);
            _EventAggregator.GetEvent<ConnectionEstablishedEvent>().Unsubscribe(OnConnectionEstablished);
            _EventAggregator.GetEvent<InitialFitCompletedEvent>().Unsubscribe(OnInitialFitCompleted);
            _EventAggregator.GetEvent<ProductActivatedEvent>().Unsubscribe(OnProductActivated);
            _EventAggregator.GetEvent<ProductClearedEvent>().Unsubscribe(OnProductClearedEvent);
            _EventAggregator.GetEvent<DomainDataLoadingEventCompleted>().Unsubscribe(OnDomainDataLoadingCompleted);
        }

        private void OnDomainDataLoadingCompleted(EventArgs<EarSide> side)
        {
            SetEnabledFlags();
        }

        private void OnProductActivated(EventArgs<EarSide> side)
        {
            SetEnabledFlags();
        }

        private void OnProductClearedEvent(EventArgs<EarSide> side)
        {
            SetEnabledFlags();
        }

        private void OnInitialFitCompleted(EventArgs<EarSide> side)
        {
            // Only sides already marked available are switched on after the initial fit. The
            // explicit OnPropertyChanged call makes the write-back to the product happen even if
            // the setter raised nothing because the value was already true.
            if (IsLeftSideAvailable == true)
            {
                IsLeftEnableChecked = true;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsLeftEnableChecked)));
            }
            if (IsRightSideAvailable == true)
            {
                IsRightEnableChecked = true;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsRightEnableChecked)));
            }
        }

        private void OnConnectionEstablished(EarSide connectingSide)
        {
            CyveZoLogger.Instance.Log($"Connecting Side = {connectingSide}");
            UpdateUIForHalfConnectionMode();
            SetEnabledFlags();
        }

        /// <summary>
        /// A lost connection only updates card state; availability flags keep their last values
        /// until another event recomputes them.
        /// </summary>
        private void OnConnectionLost(EarSide disconnectingSide)
        {
            CyveZoLogger.Instance.Log($"Disconnecting Side = {disconnectingSide}");
            UpdateUIForHalfConnectionMode();
        }

        private void SetEnabledFlags()
        {
            // Both flags are cleared first, so a side whose product was cleared or lacks BLE audio
            // support ends up unavailable.
            IsRightSideAvailable = false;
            IsLeftSideAvailable = false;

            if (_Session.RightActiveProduct != null &&
                _Session.RightActiveProduct.ProductStore.IsBleAudioSupported)
            {
                // A fresh instrument with no host timestamp in the session gets BLE audio turned
                // on by default before the checkbox reads it; with a timestamp, the stored value
                // is kept.
                if (_ConnectionValidation.GetIsFreshInstrument(EarSide.Right, true) == true)
                {
                    if (!_Session.GetHostTimestamp().HasValue)
                        _Session.RightActiveProduct.BleAudioEnabled = true;
                }

                IsRightSideAvailable = true;
                // Reading the product's value back into the checkbox triggers the write-back in
                // OnPropertyChanged, which stores the same value again.
                IsRightEnableChecked = _Session.RightActiveProduct.BleAudioEnabled;
            }

            if (_Session.LeftActiveProduct != null &&
                _Session.LeftActiveProduct.ProductStore.IsBleAudioSupported)
            {
                if (_ConnectionValidation.GetIsFreshInstrument(EarSide.Left, true) == true)
                {
                    if (!_Session.GetHostTimestamp().HasValue)
                        _Session.LeftActiveProduct.BleAudioEnabled = true;
                }

                IsLeftSideAvailable = true;
                IsLeftEnableChecked = _Session.LeftActiveProduct.BleAudioEnabled;
            }
        }

        /// <summary>
        /// Both cards start enabled; in one-side-connected, one-side-simulated mode the card of the
        /// side that is not connected is disabled. For example, a connected Left disables the right
        /// card.
        /// </summary>
        private void UpdateUIForHalfConnectionMode()
        {
            RightMaterialCardIsEnabled = true;
            LeftMaterialCardIsEnabled = true;

            if (_Session.IsOneSideConnectedOneSideSimulated())
            {
                EarSide earSide = _Session.GetConnectedSide();
                // Left is tested first, so a connected-side value containing Left never reaches
                // the Right branch.
                if (earSide.ContainsSide(EarSide.Left))
                {
                    RightMaterialCardIsEnabled = false;
                }
                else if (earSide.ContainsSide(EarSide.Right))
                {
                    LeftMaterialCardIsEnabled = false;
                }
                CyveZoLogger.Instance.Log($"Connected Side = {earSide}");
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Every change to either checkbox is copied to that side's active product before the base
        /// raises the notification. This relies on that side having an active product whenever its
        /// checkbox changes.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(IsRightEnableChecked):
                    _Session.RightActiveProduct!.BleAudioEnabled = IsRightEnableChecked;
                    break;
                case nameof(IsLeftEnableChecked):
                    _Session.LeftActiveProduct!.BleAudioEnabled = IsLeftEnableChecked;
                    break;
            }
            base.OnPropertyChanged(args);
        }

        public override void Dispose()
        {
            // Base disposal runs before the event handlers are removed.
            base.Dispose();
            UnSubscribeFromEvents();
        }
        #endregion
    }
}
