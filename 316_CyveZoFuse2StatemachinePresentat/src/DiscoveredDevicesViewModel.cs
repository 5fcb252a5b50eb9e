/*
 * Tracks the hearing instruments reported during device discovery and assigns them to the left or
 * right ear. AddDiscoveredItem either assigns an instrument to a side at once or lists it in
 * DiscoveredItems, where two instruments that pair to each other on opposite sides share one
 * PairedDiscoveredListItem entry. Users or the code move items between that list and the two
 * ISelectedDeviceViewModel sides through AssignDiscoveredItemToSide and UnAssignInstrument. Each
 * move refreshes the CROS overlay, the instruments message and the continue state, which is
 * reported through EvaluateCanContinueAction. InitializeAsync must run first so both side view
 * models have their sides and callbacks, and SetContext must supply the context before
 * auto-assignment reads it.
 */
namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Threading.Tasks;
    using FittingAPI.Interfaces;
    using FittingFrameWorkAPI.Interfaces;
    using Fuse3.FittingFrameworkAPI.Interfaces;
    using DRANOZA.Fitting.Preferences;
    using Prism.Commands;
    using Prism.Events;
    using Fuse3.Bindable.Interfaces;
    using Fuse3.Component.Interfaces;
    using Fuse3.DomainSupport;
    using Fuse3.Dialogs.Interfaces;
    using Fuse3.DomainSupport.Interfaces;
    using Fuse3.Logging;
    using XPlatform.Logging.Interfaces;
    using Fuse3.Presentation;
    using BaseViewModel = CyveZo.Fuse3.Presentation.BaseViewModel;
    using Fuse3.Presentation.Interfaces;
    using Fuse3.Shared.Common;
    using StateMachineCore;
    using StringService.Interfaces;
    using UICommon;
    using Unity;
    using XPlatform.Common;

    /// <summary>
    /// View model for the discovery page; injected handlers supply connection, session, host,
    /// simulation and CROS data, while this class owns the list and the link to the two side view
    /// models.
    /// </summary>
    public sealed class DiscoveredDevicesViewModel : BaseViewModel, IDiscoveredDevicesViewModel
    {
        /// <summary>
        /// Fallback for the update link when the preference service is missing or holds an empty
        /// value.
        /// </summary>
        private const string NOAHLINK_UPDATE_WEBSITE = "https://www.privevex.com/";
        private readonly IDiscoveredItemFactory _DiscoveredItemFactory;

        private readonly IFittingAPIConnectionHandler _ConnectionHandler;

        private readonly IInstrumentsMessageHandler _InstrumentsMessageHandler;

        private readonly IFittingAPIHostHandler _HostHandler;

        private readonly IStatemachinePresentationFactory _PresentationFactory;

        private readonly IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;

        private readonly IPreferenceService _PreferenceService;

        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;

        private readonly IFittingAPISimulationHandler _SimulationHandler;

        /// <summary>
        /// Supplied through SetContext; RemoveDeviceFromContext and IsDeviceAlreadyInContext
        /// dereference it, so it must be set before instruments can be auto-assigned.
        /// </summary>
        private IFuseContext _Context;

        /// <summary>
        /// Created only when no TA is in session; otherwise it stays null.
        /// </summary>
        private ILayoutViewModel _InstrumentsMessageViewModel;

        /// <summary>
        /// Starts true; AddDiscoveredItem recomputes it only after it has turned false, and
        /// EvaluateDevicesDiscovered sets it from HasAnyDiscoveredItems.
        /// </summary>
        private bool _AreDevicesDiscovered = true;

        private bool _IsCommunicationDeviceAvailable = true;
        private bool _IsCommunicationDeviceOutdated;

        private Uri _PrivevexUri;

        private string _HyperlinkText = string.Empty;

        /// <summary>
        /// Holds unassigned entries only: single DiscoveredItem objects or PairedDiscoveredListItem
        /// objects that join a left and right pair; assigning an item removes it from here.
        /// </summary>
        public ObservableCollection<DiscoveredListItem> DiscoveredItems { get; }

        /// <summary>
        /// Called with the result of CanContinueWithCurrentSelection after each assignment,
        /// unassignment and item error change; cleared on dispose so no call follows disposal.
        /// </summary>
        public Action<bool> EvaluateCanContinueAction { get; set; }

        /// <summary>
        /// Filled by Unity property injection after the constructor has run, so it is first usable
        /// in InitializeAsync and not in the constructor.
        /// </summary>
        [Dependency]
        public ISelectedDeviceViewModel LeftSelectedDeviceViewModel { get; set; }

        [Dependency]
        public ISelectedDeviceViewModel RightSelectedDeviceViewModel { get; set; }

        public ILayoutViewModel InstrumentsMessageViewModel
        {
            get => _InstrumentsMessageViewModel;
            private set => SetProperty(ref _InstrumentsMessageViewModel, value);
        }

        public bool AreDevicesDiscovered
        {
            get => _AreDevicesDiscovered;
            set => SetProperty(ref _AreDevicesDiscovered, value);
        }

        public bool IsCommunicationDeviceAvailable
        {
            get => _IsCommunicationDeviceAvailable;
            set => SetProperty(ref _IsCommunicationDeviceAvailable, value);
        }
		
        public bool IsCommunicationDeviceOutdated
        {
            get => _IsCommunicationDeviceOutdated;
            set => SetProperty(ref _IsCommunicationDeviceOutdated, value);
        }

        /// <summary>
        /// Instance, which creates/assigns DiscoveredItems to the correct Item lists/Sides
        /// </summary>
        public DiscoveredDevicesViewModel(
            IDiscoveredItemFactory discoveredItemFactory,
            IFittingAPIConnectionHandler connectionHandler,
            IFittingAPISessionPropertiesHandler sessionHandler,
            IFittingAPIHostHandler hostHandler,
            IStatemachinePresentationFactory presentationFactory,
            IStringServiceManager stringService,
            IInstrumentsMessageHandler instrumentsMessageHandler,
            IFittingAPISimulationHandler simulationHandler,
            IFittingAPICrosBiCrosHandler crosBiCrosHandler,
            IPreferenceService preferenceService) : base(
            stringService)
        {
            _DiscoveredItemFactory = discoveredItemFactory;
            _ConnectionHandler = connectionHandler;
            _SessionHandler = sessionHandler;
            _HostHandler = hostHandler;
            _InstrumentsMessageHandler = instrumentsMessageHandler;
            _PresentationFactory = presentationFactory;
            _SimulationHandler = simulationHandler;
            _CrosBiCrosHandler = crosBiCrosHandler;
            _PreferenceService = preferenceService;
            DiscoveredItems = new ObservableCollection<DiscoveredListItem>();

            // Registers the string ids in RuntimeStrings with the base view model so they can be
            // looked up later.
            AddStrings(typeof(RuntimeStrings));

            // The command wraps OpenPrivevexWebsite, which reads PrivevexUri; that property is
            // only set in InitializeAsync.
            OpenPrivevexWebsiteCommand = new DelegateCommand(() => { OpenPrivevexWebsite(); });
        }

        /// <summary>
        /// String ids registered through AddStrings; the values are lookup keys and carry no
        /// meaning in this class.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string Ok = "2197";
            public const string ReceiverSameSideDialogTitle = "10446";
            public const string ReceiverSameSideMessage = "10448";
            public const string DifferentPlatformMessage = "10460";
            public const string DifferentPlatformTitle = "10461";
            public const string LinkinghMissingReceiverTitle = "10447";
            public const string LinkingMissingReceiverMessage = "10449";
            public const string IPhonePairWarning = "10643";
            public const string NoInstrumentsDiscovered = "8896";
            public const string EnsureYourHearingAidsHaveBatteries = "8897";
            public const string DeviceMissingTitle = "2172";
            public const string RegularDeviceMissingText = "3781";
            public const string OutdatedNoahlinkWireless = "9737";
            public const string UpdateMessageBeforeUrl = "10914";
            public const string UpdateMessageAfterUrl = "10915";
            public const string UpdateNote = "10825";
        }

        public Uri PrivevexUri
        {
            get => _PrivevexUri;
            private set => SetProperty(ref _PrivevexUri, value);
        }

        public string HyperlinkText
        {
            get => _HyperlinkText;
            private set => SetProperty(ref _HyperlinkText, value);
        }

        public DelegateCommand OpenPrivevexWebsiteCommand { get; private set; }

        /// <inheritdoc />
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync().ConfigureAwait(true);
            // The preference wins when present; a null service or null value falls back to the
            // default constant.
            string updateUrl = _PreferenceService?.GetValue<string>("NoahLinkUpdateUrl") ?? NOAHLINK_UPDATE_WEBSITE;

            // An empty preference value would otherwise reach the Uri constructor, which rejects
            // it; the default is used instead.
            if (string.IsNullOrEmpty(updateUrl))
            {
                updateUrl = NOAHLINK_UPDATE_WEBSITE;
            }

            // The Uri constructor throws if the preference holds a malformed address, which would
            // stop initialization at this point.
            PrivevexUri = new Uri(updateUrl);

            HyperlinkText = _PreferenceService?.GetValue<string>("NoahUrl") ?? NOAHLINK_UPDATE_WEBSITE;
            // Runs before the side view models are set up, so the message handler already holds
            // both sides when their callbacks start calling EvaluateInstrumentsMessage.
            InitializeInstrumentsMessage();

            // Left is set up before right; each call sets the side before the view model
            // initializes and wires the unassign and message callbacks after.
            await InitializeSelectedDeviceViewModelAsync(LeftSelectedDeviceViewModel, EarSide.Left).ConfigureAwait(true);
            await InitializeSelectedDeviceViewModelAsync(RightSelectedDeviceViewModel, EarSide.Right).ConfigureAwait(true);
        }

        /// <summary>
        /// Must be called before instruments that may be auto-assigned arrive, because the context
        /// lookups dereference _Context.
        /// </summary>
        public void SetContext(IFuseContext context)
        {
            _Context = context;
        }

        /// <summary>
        /// Handles one reported instrument in one of three ways: wired communication device and
        /// unknown serial, assign at once; serial already shown, refresh or remove it; wireless and
        /// unknown serial, add it only if CanAddDevice allows it.
        /// </summary>
        public async Task AddDiscoveredItem(IDeviceInformation deviceInformation)
        {
            if (deviceInformation != null)
            {
                // Looks in the list first and then in the two assigned sides, matching by serial
                // number.
                DiscoveredItem discoveredItem = GetExistingDiscoveredItem(deviceInformation);

                // This branch skips CanAddDevice, so with a wired communication device a charging
                // or phone-paired instrument is still assigned to its reported side.
                if (!_ConnectionHandler.IsCommunicationDeviceWireless && discoveredItem == null)
                {
                    // This is an attempt to improve UX when using USB Noahlink & Bondi.
                    // Noahlink USB is faster that Bondi to connect/discover & so usually instruments arrive here first
                    // Example: Using the logic below in the case of a device that is physically attached to Noahlink Bridge (for charging) will
                    // display that device as discovered & unassigned in the "Select Product" page... Its not ideal but it IS an improvement over not unnecesarily displaying
                    // a device that will eventually auto-connect.
                    //    * In Derm / RiE scenarios, we should auto-assign the returning left & right instrument that are already paired...therefore NO PROBLEM
                    //    * In fresh scaling scenarios, we would detect all instrument up to maximum of 8 (possibly each instrument displayed)...also NO PROBLEM
                    DiscoveredItem discoveredItemModel = await CreateNewDiscoveredItem(deviceInformation);
                    await AssignDiscoveredItemToSide(discoveredItemModel, deviceInformation.ConnectedSide);
                }
                else if (discoveredItem != null)
                {
                    CyveZoLogger.Instance.Log("DetectedDevice::" + deviceInformation.SerialNumber + " already shown on screen", Category.Info);

                    // A known instrument that is now phone-paired and not multi-communication
                    // capable is taken off the screen instead of refreshed.
                    if (IsDevicePairedToIphone(deviceInformation))
                    {
                        RemovePhonePairedItem(discoveredItem);
                    }
                    else
                    {
                        // New device information replaces the old one before errors are evaluated,
                        // so the error check sees the latest state.
                        discoveredItem.SetDeviceInformation(deviceInformation);
                        await discoveredItem.EvaluateErrors();
                    }
                }
                else
                {
                    //Adding to system could occur when Iphone gets connected.
                    //so this is to ensure a paired device is not added to the discovered list
                    if (CanAddDevice(deviceInformation))
                    {
                        await AddNewDiscoveredItem(deviceInformation);
                    }
                }
            }

            // Runs even when deviceInformation is null, so a null report can still switch the
            // discovered flag back to true once any item exists.
            if (!AreDevicesDiscovered)
            {
                EvaluateDevicesDiscovered();
            }
        }

        /// <summary>
        /// Method to verify if device information instance corresponds to a paired or charging device.
        /// </summary>
        /// <param name="deviceInformation">Device information instance</param>
        /// <returns>Depending on paired or charging boolean values, it will return true or false</returns>
        private bool CanAddDevice(IDeviceInformation deviceInformation)
        {
            // Phone-paired instruments (unless multi-communication capable) and charging
            // instruments are both rejected.
            return !IsDevicePairedToIphone(deviceInformation) && !deviceInformation.IsDeviceCharging;
        }

        public IProduct GetSelectedProductForSide(EarSide side)
        {
            // GetSelectedSideViewModel returns null for sides other than Left or Right, so only
            // those two sides are passed here.
            return GetSelectedSideViewModel(side).DiscoveredItem?.Product;
        }

        [return: MaybeNull]
        public IDeviceInformation GetDeviceInformationForSide(EarSide side)
        {
            return GetSelectedSideViewModel(side).DiscoveredItem?.DeviceInformation;
        }

        public DiscoveredItemError GetDiscoveredItemErrorForSide(EarSide side)
        {
            // Null when the side has no view model or no assigned item.
            return GetSelectedSideViewModel(side)?.DiscoveredItem?.DiscoveredItemError;
        }

        public bool IsCrosTxSide(EarSide side)
        {
            // Reads the overlay flag that AssignDiscoveredItemToSide sets; false when the side or
            // item is missing.
            return GetSelectedSideViewModel(side)?.DiscoveredItem?.HearingInstrumentViewModel?.IsCrosOverlayVisible ?? false;
        }

        public void EvaluateDevicesDiscovered()
        {
            // True while the list has any entry or either side has an assigned instrument.
            AreDevicesDiscovered = HasAnyDiscoveredItems();
        }

        public bool IsFlexDevice(EarSide side)
        {
            // Asks the connection handler about the instrument assigned on that side; false if the
            // handler is null.
            return _ConnectionHandler?.IsFlexDevice(GetDeviceInformationForSide(side)) ?? false;
        }

        [SuppressMessage("Microsoft.Usage", "CA1816:Dispose methods should call SuppressFinalize", Justification = "Proper dispose method")]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Paired entries are flattened so both of their instruments are released, not the
                // wrapper only.
                var instruments = DiscoveredItems.SelectMany(x => FlattenListItem(x)).ToList();

                // Assigned instruments are no longer in DiscoveredItems, so they are added
                // separately to be unsubscribed and disposed as well.
                if (LeftSelectedDeviceViewModel.IsAssigned && LeftSelectedDeviceViewModel.DiscoveredItem != null)
                {
                    instruments.Add(LeftSelectedDeviceViewModel.DiscoveredItem);
                }

                if (RightSelectedDeviceViewModel.IsAssigned && RightSelectedDeviceViewModel.DiscoveredItem != null)
                {
                    instruments.Add(RightSelectedDeviceViewModel.DiscoveredItem);
                }

                foreach (var instrument in instruments)
                {
                    // FlattenListItem can yield null for an entry that is neither a paired entry
                    // nor a DiscoveredItem, hence the check.
                    if (instrument != null)
                    {
                        // The handler is removed before disposal so a late pair-status event
                        // cannot call back into this disposed view model.
                        instrument.OnIphonePairStatusChanged -= DiscoveredItem_OnIphonePairStatusChanged;
                        instrument.Dispose();
                    }
                }

                LeftSelectedDeviceViewModel.Dispose();
                RightSelectedDeviceViewModel.Dispose();
                EvaluateCanContinueAction = null;
            }
        }
        
        private void OpenPrivevexWebsite()
        {
            // Exceptions from starting the process are caught and not rethrown, so the command
            // does not throw to the view.
            try
            {
                // UseShellExecute lets the operating system open the address with its default
                // handler.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(PrivevexUri.AbsoluteUri) { UseShellExecute = true });
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Used for wireless discovery: the instrument either goes straight to its side or into the
        /// list, merged with its partner when possible.
        /// </summary>
        private async Task AddNewDiscoveredItem(IDeviceInformation deviceInformation)
        {
            DiscoveredItem discoveredItemModel = await CreateNewDiscoveredItem(deviceInformation);

            if (ShouldAutoAssicalroVo(deviceInformation))
            {
                // The matching context entry is removed before assignment, so the instrument found
                // now replaces the one stored in the context.
                RemoveDeviceFromContext(deviceInformation);
                await AssignDiscoveredItemToSide(discoveredItemModel, deviceInformation.ConnectedSide);
            }
            else
            {
                DiscoveredListItem discoveredListItem = PrepareListItem(discoveredItemModel);
                DiscoveredItems.Add(discoveredListItem);
            }
        }

        /// <summary>
        /// Returns false when the connection handler already reports the instrument's side as
        /// connected; otherwise the instrument must match a session device for a free side or
        /// already be in the context, and auto-fit must be off.
        /// </summary>
        private bool ShouldAutoAssicalroVo(IDeviceInformation deviceInformation)
        {
            bool autoConnected = false;

            if (!_ConnectionHandler.ConnectedSide.ContainsSide(deviceInformation.ConnectedSide))
            {
                autoConnected = (CanAutoAssignSessionDevice(deviceInformation) || IsDeviceAlreadyInContext(deviceInformation)) && !_SessionHandler.IsInAutoFit;
            }

            return autoConnected;
        }

        private bool CanAutoAssignSessionDevice(IDeviceInformation deviceInformation)
        {
            ISelectedDeviceViewModel selectedSideViewModel = GetSelectedSideViewModel(deviceInformation.ConnectedSide);
            // Requires an unassigned view model for the reported side and a session product with
            // the same ProductID and serial.
            return selectedSideViewModel != null && !selectedSideViewModel.IsAssigned && IsExistingSessionDevice(deviceInformation);
        }

        private void RemoveDeviceFromContext(IDeviceInformation deviceInformation)
        {
            // Matches by serial number among context parameters whose value is device information;
            // only the first match is handled.
            var contextParameter = _Context.Parameters.Where(x => x.Value is IDeviceInformation).FirstOrDefault(x => (x.Value as IDeviceInformation).SerialNumber == deviceInformation.SerialNumber);

            if (contextParameter != null)
            {
                var deviceInformationInContext = contextParameter.Value as IDeviceInformation;
                // The product key is chosen from the side stored in the context, not from the
                // newly reported side.
                var productKey = deviceInformationInContext.ConnectedSide == EarSide.Left ? "LeftProduct" : "RightProduct";
                _Context.Parameters.Remove(contextParameter);
                _Context.Parameters.Remove(productKey);
                // Asks the simulation handler to fill in device information for that side after
                // the real entries are gone.
                _SimulationHandler.SimulateDeviceInformation(deviceInformationInContext.ConnectedSide);
            }
        }

        /// <summary>
        /// Builds the entry to show for an item, and may remove its partner from the list; the
        /// caller adds or inserts the result.
        /// </summary>
        private DiscoveredListItem PrepareListItem(DiscoveredItem discoveredItem)
        {
            DiscoveredListItem result = null;

            // Only single entries are searched, so an item already inside a paired entry cannot be
            // chosen as a partner.
            DiscoveredItem pairedDiscoveredItem = DiscoveredItems.OfType<DiscoveredItem>().FirstOrDefault(item => item.IsPairTo(discoveredItem.DeviceInformation));

            // A pair is formed only when the two items are on opposite sides; for example a left
            // item in the list and an arriving right item that pairs to it become one entry, while
            // two left items stay separate.
            if (pairedDiscoveredItem != null && discoveredItem.Side.ReturnOppositeSide() == pairedDiscoveredItem.Side)
            {
                result = _DiscoveredItemFactory.CreatePairedListItem(_ConnectionHandler.ConnectedSide, discoveredItem, pairedDiscoveredItem);
                // Side choice is hidden for both items because the paired entry already fixes
                // which instrument goes where.
                pairedDiscoveredItem.SideOptions.IsVisible = discoveredItem.SideOptions.IsVisible = false;
                DiscoveredItems.Remove(pairedDiscoveredItem);
            }
            else
            {
                // A single entry lets the user choose the side, so the options are shown again,
                // including for an item returned from a side.
                discoveredItem.SideOptions.IsVisible = true;
                result = discoveredItem;
            }

            return result;
        }

        private async Task<DiscoveredItem> CreateNewDiscoveredItem([NotNull] IDeviceInformation deviceInformation)
        {
            // The cast yields null if the product returned is not a Product instance.
            Product product = _ConnectionHandler.GetProductFromDeviceInformation(deviceInformation, false) as Product;
            // OnAssignSide is given as the callback the item uses when the user picks a side for
            // it.
            DiscoveredItem discoveredItemModel = await _DiscoveredItemFactory.CreateDiscoveredItem(deviceInformation, product, OnAssignSide);
            CyveZoLogger.Instance.Log("DetectedDevice::" + deviceInformation.SerialNumber + " added to screen", Category.Info);

            // Subscribed here and removed in Dispose, so each created item is tracked for
            // phone-pairing changes for its whole life.
            discoveredItemModel.OnIphonePairStatusChanged += DiscoveredItem_OnIphonePairStatusChanged;
            // The item calls IsPushToSelectAllowed to ask whether its side is still free;
            // RemovePhonePairedItem clears this.
            discoveredItemModel.IsPushToSelectAllowed = IsPushToSelectAllowed;
            return discoveredItemModel;
        }

        private async Task InitializeSelectedDeviceViewModelAsync(ISelectedDeviceViewModel viewModel, EarSide side)
        {
            // The side is set before InitializeAsync, so initialization of the view model already
            // knows which ear it serves.
            viewModel.Side = side;
            await viewModel.InitializeAsync().ConfigureAwait(true);
            viewModel.InstrumentUnAssigned = UnAssignInstrument;
            viewModel.UpdateMainInstrumentsMessage = _InstrumentsMessageHandler.EvaluateInstrumentsMessage;
        }

        private bool IsExistingSessionDevice(IDeviceInformation deviceInformation)
        {
            bool result = false;
            // Without a product for the device the result stays false and no session side is
            // checked.
            IProduct product = _ConnectionHandler.GetProductFromDeviceInformation(deviceInformation, false);

            if (product != null && deviceInformation != null)
            {
                // Right is checked before left; the loop stops at the first side whose session
                // product and serial match.
                foreach (EarSide side in new[] { EarSide.Right, EarSide.Left })
                {
                    IProduct sessionProduct = _SessionHandler.GetProduct(side);
                    string sessionInstrumentSerialNumber = _SessionHandler.GetSerialNumber(side);

                    result = AreSameProducts(product, sessionProduct, deviceInformation.SerialNumber, sessionInstrumentSerialNumber);
                    if (result)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Does nothing unless side.IsMonaural() holds; otherwise removes the item from the list,
        /// returns any instrument already on that side to the list, assigns the new one and then
        /// sets the CROS overlay.
        /// </summary>
        private async Task AssignDiscoveredItemToSide(DiscoveredItem discoveredItem, EarSide side)
        {
            if (side.IsMonaural())
            {
                DiscoveredItems?.Remove(discoveredItem);
                ISelectedDeviceViewModel selectedDeviceViewModel = GetSelectedSideViewModel(side);
                if (selectedDeviceViewModel != null && selectedDeviceViewModel.IsAssigned)
                {
                    // UnAssignInstrument puts the replaced instrument back into the list (wireless
                    // only) and updates messages before the new one is assigned.
                    UnAssignInstrument(selectedDeviceViewModel.DiscoveredItem);
                }

                // A null view model yields a completed task, so the await always has a task.
                await (selectedDeviceViewModel?.AssignDiscoveredItem(discoveredItem) ?? Task.CompletedTask);

                if (discoveredItem != null)
                {
                    // Subscribed here and removed in UnAssignInstrument, so error changes only
                    // affect the continue state while the item is assigned.
                    discoveredItem.ErrorStateChanged += OnDiscoveredItemItemErrorStateChanged;

                    bool isCrosTx = false;
                    // Products without CROS/BiCROS support skip the decision and end with the
                    // overlay off.
                    if (discoveredItem.Product.IsCrosBiCrosSupported)
                    {
                        var otherSide = discoveredItem.Side.ReturnOppositeSide();
                        // Reads the product already assigned on the opposite ear, which may be
                        // null if that side is empty.
                        var otherProduct = otherSide == EarSide.Right ? RightSelectedDeviceViewModel?.DiscoveredItem?.Product : LeftSelectedDeviceViewModel?.DiscoveredItem?.Product;

                        // An item that cannot transmit can only be the receiver, so the opposite
                        // side is marked as transmitter if its product can be.
                        if (!discoveredItem.Product.IsCrosTxSupported)
                        {
                            UpdateCrosOverlayForOtherSide(otherProduct, side.ReturnOppositeSide());
                        }
                        else
                        {
                            // In a pairing fitting, a stored session for this side with the same
                            // ProductID decides the role; otherwise the item is the transmitter
                            // only when the other ear's product supports CROS but cannot transmit.
                            if (_SessionHandler.FittingType == FittingTypes.Pairing)
                            {
                                var sessionInformation = side == EarSide.Right ? _HostHandler.RightSessionInformation : _HostHandler.LeftSessionInformation;

                                if (sessionInformation?.Product != null && sessionInformation.Product.ProductID == discoveredItem.Product.ProductID)
                                {
                                    // Example: stored session with fitting type CROS and mode
                                    // Transmitter gives true; any other stored type or mode gives
                                    // false.
                                    isCrosTx = sessionInformation.FittingType == FittingTypes.CROS && sessionInformation.CrosBiCrosMode == CrosBiCrosModes.Transmitter;
                                }
                                else if (OtherProductNotTxCapable(otherProduct))
                                {
                                    // If cross is supported on only one side. Then Rx should be the other side...
                                    isCrosTx = true;
                                }
                            }
                            else if (_SessionHandler.FittingType == FittingTypes.CROS)
                            {
                                // When both products can transmit, the role stored in the host
                                // session for this side decides.
                                if (BothDiscoveredOldPP1(discoveredItem.Product, otherProduct))
                                {
                                    isCrosTx = IsCrosSideInDBForPP1Products(side);
                                }
                                else if (OtherProductNotTxCapable(otherProduct))
                                {
                                    // If cross is supported on only one side. Then Rx should be the other side...
                                    isCrosTx = true;
                                }
                                else
                                {
                                    // The CROS handler decides; if this side is not the
                                    // transmitter, the opposite side gets the overlay when its
                                    // product can transmit.
                                    isCrosTx = _CrosBiCrosHandler.IsTxSide(side);
                                    if (!isCrosTx)
                                    {
                                        UpdateCrosOverlayForOtherSide(otherProduct, otherSide);
                                    }
                                }
                            }

                            // Default to Rx for PP1 device
                            if (!discoveredItem.Product.IsDetectableReceiverSupported)
                            {
                                discoveredItem.HearingInstrumentViewModel.Side = discoveredItem.Side; // important to set this
                            }
                        }
                    }

                    // Overwrites any earlier value on this item; the flag marks the transmitter
                    // side and is read by IsCrosTxSide.
                    discoveredItem.HearingInstrumentViewModel.IsCrosOverlayVisible = isCrosTx;
                }

                // Runs for every monaural assignment, including a null item, so the message and
                // continue state always match the new selection.
                _InstrumentsMessageHandler?.EvaluateInstrumentsMessage();
                EvaluateCanContinueAction?.Invoke(CanContinueWithCurrentSelection());
            }
        }

        private bool IsCrosSideInDBForPP1Products(EarSide side)
        {
            IExistingSessionInformation sessionInformation = side == EarSide.Right ? _HostHandler.RightSessionInformation : _HostHandler.LeftSessionInformation;
            // True only for a stored session with a product, fitting type CROS and mode
            // Transmitter; a missing session gives false.
            return sessionInformation?.Product != null && sessionInformation.FittingType == FittingTypes.CROS && sessionInformation.CrosBiCrosMode == CrosBiCrosModes.Transmitter;
        }

        private bool BothDiscoveredOldPP1(IProduct product, IProduct otherProduct)
        {
            // True only when both products are present and both can transmit; a null on either
            // side gives false.
            if (product != null && product.IsCrosTxSupported)
            {
                return otherProduct != null && otherProduct.IsCrosTxSupported;
            }

            return false;
        }

        private bool OtherProductNotTxCapable(IProduct otherProduct)
        {
            // Example: the other ear supports CROS/BiCROS but cannot transmit, so true; a null
            // product or a transmit-capable one gives false.
            return otherProduct != null && otherProduct.IsCrosBiCrosSupported && !otherProduct.IsCrosTxSupported;
        }

        /// <summary>
        /// Only ever sets the overlay to true; it never clears it on the other side.
        /// </summary>
        private void UpdateCrosOverlayForOtherSide(IProduct product, EarSide side)
        {
            if (product != null && product.IsCrosTxSupported)
            {
                ISelectedDeviceViewModel item = GetSelectedSideViewModel(side);

                if (item?.DiscoveredItem?.HearingInstrumentViewModel != null)
                {
                    item.DiscoveredItem.HearingInstrumentViewModel.IsCrosOverlayVisible = true;
                }
            }
        }

        private void DiscoveredItem_OnIphonePairStatusChanged(DiscoveredItem discoveredItem)
        {
            // Only the not-connectible state removes the item here; unlike IsDevicePairedToIphone,
            // the multi-communication check is not applied.
            if (discoveredItem.DeviceInformation.IsPhonePairedNotConnectible)
            {
                CyveZoLogger.Instance.Log("DetectedDevice::" + discoveredItem.DeviceInformation.SerialNumber + " just got paired to a mobile device and is being removed from screen", Category.Info);
                RemovePhonePairedItem(discoveredItem);
            }
        }

        private bool AreSameProducts(IProduct firstProduct, IProduct secondProduct, string firstSerialNumber, string secondSerialNumber)
        {
            bool result = false;

            // Any null product or serial number makes the result false, so two unknown serials
            // never count as the same device.
            if (!IsAnyOfTheseNull(firstProduct, secondProduct, firstSerialNumber, secondSerialNumber))
            {
                // Both the ProductID and the exact serial string must match.
                result = firstProduct.ProductID == secondProduct.ProductID && firstSerialNumber == secondSerialNumber;
            }

            return result;
        }

        private bool IsAnyOfTheseNull(params object[] objects)
        {
            return objects.Any(x => x == null);
        }

        /// <summary>
        /// Called by an item when the user picks a side for it; a pair is split first so the
        /// partner stays in the list as a single entry.
        /// </summary>
        private void OnAssignSide(DiscoveredItem item, EarSide side)
        {
            PairedDiscoveredListItem pairedDiscoveredListItem = DiscoveredItems.OfType<PairedDiscoveredListItem>().FirstOrDefault(x => x.GetItems().Contains(item));
            if (pairedDiscoveredListItem != null)
            {
                ConvertOtherPairedItemToSingleItemInList(pairedDiscoveredListItem, item);
            }

            // The handler returns void, so the task from AssignDiscoveredItemToSide goes to the
            // Await extension rather than being awaited here.
            AssignDiscoveredItemToSide(item, side).Await();
        }

        private void ConvertOtherPairedItemToSingleItemInList(PairedDiscoveredListItem pairedDiscoveredListItem, DiscoveredItem mainItem)
        {
            // Takes the partner of the item leaving the pair; the paired entry is assumed to hold
            // exactly two different items.
            DiscoveredItem otherItem = pairedDiscoveredListItem.GetItems().First(x => x != mainItem);
            int pairedItemIndex = DiscoveredItems.IndexOf(pairedDiscoveredListItem);
            // Inserting at the paired entry's index before removing it keeps the partner in the
            // same list position.
            DiscoveredItems.Insert(pairedItemIndex, otherItem);
            DiscoveredItems.Remove(pairedDiscoveredListItem);
            // The wrapper is disposed once it is out of the list, since its items now live on
            // elsewhere.
            pairedDiscoveredListItem.Dispose();
        }

        // Unassignment
        private void UnAssignInstrument(DiscoveredItem discoveredItem)
        {
            // Called when a side gives up its instrument; PrepareListItem may merge it with a
            // partner already in the list.
            DiscoveredListItem discoveredListItem = PrepareListItem(discoveredItem);

            // Only a wireless communication device puts the item back, at the top of the list;
            // with a wired one it stays out of the list.
            if (_ConnectionHandler.IsCommunicationDeviceWireless)
            {
                DiscoveredItems.Insert(0, discoveredListItem);
            }

            // Matches the subscription in AssignDiscoveredItemToSide, so an unassigned item no
            // longer changes the continue state.
            discoveredItem.ErrorStateChanged -= OnDiscoveredItemItemErrorStateChanged;

            _InstrumentsMessageHandler.EvaluateInstrumentsMessage();
            EvaluateCanContinueAction?.Invoke(CanContinueWithCurrentSelection());
            _InstrumentsMessageHandler.ClearushToSelectMessage();
        }

        /// <summary>
        /// Returns null for any side other than Left or Right.
        /// </summary>
        private ISelectedDeviceViewModel GetSelectedSideViewModel(EarSide side)
        {
            ISelectedDeviceViewModel selectedSideViewModel = null;

            if (side == EarSide.Left)
            {
                selectedSideViewModel = LeftSelectedDeviceViewModel;
            }
            else if (side == EarSide.Right)
            {
                selectedSideViewModel = RightSelectedDeviceViewModel;
            }

            return selectedSideViewModel;
        }

        [return: MaybeNull]
        private DiscoveredItem GetExistingDiscoveredItem([NotNull] IDeviceInformation deviceInformation)
        {
            return GetListItemFor(deviceInformation) ?? GetSelectedSideItemFor(deviceInformation);
        }

        private bool IsDeviceAlreadyInContext(IDeviceInformation deviceInformation)
        {
            bool result = false;

            foreach (string dataKey in new[] { "LeftDeviceInformation", "RightDeviceInformation" })
            {
                // Both context keys are read; a match on either serial number is enough.
                var deviceInformationModel = _Context.Parameters[dataKey].GetValueAs<IDeviceInformation>();
                if (deviceInformationModel?.SerialNumber == deviceInformation.SerialNumber)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Searches inside paired entries too; serial numbers are compared as strings, and a null
        /// serial matches another null serial.
        /// </summary>
        [return: MaybeNull]
        private DiscoveredItem GetListItemFor(IDeviceInformation deviceInformation) => DiscoveredItems.SelectMany(item => FlattenListItem(item)).FirstOrDefault(x => x.DeviceInformation?.SerialNumber == deviceInformation?.SerialNumber);

        [return: MaybeNull]
        private DiscoveredItem GetSelectedSideItemFor(IDeviceInformation deviceInformation)
        {
            // Either side may be unassigned, so entries can be null and are checked with
            // null-conditional access.
            var selectedItems = new[] { LeftSelectedDeviceViewModel.DiscoveredItem, RightSelectedDeviceViewModel.DiscoveredItem };

            return selectedItems.FirstOrDefault(x => x?.DeviceInformation?.SerialNumber == deviceInformation?.SerialNumber);
        }

        /// <summary>
        /// Turns one list entry into its instruments: both items of a paired entry, or the entry
        /// itself; a null entry gives an empty result.
        /// </summary>
        private IEnumerable<DiscoveredItem> FlattenListItem([NotNull] DiscoveredListItem item)
        {
            var result = new List<DiscoveredItem>();

            if (item != null)
            {
                if (item is PairedDiscoveredListItem pairedDiscoveredListItem)
                {
                    result.AddRange(pairedDiscoveredListItem.GetItems());
                }
                else
                {
                    result.Add(item as DiscoveredItem);
                }
            }

            return result;
        }

        public bool HasAnyDiscoveredItems()
        {
            // Assigned instruments count too, since assignment removes them from DiscoveredItems.
            return DiscoveredItems.Any() || LeftSelectedDeviceViewModel.IsAssigned || RightSelectedDeviceViewModel.IsAssigned;
        }

        private bool IsDevicePairedToIphone(IDeviceInformation deviceInformation)
        {
            // A phone-paired, not connectible instrument is blocked unless its product is known
            // and supports multiple communications.
            if (deviceInformation.IsPhonePairedNotConnectible)
            {
                CyveZoLogger.Instance.Log("DetectedDevice::" + deviceInformation.SerialNumber + " is paired to a mobile device", Category.Info);
                IProduct product = _ConnectionHandler.GetProductFromDeviceInformation(deviceInformation, false);
                // We will add these devices to the list if they are multiple comm supported.
                if (product == null || !product.IsMultipleCommunicationsSupported)
                {
                    return true;
                }
                return false;
            }
            else
            {
                // Reached only when the flag is false, so this returns false.
                return deviceInformation?.IsPhonePairedNotConnectible ?? false;
            }
        }

        /// <summary>
        /// Looks for the item in three places in turn: as a single list entry, inside a paired
        /// entry, or as an assigned side.
        /// </summary>
        private void RemovePhonePairedItem([NotNull] DiscoveredItem discoveredItem)
        {
            if (DiscoveredItems?.Contains(discoveredItem) ?? false)
            {
                DiscoveredItems.Remove(discoveredItem);
            }
            else if (DiscoveredItems?.OfType<PairedDiscoveredListItem>().FirstOrDefault(x => x.GetItems().Contains(discoveredItem)) is PairedDiscoveredListItem pairedListItem)
            {
                // The partner is kept as a single entry in the same list position.
                ConvertOtherPairedItemToSingleItemInList(pairedListItem, discoveredItem);
            }
            else
            {
                IEnumerable<ISelectedDeviceViewModel> selectedDevices = new[] { LeftSelectedDeviceViewModel, RightSelectedDeviceViewModel };
                ISelectedDeviceViewModel selectedDeviceViewModel = selectedDevices.FirstOrDefault(x => x?.DiscoveredItem?.Equals(discoveredItem) ?? false);
                // RemoveCompletely is called on whichever side holds this exact item; nothing
                // happens if neither does.
                selectedDeviceViewModel?.RemoveCompletely();
            }

            if (discoveredItem != null)
            {
                // Clears the callback so the removed item can no longer query side availability.
                discoveredItem.IsPushToSelectAllowed = null;
            }
        }

        private void InitializeInstrumentsMessage()
        {
            // When a TA is in session, no message view model is created and the handler is not
            // initialized here.
            if (!_SessionHandler.IsTAInSession)
            {
                InstrumentsMessageViewModel = _PresentationFactory.CreateLayoutViewModel(LayoutTypes.Information);
                // The dictionary lets the handler check each side's view model when it builds the
                // message.
                InstrumentsMessageViewModel.IsThumbnailSizeRestrictedToTitle = true;
                _InstrumentsMessageHandler.Initialize(
                    InstrumentsMessageViewModel,
                    new Dictionary<EarSide, ISelectedDeviceViewModel>
                    {
                        {EarSide.Left, LeftSelectedDeviceViewModel}, {EarSide.Right, RightSelectedDeviceViewModel}
                    });
            }
        }

        private bool AnySideAssigned()
        {
            // Uses IsAssignedInCurrentDiscovery rather than IsAssigned, so it depends on
            // assignments made during this discovery.
            return LeftSelectedDeviceViewModel.IsAssignedInCurrentDiscovery() || RightSelectedDeviceViewModel.IsAssignedInCurrentDiscovery();
        }

        private bool CanContinueWithCurrentSelection()
        {
            // Continue needs at least one side assigned now, both sides reporting CanContinue and
            // no error in the instruments message handler.
            return AnySideAssigned() && LeftSelectedDeviceViewModel.CanContinue() && RightSelectedDeviceViewModel.CanContinue() && !_InstrumentsMessageHandler.HasError;
        }

        /// <summary>
        /// Example: Left already assigned, so the push-to-select message is shown and false is
        /// returned; Left free gives true with no message; an unknown side gives false.
        /// </summary>
        private bool IsPushToSelectAllowed(EarSide side)
        {
            ISelectedDeviceViewModel selectedDeviceSideVm = GetSelectedSideViewModel(side);
            if (selectedDeviceSideVm != null && selectedDeviceSideVm.IsAssigned)
            {
                _InstrumentsMessageHandler?.ShowPushToSelectMessage();
            }

            return selectedDeviceSideVm != null && !selectedDeviceSideVm.IsAssigned;
        }

        private void OnDiscoveredItemItemErrorStateChanged()
        {
            // Reruns the continue check whenever an assigned item's error state changes.
            EvaluateCanContinueAction?.Invoke(CanContinueWithCurrentSelection());
        }

        /// <summary>
        /// Left is handled before right, and each step is logged after it returns.
        /// </summary>
        public void HandleContinue()
        {
            LeftSelectedDeviceViewModel.HandleContinue();
            CyveZoLogger.Instance.Log("Workflow:: LeftSelectedDeviceViewModel.HandleContinue()", Category.Operational);

            RightSelectedDeviceViewModel.HandleContinue();
            CyveZoLogger.Instance.Log("Workflow:: RightSelectedDeviceViewModel.HandleContinue()", Category.Operational);
        }
    }
}
