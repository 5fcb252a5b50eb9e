/*
 * Presents one ear side's hearing instrument in a sidebar: model and form factor names, power
 * level or detectable receiver data, CROS, OTC, Flex and bimodal badges, energy and status
 * children, and a command that requests a new connection. The constructor only stores dependencies
 * and tunes child views; Initialize must then be called with the side, which sets the automation
 * id, initializes the children, reads the instrument state once and subscribes to aggregator
 * events. Most of those events, when they concern this side, rerun
 * InitializeInstrumentInformation, which rereads the active product from the session handler and
 * rebuilds every displayed value. Side and IsUIDedicatedBimodal are shared state that the handlers
 * read, and Dispose unsubscribes before disposing the children.
 */
namespace CyveZo.Fuse2.Connection.ViewModels
{
    using System;
    using System.Windows.Input;

    using Prism.Events;

    using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
    using CyveZo.Fuse2.ContextClient;
    using CyveZo.Fuse2.Domain.Interfaces;
    using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
    using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
    using CyveZo.Fuse2.StringService.Interfaces;
    using CyveZo.Fuse2.UICommon;
    using CyveZo.Fuse3.Component.Interfaces;
    using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
    using CyveZo.Fuse3.IconPack;
    using CyveZo.Fuse3.Material;
    using CyveZo.Fuse3.Presentation;
    using CyveZo.Fuse3.Presentation.Commands;
    using CyveZo.Fuse3.Presentation.Interfaces;
    using CyveZo.Fuse3.Shared.Common;
    using CyveZo.XPlatform.Common;

    using IHearingInstrumentViewModel = CyveZo.Fuse2.StatemachinePresentation.ViewModels.IHearingInstrumentViewModel;

    public partial class InstrumentInfoViewModel : CyveZo.Fuse3.Presentation.BaseViewModel, IInstrumentInfoViewModel
    {
        /// <summary>
        /// Arbitrary 4000ms delay between the ModelName event
        /// and the RA command due device initialization
        /// </summary>
        public const short UpdateBatteryAfterReconnectDelay = 4000;

        /// <summary>
        /// Arbitrary 10000ms delay between the ModelName event
        /// and the read command due device initialization
        /// </summary>
        public const short CheckForLowBatteryDelay = 10000;
        /// <summary>
        /// Source of the active product per side and of the session facts (fitting type, binaural,
        /// modification rights, teleaudiology, receiver data) that every refresh reads again.
        /// </summary>
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IEventAggregator _EventAggregator;
        private readonly IConnectionInvoker _ConnectionInvoker;
        private readonly IFittingAPIHostHandler _HostHandler;
        private readonly IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;
        private readonly IStatemachinePresentationFactory _PresentationFactory;
        /// <summary>
        /// Badge view models made by the presentation factory; each is null while its badge is
        /// hidden.
        /// </summary>
        private IObjectItemsViewModel _BimodalIcon;
        private IObjectItemsViewModel _CROSIcon;
        private IObjectItemsViewModel _OTCIcon;
        private IObjectItemsViewModel _FlexIcon;
        private string _ModelName;
        private ObjectName _FormFactorName;
        private ObjectName _PowerLevelName;
        private bool _IsDetectableReceiver;
        private string _AddAutomationId;
        /// <summary>
        /// Starts true, so the add button is usable until a refresh of an empty side or an access
        /// change says otherwise; a side with a product never changes it.
        /// </summary>
        private bool _IsEnabled = true;
        private bool _BimodalIconVisible;
        private bool _CROSIconVisible;
        private bool _OTCIconVisible;
        /// <summary>
        /// Starts true, unlike the other badge flags, and stays so until the first refresh that
        /// finds a product store sets it from the session handler.
        /// </summary>
        private bool _FlexIconVisible = true;
        /// <summary>
        /// True only for an empty side in a monaural session whose opposite side holds a dedicated
        /// bimodal product; IsEnabled reads it to keep the add action off.
        /// </summary>
        private bool _IsUIDedicatedBimodal;
        private IconTypes _DedicatedBiModalIcon;
        /// <summary>
        /// Assigned only by Initialize; every event handler compares its payload against this
        /// value.
        /// </summary>
        public EarSide Side { get; private set; }

        public ICommand AddInstrumentCommand { get; }

        public IInstrumentStatusViewModel InstrumentStatusViewModel { get; }

        public IInstrumentLockStatusViewModel InstrumentLockStatusViewModel { get; }

        public IHearingInstrumentViewModel HearingInstrumentViewModel { get; }

        public IDeviceEnergyViewModel DeviceEnergyViewModel { get; }

        public ISideBarMuteViewModel MuteViewModel { get; }

        /// <summary>
        /// Null when no component factory was supplied, in which case the receiver data updates
        /// below are skipped by the null-conditional calls.
        /// </summary>
        public IDetectableReceiverViewModel ReceiverViewModel { get; private set; }

        public IObjectItemsViewModel BimodalIcon
        {
            get => _BimodalIcon;
            set => SetProperty(ref _BimodalIcon, value);
        }

        public IObjectItemsViewModel CROSIcon
        {
            get => _CROSIcon;
            set => SetProperty(ref _CROSIcon, value);
        }

        public IObjectItemsViewModel OTCIcon
        {
            get => _OTCIcon;
            set => SetProperty(ref _OTCIcon, value);
        }

        public IObjectItemsViewModel FlexIcon
        {
            get => _FlexIcon;
            set => SetProperty(ref _FlexIcon, value);
        }

        public string ModelName
        {
            get => _ModelName;
            set => SetProperty(ref _ModelName, value);
        }

        public ObjectName FormFactorName
        {
            get => _FormFactorName;
            set => SetProperty(ref _FormFactorName, value);
        }

        public ObjectName PowerLevelName
        {
            get => _PowerLevelName;
            set => SetProperty(ref _PowerLevelName, value);
        }

        public bool IsDetectableReceiver
        {
            get => _IsDetectableReceiver;
            set => SetProperty(ref _IsDetectableReceiver, value);
        }

        public string AddAutomationId
        {
            get => _AddAutomationId;
            private set => SetProperty(ref _AddAutomationId, value);
        }

        public bool IsEnabled
        {
            get => _IsEnabled;
            private set => SetProperty(ref _IsEnabled, value);
        }

        public bool BimodalIconVisible
        {
            get => _BimodalIconVisible;
            private set => SetProperty(ref _BimodalIconVisible, value);
        }

        public bool CROSIconVisible
        {
            get => _CROSIconVisible;
            private set => SetProperty(ref _CROSIconVisible, value);
        }

        public bool OTCIconVisible
        {
            get => _OTCIconVisible;
            private set => SetProperty(ref _OTCIconVisible, value);
        }

        public bool FlexIconVisible
        {
            get => _FlexIconVisible;
            private set => SetProperty(ref _FlexIconVisible, value);
        }

        public bool IsUIDedicatedBimodal
        {
            get => _IsUIDedicatedBimodal;
            set => SetProperty(ref _IsUIDedicatedBimodal, value);
        }

        public IconTypes DedicatedBiModalIcon
        {
            get => _DedicatedBiModalIcon;
            set => SetProperty(ref _DedicatedBiModalIcon, value);
        }

        /// <summary>
        /// Event subscriptions are deliberately not made here because Side is unknown until
        /// Initialize; the command is created with an empty automation id that Initialize replaces
        /// once the side is known.
        /// </summary>
        public InstrumentInfoViewModel(
            IStringServiceManager stringService,
            IInstrumentStatusViewModel instrumentStatusViewModel,
            IInstrumentLockStatusViewModel instrumentLockStatusViewModel,
            IHearingInstrumentViewModel hearingInstrumentViewModel,
            ISideBarMuteViewModel muteViewModel,
            IDeviceEnergyViewModel deviceEnergyViewModel,
            IEventAggregator eventAggregator,
            IFittingAPISessionPropertiesHandler sessionHandler,
            IConnectionInvoker connectionInvoker,
            IFittingAPIConnectionHandler connectionHandler,
            IComponentFactory componentFactory,
            IStatemachinePresentationFactory presentationFactory,
            IFittingAPIHostHandler hostHandler,
            IFittingAPICrosBiCrosHandler crosBiCrosHandler)
            : base(stringService)
        {
            this.InstrumentStatusViewModel = instrumentStatusViewModel;
            this.InstrumentLockStatusViewModel = instrumentLockStatusViewModel;
            this.HearingInstrumentViewModel = hearingInstrumentViewModel;
            this.HearingInstrumentViewModel.SetDecodePixelDimensions(0, 100);
            this.HearingInstrumentViewModel.SetCache(false);
            this.HearingInstrumentViewModel.CrosTextViewModel.FontSize = FontSize.Smallest;
            this.DeviceEnergyViewModel = deviceEnergyViewModel;
            this.MuteViewModel = muteViewModel;
            this._EventAggregator = eventAggregator;
            this._SessionHandler = sessionHandler;
            this._ConnectionHandler = connectionHandler;
            this._ConnectionInvoker = connectionInvoker;
            this._HostHandler = hostHandler;
            this._CrosBiCrosHandler = crosBiCrosHandler;
            this._PresentationFactory = presentationFactory;
            this.AddAutomationId = string.Empty;
            // Execution publishes a connection request, and availability is decided by
            // CanAddInstrument each time the command is queried.
            this.AddInstrumentCommand = new AnalyticsDelegateCommand(this.OnAddInstrumentRequested, this.CanAddInstrument, this.AddAutomationId, XPlatform.Logging.Interfaces.Category.UserInteraction);
            // Null-conditional on both lines: a missing factory leaves ReceiverViewModel null
            // instead of throwing.
            this.ReceiverViewModel = componentFactory?.CreateDetectableReceiverViewModel();
            this.ReceiverViewModel?.SetAllFontSizes(FontSize.Small);
        }

        /// <summary>
        /// Must run once after construction. Order matters: Side is set before anything reads it,
        /// children get the side before the first refresh uses them, and the initial state is read
        /// directly before subscribing, so events only have to report later changes.
        /// </summary>
        public void Initialize(EarSide side)
        {
            this.AddStrings(typeof(RunTimeStrings));
            this.Side = side;
            // Any side value other than Right or Left, such as Both, keeps the empty automation
            // id.
            if (side == EarSide.Right)
            {
                this.AddAutomationId = CyveZo.Fuse3.Automation.Sidebar.SidebarAutomationIds.AddRightAction;
            }
            else if (side == EarSide.Left)
            {
                this.AddAutomationId = CyveZo.Fuse3.Automation.Sidebar.SidebarAutomationIds.AddLeftAction;
            }

            (this.AddInstrumentCommand as AnalyticsDelegateCommandBase)?.UpdateAutomationId(this.AddAutomationId);

            this.InstrumentStatusViewModel.Initialize(side);
            this.InstrumentLockStatusViewModel.Initialize(side);
            // Passes the status view model's UpdateSignalStrength as a callback, so the energy
            // view model can push signal strength into the status display.
            this.DeviceEnergyViewModel.Initialize(side, this.InstrumentStatusViewModel.UpdateSignalStrength);
            this.MuteViewModel.Initialize(side);
            this.HearingInstrumentViewModel.Initialize();

            this.InitializeInstrumentInformation();
            this.SubscribeToEvents();
            // When the host has already loaded, the loading flags are cleared here; otherwise
            // OnHostLoadCompletedEvent clears them when the load event arrives.
            if (this._HostHandler.IsHostLoaded)
            {
                this.IsLoading = IsLoadingAsync = false;
            }
        }
        /// <summary>
        /// Sets the overlay directly; the next refresh that finds a product recomputes it from the
        /// fitting type and CROS handler, overwriting this value.
        /// </summary>
        public void SetCrosOverlay(bool isVisible)
        {
            if (this.HearingInstrumentViewModel != null)
            {
                this.HearingInstrumentViewModel.IsCrosOverlayVisible = isVisible;
            }
        }

        /// <summary>
        /// Unsubscribes from events.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Unsubscribing first means events raised during teardown no longer reach handlers
            // that call into the children being disposed below.
            this.UnsubscribeFromEvents();

            this.HearingInstrumentViewModel.Dispose();
            this.DeviceEnergyViewModel.Dispose();
            this.MuteViewModel.Dispose();
            this.InstrumentLockStatusViewModel.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// HostLoadCompletedEvent gets two subscribers: one refreshes the instrument information
        /// and the other clears the loading flags. The language change hook is needed because
        /// PowerLevelName is a localized string.
        /// </summary>
        private void SubscribeToEvents()
        {
            this._EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(this.HandleConnectionStatusChanged);
            this._EventAggregator.GetEvent<ProductActivatedEvent>().Subscribe(this.HandleProductActivated);
            this._EventAggregator.GetEvent<ProductClearedEvent>().Subscribe(this.HandleProductCleared);
            this._EventAggregator.GetEvent<HostLoadCompletedEvent>().Subscribe(this.HandleHostLoadCompleted);
            this._EventAggregator.GetEvent<ReceiverAcceptedEvent>().Subscribe(this.OnAcceptedReceiverSetEvent);
            this._EventAggregator.GetEvent<VentDomeChangedEvent>().Subscribe(this.HandleVentDomeChangedEvent);
            this._EventAggregator.GetEvent<TubeLengthChangedEvent>().Subscribe(this.OnTubeLengthChanged);
            // Teleaudiology state feeds CanAddInstrument, so its handler only re-evaluates the
            // command's availability.
            this._EventAggregator.GetEvent<TeleaudiologySessionEvent>().Subscribe(OnTeleaudiologySession);
            this._EventAggregator.GetEvent<HostLoadCompletedEvent>().Subscribe(OnHostLoadCompletedEvent);
            this._EventAggregator.GetEvent<NavigationAndControlsAccessChangedEvent>().Subscribe(OnNavigationAndControlsAccessChanged);
            this._EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Subscribe(this.HandleReadCompleted);
            if (StringService != null)
            {
                StringService.AfterLanguageChange += OnAfterLanguageChange;
            };
        }

        /// <summary>
        /// Must mirror SubscribeToEvents delegate for delegate, since Prism unsubscribes by
        /// matching the same handler.
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            this._EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(this.HandleConnectionStatusChanged);
            this._EventAggregator.GetEvent<ProductActivatedEvent>().Unsubscribe(this.HandleProductActivated);
            this._EventAggregator.GetEvent<ProductClearedEvent>().Unsubscribe(this.HandleProductCleared);
            this._EventAggregator.GetEvent<HostLoadCompletedEvent>().Unsubscribe(this.HandleHostLoadCompleted);
            this._EventAggregator.GetEvent<ReceiverAcceptedEvent>().Unsubscribe(this.OnAcceptedReceiverSetEvent);
            this._EventAggregator.GetEvent<VentDomeChangedEvent>().Unsubscribe(this.HandleVentDomeChangedEvent);
            this._EventAggregator.GetEvent<TubeLengthChangedEvent>().Unsubscribe(this.OnTubeLengthChanged);
            this._EventAggregator.GetEvent<TeleaudiologySessionEvent>().Unsubscribe(OnTeleaudiologySession);
            this._EventAggregator.GetEvent<HostLoadCompletedEvent>().Unsubscribe(OnHostLoadCompletedEvent);
            this._EventAggregator.GetEvent<NavigationAndControlsAccessChangedEvent>().Unsubscribe(OnNavigationAndControlsAccessChanged);
            this._EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Unsubscribe(this.HandleReadCompleted);

            if (StringService != null)
            {
                StringService.AfterLanguageChange -= OnAfterLanguageChange;
            }
        }

        private void OnAfterLanguageChange(object sender, EventArgs e)
        {
            UpdatePowerLevelName();
        }

        /// <summary>
        /// Central refresh. With a product store it shows Connected or Simulated status, the device
        /// picture, badges, names, energy and power level, and clears the dedicated bimodal
        /// placeholder. Without one it shows NoInstrument, blanks the names, marks energy
        /// disconnected, recomputes IsEnabled and checks the opposite side for a dedicated bimodal
        /// product.
        /// </summary>
        private void InitializeInstrumentInformation()
        {
            var activeProduct = this._SessionHandler.GetActiveProduct(this.Side);
            if (activeProduct?.ProductStore != null)
            {
                // A product that is active but not connected is displayed as simulated.
                this.InstrumentStatusViewModel.UpdateInstrumentStatus(activeProduct.IsConnected ? InstrumentState.Connected : InstrumentState.Simulated);
                this.InstrumentStatusViewModel.InitializeSignalStrength();
                this.HearingInstrumentViewModel.UpdateByProductAndSide(activeProduct.ProductStore, this.Side);
                this.HearingInstrumentViewModel.Side = this.Side;
                // The CROS overlay is shown only in a CROS fitting, when this side supports CROS
                // transmission and is the transmitting side. A null CROS handler hides it.
                this.HearingInstrumentViewModel.IsCrosOverlayVisible = this._SessionHandler?.FittingType == FittingTypes.CROS && this._CrosBiCrosHandler != null && this._CrosBiCrosHandler.IsCrosTxSupported(this.Side) && this._CrosBiCrosHandler.IsTxSide(this.Side);
                // The CROS badge follows the product store's transmit support alone, unlike the
                // overlay above, which also needs a CROS fitting and this side being the
                // transmitter.
                CROSIconVisible = activeProduct.ProductStore.IsCrosTxSupported;
                if(CROSIconVisible)
                {
                    // The side picks the left or right person icon; a hidden badge drops its view
                    // model so the binding shows nothing.
                    CROSIcon = _PresentationFactory.CreateDeviceIconViewModel(Side == EarSide.Left ? IconTypes.CrosBiCrosLeftPerson : IconTypes.CrosBiCrosRightPerson, @"CROS", MaterialAllSizes.Size24, false);
                }
                else
                {
                    CROSIcon = null;
                }
                OTCIconVisible = activeProduct.ProductStore.IsOTCDevice();
                if(OTCIconVisible)
                {
                    OTCIcon = _PresentationFactory.CreateDeviceIconViewModel(Side == EarSide.Left ? IconTypes.HiOTCLeft : IconTypes.HiOTCRight, @"OTC", MaterialAllSizes.Size24, false); 
                }
                else 
                {
                    OTCIcon = null;
                }

                // Flex is decided by the session handler from side and product, not by a product
                // store flag like the CROS and OTC badges.
                FlexIconVisible = this._SessionHandler.IsFlexDevice(side: this.Side, product: activeProduct.ProductStore );
                if ( FlexIconVisible )
                {
                    FlexIcon = _PresentationFactory.CreateDeviceIconViewModel(Side == EarSide.Left ? IconTypes.HiRieFlexLeft : IconTypes.HiRieFlexRight, @"FLEX", MaterialAllSizes.Size24, false);
                }
                else
                {
                    FlexIcon = null;
                }


                this.ModelName = activeProduct.ProductStore.ModelName;
                this.FormFactorName = activeProduct.ProductStore.FormFactorName;
                this.DeviceEnergyViewModel.IsConnected = activeProduct.IsConnected;
                this.DeviceEnergyViewModel.IsRechargeable = activeProduct.IsRechargeable;
                // The connection and rechargeable flags are assigned just before the battery level
                // for this side is refreshed.
                this.DeviceEnergyViewModel.UpdateBatteryLevel(this.Side);
                this.UpdatePowerLevelName();
                // Shows the bimodal badge only when this side's own product is a dedicated bimodal
                // one in a monaural session.
                InitializeBimodalBadge();

                // A side holding a product is never the empty dedicated bimodal placeholder.
                IsUIDedicatedBimodal = false;
            }
            else
            {
                this.InstrumentStatusViewModel.UpdateInstrumentStatus(InstrumentState.NoInstrument);
                OTCIcon = null;
                FlexIcon = null;
                this.ModelName = string.Empty;
                this.FormFactorName = new ObjectName();
                this.PowerLevelName = new ObjectName();
                this.IsDetectableReceiver = false;

                if (this.DeviceEnergyViewModel != null)
                {
                    this.DeviceEnergyViewModel.IsConnected = false;
                }

                // Needs session modification rights and no placeholder state; the
                // IsUIDedicatedBimodal read here is the value held before
                // InitializeDedicatedBiModal below recalculates it.
                this.IsEnabled = this._SessionHandler.CanModifySession && !IsUIDedicatedBimodal;
                InitializeDedicatedBiModal();
            }
        }

        private void InitializeBimodalBadge()
        {
            this.BimodalIconVisible = GetBimodalIconVisibility();
            BimodalIcon = BimodalIconVisible ? GetBimodalIcon() : null;
        }

        /// <summary>
        /// Decides the placeholder for an empty side. Example: monaural session, left side empty,
        /// right side holding a dedicated bimodal product; the left view model gets
        /// IsUIDedicatedBimodal true and the BiModalLeftInstrument icon, and its regular bimodal
        /// badge is removed. In a binaural session the state is always cleared.
        /// </summary>
        public void InitializeDedicatedBiModal()
        {
            if (this._SessionHandler.IsBinaural)
            {
                ClearDedicatedBimodalState();
            }
            else
            {
                // Comparing with true makes a missing product or product store on the opposite
                // side count as not bimodal.
                IsUIDedicatedBimodal = this._SessionHandler.GetActiveProduct(Side.ReturnOppositeSide())?.ProductStore?.IsBimodalDedicatedProduct() == true;

                if (IsUIDedicatedBimodal)
                {
                    DedicatedBiModalIcon = Side == EarSide.Right ? IconTypes.BiModalRightInstrument : IconTypes.BiModalLeftInstrument;
                    BimodalIcon = null;
                }
                else
                {
                    ClearDedicatedBimodalState();
                }
            }
        }

        /// <summary>
        /// Resets the flag, the placeholder icon and the badge together so no stale bimodal visuals
        /// remain.
        /// </summary>
        private void ClearDedicatedBimodalState()
        {
            IsUIDedicatedBimodal = false;
            DedicatedBiModalIcon = IconTypes.Empty;
            BimodalIcon = null;
        }

        /// <summary>
        /// Built on demand because the icon depends on Side; the last argument is true here, unlike
        /// the CROS, OTC and Flex badges.
        /// </summary>
        private IObjectItemsViewModel GetBimodalIcon()
        {
            return _PresentationFactory.CreateDeviceIconViewModel(Side == EarSide.Right ? IconTypes.BiModalRightInstrument : IconTypes.BiModalLeftInstrument, @"BIMODAL", MaterialAllSizes.Size24, true);
        }

        /// <summary>
        /// Comparing with true turns a null product or store into false rather than an exception.
        /// </summary>
        private bool GetBimodalIconVisibility()
        {
            return !this._SessionHandler.IsBinaural && this._SessionHandler.GetActiveProduct(this.Side)?.ProductStore?.IsBimodalDedicatedProduct() == true;
        }

        /// <summary>
        /// Both is answered by checking Left and Right recursively; a single side reads its active
        /// product's IsConnected, and any other side value, or a side without a product, yields
        /// false.
        /// </summary>
        private bool IsAnyDeviceConnected(EarSide side = EarSide.Both)
        {
            bool result = false;
            if (side == EarSide.Both)
            {
                result = IsAnyDeviceConnected(EarSide.Left) || IsAnyDeviceConnected(EarSide.Right);
            }
            else if (side.IsMonaural())
            {
                var ramsonProduct = this._SessionHandler.GetActiveProduct(side);
                if (ramsonProduct != null)
                {
                    result = ramsonProduct.IsConnected;
                }
            }

            return result;
        }

        /// <summary>
        /// The request is published without a payload, so it carries no ear side.
        /// </summary>
        private void OnAddInstrumentRequested()
        {
            this._EventAggregator.GetEvent<RequestConnectionEvent>().Publish();
        }

        /// <summary>
        /// Allowed only when the session can be modified, the communication device is not
        /// OnlySoftware and no teleaudiology session is running. Example: rights granted, device
        /// NotSet; GetCommunicationDevice first sets it from preference, and if that yields
        /// OnlySoftware the result is false.
        /// </summary>
        private bool CanAddInstrument()
        {
            var canModifySession = this._SessionHandler.CanModifySession;
            canModifySession &= this.GetCommunicationDevice() != CommunicationDeviceTypes.OnlySoftware && !this._SessionHandler.IsTAInSession;
            return canModifySession;
        }

        /// <summary>
        /// ContainsSide lets a payload covering both ears refresh each side's view model; a null
        /// payload is ignored.
        /// </summary>
        private void HandleProductCleared(EventArgs<EarSide> e)
        {
            if (e != null && e.Value.ContainsSide(this.Side))
            {
                this.InitializeInstrumentInformation();
            }
        }
        private void HandleProductActivated(EventArgs<EarSide> e)
        {
            if (e != null && e.Value.ContainsSide(this.Side))
            {
                this.InitializeInstrumentInformation();
            }
        }

        /// <summary>
        /// This event carries a plain EarSide rather than event args, so no null check is needed.
        /// </summary>
        private void OnAcceptedReceiverSetEvent(EarSide side)
        {
            if (side.ContainsSide(this.Side))
            {
                this.InitializeInstrumentInformation();
            }
        }

        /// <summary>
        /// Value carries the ear side; only this side's power level name is read again.
        /// </summary>
        private void OnTubeLengthChanged(EventArgs<EarSide, ObjectName> eventArgs)
        {
            // A null eventArgs gives a null comparison, which is false, so the event is ignored.
            if (eventArgs?.Value == this.Side)
            {
                this.UpdatePowerLevelName();
            }
        }

        /// <summary>
        /// Value holds the new attachment source path and OldValue the ear side; the side must
        /// match exactly, so a Both payload does not update this view.
        /// </summary>
        private void HandleVentDomeChangedEvent(EventArgs<string, EarSide> eventArgs)
        {
            if (eventArgs.OldValue == this.Side)
            {
                if (this.HearingInstrumentViewModel?.AttachmentViewModel != null)
                {
                    this.HearingInstrumentViewModel.AttachmentViewModel.SourcePath = eventArgs.Value;
                }
            }
        }

        /// <summary>
        /// Any connection change that includes this side rebuilds the whole display.
        /// </summary>
        private void HandleConnectionStatusChanged(EarSide e)
        {
            if (e.ContainsSide(this.Side))
            {
                this.InitializeInstrumentInformation();
            }
        }

        /// <summary>
        /// A product with detectable receiver support shows receiver data and leaves PowerLevelName
        /// as it was; otherwise the name is looked up through StringService from the tube feature
        /// value name and the calibration's device configuration name, either of which may be null.
        /// </summary>
        private void UpdatePowerLevelName()
        {
            var activeProduct = this._SessionHandler.GetActiveProduct(this.Side);

            // With no active product or no product store, neither PowerLevelName nor IsDetectableReceiver is changed.
            if (activeProduct?.ProductStore != null)
            {
                if (activeProduct.IsDetectableReceiverSupported)
                {
                    CyveZo.Fuse3.Shared.Common.DetectableReceiverData data = this._SessionHandler.GetReceiverData(this.Side);
                    if (data != null)
                    {
                        // Missing receiver data skips only the receiver update;
                        // IsDetectableReceiver is still set true.
                        ReceiverViewModel?.SetReceiverData(data.CurrentReceiverData);
                    }

                    this.IsDetectableReceiver = true;
                }
                else
                {
                    this.PowerLevelName = StringService.GetString(activeProduct.TubeFeatureValue?.FeatureValueName, activeProduct.ProductStore.CurrentDeviceCalibration?.DeviceConfigName);
                    this.IsDetectableReceiver = false;
                }
            }
        }

        /// <summary>
        /// A finished host load can change the active products, so everything is read again.
        /// </summary>
        private void HandleHostLoadCompleted(EventArgs e)
        {
            this.InitializeInstrumentInformation();
        }

        /// <summary>
        /// Values read from the instrument replace what was shown, so the full refresh runs again.
        /// </summary>
        private void HandleReadCompleted(EventArgs e)
        {
            this.InitializeInstrumentInformation();
        }

        /// <summary>
        /// Returns NotSet when there is no connection handler, which CanAddInstrument treats as
        /// different from OnlySoftware.
        /// </summary>
        private CommunicationDeviceTypes GetCommunicationDevice()
        {
            var communicationDevice = CommunicationDeviceTypes.NotSet;
            if (this._ConnectionHandler != null)
            {
                // We need to set the communication device, if it is not already set.
                if (this._ConnectionHandler.CurrentCommunicationDevice == CommunicationDeviceTypes.NotSet)
                {
                    // Side effect: querying availability of the add command can fix the handler's
                    // communication device from the stored preference.
                    this._ConnectionHandler.SetCommunicationDeviceFromPreference();
                }

                communicationDevice = this._ConnectionHandler.CurrentCommunicationDevice;
            }

            return communicationDevice;
        }

        /// <summary>
        /// The payload is not read; only the add command's availability is raised again because
        /// IsTAInSession may have changed.
        /// </summary>
        void OnTeleaudiologySession(ITeleAudiologyViewModel obj)
        {
            (this.AddInstrumentCommand as AnalyticsDelegateCommandBase)?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Clears both loading flags in one assignment, matching the already-loaded path in
        /// Initialize.
        /// </summary>
        private void OnHostLoadCompletedEvent(EventArgs obj)
        {
            this.IsLoading = IsLoadingAsync = false;
        }
        /// <summary>
        /// Unlike the empty-side refresh, this ignores CanModifySession: granted access enables the
        /// view unless it is the dedicated bimodal placeholder.
        /// </summary>
        void OnNavigationAndControlsAccessChanged(bool access)
        {
            this.IsEnabled = access && !IsUIDedicatedBimodal;
        }

        /// <summary>
        /// String ids registered with the base view model through AddStrings in Initialize.
        /// </summary>
        private static class RunTimeStrings
        {
            public const string Add = @"3220";
            public const string BiModalInstrument = @"11410";
        }
    }
}
