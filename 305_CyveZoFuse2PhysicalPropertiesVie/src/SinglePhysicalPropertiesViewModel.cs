using System;
using BaseViewModel = CyveZo.Fuse2.UICommon.BaseViewModel;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.IconPack;
using CyveZo.Fuse3.Pattern.Interfaces;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;
using Prism.Events;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.XPlatform.Curves;
namespace CyveZo.Fuse2.PhysicalProperties.ViewModels
{
    /// <summary>
    /// The view model for the Physical Properties of a single side
    /// </summary>
    public partial class SinglePhysicalPropertiesViewModel : BaseViewModel
    {
        #region Member Data
        private readonly IPatternFactory _PatternFactory;
        private readonly IComponentFactory _ComponentFactory;
        private readonly IControlsExtendedFactory _ControlsExtendedFactory;

        private IFittingAPISessionPropertiesHandler _SessionProperties;
        private IFittingAPIConnectionHandler _ConnectionHandler;
        private IFittingAPIPhysicalPropertiesHandler _PhysicalProperties;
        private IFittingAPIDfsCalibrationHandler _CalibrationHandler;
        private IEventAggregator _EventAggregator;
        private IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;
        private readonly IPresentationFactory _PresentationFactory;
        private EarSide _Side;
        private IProduct _Product;
        private bool _UpdatesPaused;
        private InstrumentSideViewModel _InstrumentSideViewModel;
        private PhysicalPropertiesOptionsSideViewModel _PhysicalPropertiesOptionsSideViewModel;
        private NoInstrumentConnectedViewModel _NoInstrumentConnectedViewModel;
        /// <summary>
        /// Starts true, so the side is enabled unless something sets it false.
        /// </summary>
        private bool _IsSideEnable = true;
        private bool _IsCustom;
        private readonly ILogger _Logger;
        private IInstrumentHeaderViewModel _InstrumentHeaderViewModel;
        #endregion

        #region Properties
        /// <summary>
        /// Gets a flag indicating whether or not the BiCros side can be changed.
        /// </summary>
        public bool IsSideEnabled
        {
            get { return _IsSideEnable; }
            set
            {
                this.SetProperty(ref this._IsSideEnable, value);
            }
        }

        /// <summary>
        /// Gets the single side view model
        /// </summary>
        public InstrumentSideViewModel InstrumentSideViewModel
        {
            get { return _InstrumentSideViewModel; }
            set
            {
                this.SetProperty(ref this._InstrumentSideViewModel, value);
            }
        }

        /// <summary>
        /// Gets the single side view model
        /// </summary>
        public PhysicalPropertiesOptionsSideViewModel PhysicalPropertiesOptionsSideViewModel
        {
            get { return _PhysicalPropertiesOptionsSideViewModel; }
            set
            {
                this.SetProperty(ref this._PhysicalPropertiesOptionsSideViewModel, value);
            }
        }

        public NoInstrumentConnectedViewModel NoInstrumentConnectedViewModel
        {
            get
            {
                return _NoInstrumentConnectedViewModel;
            }

            set
            {
                this.SetProperty(ref _NoInstrumentConnectedViewModel, value);
            }
        }

        public bool IsCustom
        {
            get
            {
                return _IsCustom;
            }

            set
            {
                this.SetProperty(ref _IsCustom, value);
            }
        }

        public IInstrumentHeaderViewModel InstrumentHeaderViewModel
        {
            get { return _InstrumentHeaderViewModel; }
            set { this.SetProperty(ref this._InstrumentHeaderViewModel, value); }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes an instance of a <see cref="SinglePhysicalPropertiesViewModel"/>.
        /// </summary>
        public SinglePhysicalPropertiesViewModel()
            : base(null, null)
        {
        }

        /// <summary>
        /// Initializes an instance of a <see cref="SinglePhysicalPropertiesViewModel"/>.
        /// </summary>
        /// <param name="stringServiceManager">
        /// A reference to the string service manager.
        /// </param>
        /// <param name="sessionProperties">
        /// A reference to the service providing access to the session-relevant features, including Fl IDevice features and the detectable receiver.
        /// </param>
        /// <param name="physicalProperties">
        /// A reference to the service providing state handling of physical properties.
        /// </param>
        /// <param name="eventAggregator">
        /// A reference to the application event service
        /// </param>
        /// <param name="side">
        /// A <see cref="EarSide"/> identify which side of Physical Properties control will be tied to.
        /// </param>
        /// <param name="product">
        /// A reference to the product of this side.
        /// </param>
        /// <param name="connectionHandler">
        /// A reference to the service providing handling of fitting connections.
        /// </param>
        /// <param name="calibrationHandler">
        /// A reference to the service providing handling of DFS calibration.
        /// </param>
        /// <param name="patternFactory">
        /// A reference to the pattern library factory.
        /// </param>
        /// <param name="componentFactory">
        /// A reference to the UI component library factory.
        /// </param>
        /// <param name="presentationFactory">
        /// A reference to the UI common presentation library factory.
        /// </param>
        /// <param name="controlsExtendedFactory">
        /// A reference to the library of extended controls.
        /// </param>
        /// <param name="crosBiCrosHandler">REference to the service providing handling of BiCROS.</param>
        /// <param name="logger">A logger for writing log entries to log.</param>
        public SinglePhysicalPropertiesViewModel(
            IStringServiceManager stringServiceManager,
            IFittingAPISessionPropertiesHandler sessionProperties,
            IFittingAPIPhysicalPropertiesHandler physicalProperties,
            IEventAggregator eventAggregator,
            EarSide side,
            IProduct product,
            IFittingAPIConnectionHandler connectionHandler,
            IFittingAPIDfsCalibrationHandler calibrationHandler,
            IPatternFactory patternFactory,
            IComponentFactory componentFactory,
            IPresentationFactory presentationFactory,
            IControlsExtendedFactory controlsExtendedFactory,
            IFittingAPICrosBiCrosHandler crosBiCrosHandler,
            ILogger logger)
            : base(stringServiceManager, null)
        {
            _IsSideEnable = true;
            _Side = side;
            _Product = product;
            _SessionProperties = sessionProperties;
            _ConnectionHandler = connectionHandler;
            _PhysicalProperties = physicalProperties;
            _EventAggregator = eventAggregator;
            _CalibrationHandler = calibrationHandler;
            _PatternFactory = patternFactory;
            _ComponentFactory = componentFactory;

            _ControlsExtendedFactory = controlsExtendedFactory;
            _CrosBiCrosHandler = crosBiCrosHandler;
            _Logger = logger;
            _PresentationFactory = presentationFactory;
            // These two subscriptions live for the whole object lifetime and stay active while
            // updates are paused; only Dispose removes them.
            _EventAggregator?.GetEvent<PauseViewModelUpdatesEvent>().Subscribe(OnPauseUpdates);
            // A terminated connection resumes paused updates, so a pause cannot outlive the
            // connection it was requested for.
            _EventAggregator?.GetEvent<ConnectionTerminatedEvent>().Subscribe(OnResumeUpdates);
        }
        #endregion
        #region Public methods
        /// <summary>
        /// Initializes the view model
        /// </summary>
        public override void Initialize()
        {
            this.AddStrings(typeof(RunTimeStringIDs));
            // Subscriptions start before the child view models exist; an event raised before
            // Initialize returns would reach handlers that dereference InstrumentSideViewModel
            // while it is still null.
            this.SubscribeToEvents();

            // The order matters: the header reads the options view model's selected tube, so the
            // options view model must be created before the header.
            this.InitializeSideInstrumentViewModel();
            this.InitializePhysicalPropertiesOptionsSideViewModel();
            this.InitializeNoInstrumentViewModel();
            this.InitializeInstrumentHeaderViewModel();

        }
        #endregion

        /// <summary>
        /// A pause request while already paused falls through to the else branch and resumes, so
        /// two pause requests in a row toggle updates back on. Any request with false resumes, and
        /// resuming when not paused does nothing.
        /// </summary>
        private void OnPauseUpdates(bool shouldPauseUpdates)
        {
            if (shouldPauseUpdates && !_UpdatesPaused)
            {
                _UpdatesPaused = true;
                // While paused, tube, fitting type, Tx side and connection events are dropped
                // entirely rather than queued, so nothing changed during the pause is replayed on
                // resume.
                this.UnsubscribeToEvents();
            }
            else
            {
                this.OnResumeUpdates();
            }
        }

        private void OnResumeUpdates()
        {
            if (_UpdatesPaused == false)
            {
                return;
            }

            _UpdatesPaused = false;
            // Resubscribing is guarded by _UpdatesPaused, which keeps each handler from being
            // subscribed twice to the same event.
            this.SubscribeToEvents();
        }

        private void SubscribeToEvents()
        {
            _EventAggregator.GetEvent<TubeLengthChangedEvent>().Subscribe(this.OnTubeLengthChanged);
            _EventAggregator.GetEvent<FittingTypeChangedEvent>().Subscribe(this.OnFittingTypeChanged);
            _EventAggregator.GetEvent<TxSideChangedEvent>().Subscribe(this.OnTxSideChanged);
            _EventAggregator.GetEvent<ConnectionLostEvent>().Subscribe(this.OnConnectionChanged);
            _EventAggregator.GetEvent<ConnectionEstablishedEvent>().Subscribe(this.OnConnectionChanged);
            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(this.OnConnectionChanged);
        }

        private void UnsubscribeToEvents()
        {
            _EventAggregator.GetEvent<TubeLengthChangedEvent>().Unsubscribe(this.OnTubeLengthChanged);
            _EventAggregator.GetEvent<FittingTypeChangedEvent>().Unsubscribe(this.OnFittingTypeChanged);
            _EventAggregator.GetEvent<TxSideChangedEvent>().Unsubscribe(this.OnTxSideChanged);
            _EventAggregator.GetEvent<ConnectionLostEvent>().Unsubscribe(this.OnConnectionChanged);
            _EventAggregator.GetEvent<ConnectionEstablishedEvent>().Unsubscribe(this.OnConnectionChanged);
            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(this.OnConnectionChanged);
        }

        private void InitializeInstrumentHeaderViewModel()
        {
            if (this.InstrumentHeaderViewModel == null)
            {
                this.InstrumentHeaderViewModel = _PatternFactory?.CreateInstrumentHeaderViewModel();

                // Any side other than right or left leaves the title text unset.
                if (_Side == EarSide.Right)
                {

                    // The header is created through a null-conditional call but is dereferenced
                    // here without a check, so a null pattern factory fails at this line.
                    this.InstrumentHeaderViewModel.Title.Title.Text = GetString(RunTimeStringIDs.RightInstrument);
                }
                else if (_Side == EarSide.Left)
                {

                    this.InstrumentHeaderViewModel.Title.Title.Text = GetString(RunTimeStringIDs.LeftInstrument);
                }
                this.InstrumentHeaderViewModel.Title.Thumbnail.Content = IconTypes.HiFilled;
                this.InstrumentHeaderViewModel.Title.Thumbnail.SetHeight(MaterialAllSizes.Large);
            }

            // The header is rebuilt on every connection event, but its title and icon are set only
            // the first time; the product name and receiver data below are refreshed each call.
            bool isDetectableReceiverSupported = false;
            // Initialize runs InitializePhysicalPropertiesOptionsSideViewModel before this method,
            // so SelectedTube can be read here; calling this earlier would dereference a null
            // options view model.
            PhysicalPropertiesComboBoxItemViewModel selectedComboBox = this.PhysicalPropertiesOptionsSideViewModel.SelectedTube;
            DetectableReceiverData receiverData = null;
            //Find out if Device supports DR
            IActiveProduct? theProduct = _SessionProperties.GetActiveProduct(_Side);
            // A missing active product for this side counts as no detectable receiver support.
            isDetectableReceiverSupported = theProduct?.IsDetectableReceiverSupported ?? false; 
            if (_Product != null)
            {
                
                // The fourth argument is true only for a non-custom device without detectable
                // receiver support, so custom and receiver-detecting devices are initialized with
                // it false.
                this.InstrumentHeaderViewModel.FullName?.InitializeFromProductAndDeviceCalibration(
            _Product,
            _Product.CurrentDeviceCalibration,
            !_Product.IsCustomDevice() && !isDetectableReceiverSupported,
            (selectedComboBox as PhysicalPropertiesComboBoxItemImageViewModel)?.Content,
            _Side,
            _SessionProperties.IsFlexDevice(_Side, _Product)
            );

                //fill in DR information on the header after time consuming initialization
                if (isDetectableReceiverSupported)
                {
                    // Receiver data is fetched only after the full name has been initialized, so
                    // the receiver view model already exists when its data is set; a null result
                    // leaves the header without receiver data.
                    receiverData = _SessionProperties.GetReceiverData(_Side);
                    if (receiverData != null && this.InstrumentHeaderViewModel.FullName != null)
                    {
                        this.InstrumentHeaderViewModel.FullName.DetectableReceiverViewModel.SetReceiverData(receiverData.CurrentReceiverData);
                    }
                }
            }
        }

        /// <summary>
        /// Only this side's tube change rebuilds its header, which reads the selected tube.
        /// </summary>
        private void OnTubeLengthChanged(EventArgs<EarSide, ObjectName> eventArgs)
        {
            if (eventArgs?.Value == _Side)
            {
                InitializeInstrumentHeaderViewModel();
            }
        }

        private void OnFittingTypeChanged(EventArgs<FittingTypes, FittingTypes> fittingTypeEventArgs)
        {
            // The overlay shows only when the new fitting type is BiCROS and this side is the
            // transmitter side; switching to any other type hides it.
            this.InstrumentSideViewModel.HearingInstrumentViewModel.IsCrosOverlayVisible = fittingTypeEventArgs.Value == FittingTypes.CROS && _CrosBiCrosHandler.TxSide == _Side;
        }

        private void OnTxSideChanged(EventArgs<EarSide> sideEventArgs)
        {
            // This checks only the side, not the fitting type, so a Tx side change shows the
            // overlay on the matching side even when the current fitting type is not BiCROS.
            this.InstrumentSideViewModel.HearingInstrumentViewModel.IsCrosOverlayVisible = sideEventArgs.Value == this._Side;
        }

        /// <summary>
        /// The side in the event is ignored, so a connection change on either ear rebuilds this
        /// side's header.
        /// </summary>
        private void OnConnectionChanged(EarSide earSide)
        {
            InitializeInstrumentHeaderViewModel();
        }

        /// <summary>
        /// Initializes the Instrument Side ViewModel
        /// </summary>
        private void InitializeSideInstrumentViewModel()
        {
            this.InstrumentSideViewModel = new InstrumentSideViewModel(
                this.StringService,
                _SessionProperties, 
                _EventAggregator, 
                _Product as Product, 
                _Side,
                _ComponentFactory);
            this.InstrumentSideViewModel.Initialize();
            // The initial overlay state follows the same rule as a fitting type change: BiCROS
            // fitting and this side as transmitter.
            this.InstrumentSideViewModel.HearingInstrumentViewModel.IsCrosOverlayVisible = _SessionProperties.FittingType == FittingTypes.CROS && _CrosBiCrosHandler.TxSide == _Side;
        }

        /// <summary>
        /// Initializes the Physical Properties ViewModel
        /// </summary>
        private void InitializePhysicalPropertiesOptionsSideViewModel()
        {
            this.PhysicalPropertiesOptionsSideViewModel = new PhysicalPropertiesOptionsSideViewModel(
                this.StringService, 
                _EventAggregator, 
                _SessionProperties, 
                _PhysicalProperties, 
                _Side, 
                _Product, 
                _ConnectionHandler,
                _CalibrationHandler,
                _PresentationFactory,
                _ControlsExtendedFactory,
                _CrosBiCrosHandler,
                _Logger
                );
            this.PhysicalPropertiesOptionsSideViewModel.Initialize();
        }

        /// <summary>
        /// Initializes the instrument not connected ViewModel.
        /// </summary>
        private void InitializeNoInstrumentViewModel()
        {
            this.NoInstrumentConnectedViewModel = new NoInstrumentConnectedViewModel(this.StringService);
            this.NoInstrumentConnectedViewModel.Initialize();
            // The side is assigned after Initialize, so Initialize runs before EarSide is set.
            this.NoInstrumentConnectedViewModel.EarSide = _Side;
        }

        #region IDisposable Members

        /// <summary>
        /// Releases all resources used by this object.
        /// </summary>
        public override void Dispose()
        {
            // This unsubscribe runs even when updates are paused; the handlers are then already
            // removed, and the unsubscribe calls find nothing to remove.
            this.UnsubscribeToEvents();

            this.InstrumentSideViewModel?.Dispose();

            this.PhysicalPropertiesOptionsSideViewModel?.Dispose();

            this.NoInstrumentConnectedViewModel?.Dispose();

            // The pause and termination handlers are removed last so that no resume can
            // resubscribe the update events after they were removed above.
            _EventAggregator?.GetEvent<PauseViewModelUpdatesEvent>().Unsubscribe(this.OnPauseUpdates);
            _EventAggregator?.GetEvent<ConnectionTerminatedEvent>().Unsubscribe(OnResumeUpdates);

            GC.SuppressFinalize(this);
        }


        #region Run Time Strings

        /// <summary>
        /// Enumeration string ids used for the Physical Properties
        /// </summary>
        private static class RunTimeStringIDs
        {
            /// <summary>
            /// The Right Hearing Instrument
            /// </summary>
            public const string RightInstrument = "3760";

            /// <summary>
            /// The Left Hearing Instrument
            /// </summary>
            public const string LeftInstrument = "3761";
        }
        #endregion

        #endregion


    }
}
