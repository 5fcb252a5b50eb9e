/*
 * Composes the sidebar connection panel from left and right instrument info view models, a lock
 * view model and a connect view model. It owns their initialization and disposal. Initialize
 * registers its string keys, initializes each child, subscribes to four aggregator events, then
 * applies the CROS overlay from current session state. The overlay marks only the transmitting
 * side when the fitting type is CROS and clears the other side. Fitting-type and TX-side events
 * re-run the same logic. Product activation re-initializes dedicated bimodal state for the
 * activated sides.
 */
using System;
using Prism.Events;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    

    public class SideBarConnectionViewModel : CyveZo.Fuse3.Presentation.BaseViewModel, ISideBarConnectionViewModel
    {
        private readonly IBindableFactory _BindableFactory;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IEventAggregator _EventAggregator;
        /// <summary>
        /// This is the backing field for PeerId; changes go through SetProperty so bindings are
        /// notified.
        /// </summary>
        private string _PeerId;

        #region Constructor and dependencies
        public SideBarConnectionViewModel(
            IStringServiceManager stringService,
            IBindableFactory bindableFactory,
            IFittingAPIConnectionHandler connectionHandler,
            IFittingAPISessionPropertiesHandler sessionHandler,
            IEventAggregator eventAggregator,
            IInstrumentInfoViewModel leftInfoViewModel,
            IInstrumentInfoViewModel rightInfoViewModel,
            IInstrumentLockViewModel instrumentLockViewModel,
            ISideBarConnectViewModel connectViewModel)
            : base(stringService)
        {
            this._BindableFactory = bindableFactory;
            this._ConnectionHandler = connectionHandler;
            this._SessionHandler = sessionHandler;
            this._EventAggregator = eventAggregator;
            this.LeftInstrumentInfoViewModel = leftInfoViewModel;
            this.RightInstrumentInfoViewModel = rightInfoViewModel;
            this.InstrumentLockViewModel = instrumentLockViewModel;
            this.ConnectViewModel = connectViewModel;
        }
        #endregion

        /// <summary>
        /// Unlike the other children this one is settable, and Initialize and Dispose act on
        /// whichever instance is set at the time.
        /// </summary>
        public IConnectViewModel ConnectViewModel { get; set; }
        public IInstrumentInfoViewModel LeftInstrumentInfoViewModel { get; }
        public IInstrumentInfoViewModel RightInstrumentInfoViewModel { get; }
        public IInstrumentLockViewModel InstrumentLockViewModel { get; }

        private static class RuntimeStrings
        {
            public const string Instruments = "3628";
            public const string PeerId = "10846";
        }

        public string PeerId
        {
            get { return _PeerId; }
            set
            {
                SetProperty(ref _PeerId, value);
            }
        }

        #region Lazy Initializable

        public override void Initialize()
        {
            base.Initialize();

            // Registers the keys declared in RuntimeStrings by passing the type.
            this.AddStrings(typeof(RuntimeStrings));

            // Each info view model receives its side here, which the CROS overlay and product
            // activation logic later rely on.
            this.LeftInstrumentInfoViewModel.Initialize(EarSide.Left);

            this.RightInstrumentInfoViewModel.Initialize(EarSide.Right);

            this.InstrumentLockViewModel.Initialize();

            this.ConnectViewModel.Initialize();

            _EventAggregator.GetEvent<CommunicationDeviceChangedEvent>().Subscribe(OnCommunicationDeviceChangedEvent);
            this._EventAggregator.GetEvent<FittingTypeChangedEvent>().Subscribe(OnFittingTypeChangedEvent);
            this._EventAggregator.GetEvent<TxSideChangedEvent>().Subscribe(OnTxSideChangedEvent);
            this._EventAggregator.GetEvent<ProductActivatedEvent>().Subscribe(OnProductActivated);

            // The overlay runs after the children are initialized, so SetCrosOverlay reaches view
            // models that are already set up.
            this.InitializeCrosOverlay();

            this.UpdatePeerIdLabel(this._ConnectionHandler.CurrentCommunicationDevice);
        }

        private void InitializeCrosOverlay()
        {
            // For a non-CROS fitting, startup leaves both overlays untouched; later events clear
            // them explicitly.
            var isCrosFitting = this._SessionHandler.FittingType == FittingTypes.CROS;

            if (isCrosFitting)
            {
                var txSide = this._SessionHandler.GetCrosTxSide();

                this.SetCrosOverlay(txSide, isCrosFitting);
            }
        }

        private void OnProductActivated(EventArgs<EarSide> e)
        {
            // If e is null the expression yields null, which is not equal to true, so no side is
            // touched. Both sets right and then left.
            if (e?.Value.ContainsSide(EarSide.Right) == true)
            {
                RightInstrumentInfoViewModel.InitializeDedicatedBiModal();
            }

            if (e?.Value.ContainsSide(EarSide.Left) == true)
            {
                LeftInstrumentInfoViewModel.InitializeDedicatedBiModal();
            }
        }
        #endregion

        #region Dispose
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            LeftInstrumentInfoViewModel.Dispose();

            RightInstrumentInfoViewModel.Dispose();

            this.InstrumentLockViewModel.Dispose();

            this.ConnectViewModel.Dispose();

            // These are the same handler delegates that Initialize subscribed, so each
            // subscription is removed.
            this._EventAggregator.GetEvent<CommunicationDeviceChangedEvent>().Unsubscribe(OnCommunicationDeviceChangedEvent);
            this._EventAggregator.GetEvent<FittingTypeChangedEvent>().Unsubscribe(OnFittingTypeChangedEvent);
            this._EventAggregator.GetEvent<TxSideChangedEvent>().Unsubscribe(OnTxSideChangedEvent);
            this._EventAggregator.GetEvent<ProductActivatedEvent>().Unsubscribe(OnProductActivated);
        }
        #endregion

        #region OnEventsCallbacks

        private void OnCommunicationDeviceChangedEvent(EventArgs<CommunicationDeviceTypes> obj)
        {
            this.UpdatePeerIdLabel(obj.Value);
        }

        private void OnFittingTypeChangedEvent(EventArgs<FittingTypes, FittingTypes> eventArgs)
        {
            // Only Value is compared to CROS; the other FittingTypes argument is not read here.
            var isCrosFitting = eventArgs.Value == FittingTypes.CROS;

            // The TX side is read from the session even when the fitting type is not CROS, so
            // switching away clears any overlay. For example, with a Left TX and a change to a
            // non-CROS type, both overlays are set to false.
            var txSide = this._SessionHandler.GetCrosTxSide();

            this.SetCrosOverlay(txSide, isCrosFitting);
        }

        /// <summary>
        /// For example, with txSide Right and a CROS fitting, Right is set to true and Left to
        /// false. Any other side value, including Both, clears both overlays.
        /// </summary>
        private void SetCrosOverlay(EarSide txSide, bool isCrosFitting)
        {
            switch (txSide)
            {
                case EarSide.Left:
                    this.RightInstrumentInfoViewModel.SetCrosOverlay(false);
                    this.LeftInstrumentInfoViewModel.SetCrosOverlay(isCrosFitting);
                    break;
                case EarSide.Right:
                    this.RightInstrumentInfoViewModel.SetCrosOverlay(isCrosFitting);
                    this.LeftInstrumentInfoViewModel.SetCrosOverlay(false);
                    break;
                default:
                    this.RightInstrumentInfoViewModel.SetCrosOverlay(false);
                    this.LeftInstrumentInfoViewModel.SetCrosOverlay(false);
                    break;
            }
        }

        private void OnTxSideChangedEvent(EventArgs<EarSide> eventArgs)
        {
            // Here the TX side comes from the event while the fitting type comes from the session,
            // mirroring OnFittingTypeChangedEvent.
            var isCrosFitting = this._SessionHandler.FittingType == FittingTypes.CROS;

            var txSide = eventArgs.Value;

            this.SetCrosOverlay(txSide, isCrosFitting);
        }

        private void UpdatePeerIdLabel(CommunicationDeviceTypes type)
        {
        }
        #endregion
    }
}
