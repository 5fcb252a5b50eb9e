/*
 * Backs a popup that lists a fitting session's legacy wireless accessories in three groups (remote
 * controls, Bluetooth bridges and streamers) and lets the user pair or unpair them. Initialize
 * creates the three WirelessAccessories groups, fills them from the session handler's accessory
 * list, and hooks accessory-handler, region-context and aggregator events. RegionContext must
 * already be set by then, because subscribing dereferences it without a null check. DoPairing
 * shows a search dialog on a background task while it awaits the handler's PairAccessories, then
 * OnDoPairingProcessCompleted compares paired counts to choose Paired or NotFound and publishes
 * AccessoryStatusUpdated. The PairingState property is mirrored into the selected group and
 * accessory by OnPropertyChanged, and the _IsSearching and _IsPairingCancelled flags are shared by
 * the dialog, the cancel paths and the completion handler.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Timers;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows;
using System.Windows.Threading;
using System.Collections.ObjectModel;

using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;

using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse2.Accessories.Accessories.Models;
using CyveZo.Fuse2.Accessories.Accessories.Support;
using CyveZo.XPlatform.Logging.Interfaces;
using CommonCategory = CyveZo.XPlatform.Logging.Interfaces.Category;
using CyveZo.XPlatform.Common;
using Prism.Common;
using Unity.Resolution;


namespace CyveZo.Fuse2.Accessories.Accessories.ViewModels
{
    /// <summary>
    /// Acts both as a navigation target and as a dialog view model, and passes itself as the search
    /// dialog's DialogContext, so that dialog binds to this instance's headline, message and cancel
    /// commands.
    /// </summary>
    public class LegacyAccessoryPopupViewModel : BaseViewModel, INavigationAware, ICyveZoDialogAware
    {
        //Constant definitions
        public const int _DefaultTimeoutInSecs = 180;

        //Variable definitions
        private readonly ICyveZoLogger _Logger;
        /// <summary>
        /// Handed to every WirelessAccessories group and every WirelessAccessory built here, so
        /// their text is resolved through the same string service.
        /// </summary>
        private readonly IStringServiceManager _StringServiceManager;

        /// <summary>
        /// Source of the AccessoryDiscovered event and of the PairAccessories, StopPairing and
        /// RefreshAccessories calls, and its Accessories list is what the paired-count label
        /// counts.
        /// </summary>
        private readonly IFittingAPIAccessoriesHandler _AccessoriesHandler;
        /// <summary>
        /// Supplies the accessory list the groups are rebuilt from, the left and right active
        /// products used for connection and support checks, and the flags that set CanModify.
        /// </summary>
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IEventAggregator _EventAggregator;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IFittingAPIProgramsHandler _ProgramsHandler;

        public bool IsSearchDialogExiting { get; set; }

        /// <summary>
        /// Set only by the shutdown event, after which OnNavigatedFrom stops re-reading the
        /// connection state.
        /// </summary>
        private bool _ShuttingDown;

        /// <summary>
        /// True from the moment the search dialog is requested until it returns and
        /// StopSearchingForAccessories runs. The completion handler closes the dialog itself only
        /// while this is still true.
        /// </summary>
        private bool _IsSearching;
        /// <summary>
        /// Set by the search-cancel command, by OnSearchDialogCloseEx, or by a Cancel result from
        /// the search dialog. It routes the completion handler into the cancel path, and DoPairing
        /// clears it once the whole attempt has finished.
        /// </summary>
        private bool _IsPairingCancelled;
        /// <summary>
        /// Starts true so the bridge add/remove controls show until GetAccessories sets it from
        /// what the connected products support.
        /// </summary>
        private bool _IsBTBAddRemoveVisible = true;
        public bool IsBTBAddRemoveVisible
        {
            get { return _IsBTBAddRemoveVisible; }

            set { SetProperty(ref _IsBTBAddRemoveVisible, value); }
        }

        private string _BTBDisplayName;
        public string BTBDisplayName
        {
            get { return _BTBDisplayName; }

            set { SetProperty(ref _BTBDisplayName, value); }
        }

        private string _AccessoriesLabelDisplayName;
        public string AccessoriesLabelDisplayName
        {
            get { return _AccessoriesLabelDisplayName; }

            set { SetProperty(ref _AccessoriesLabelDisplayName, value); }
        }

        /// <summary>
        /// Has no change notification, so it is assigned before the dialog is shown and the dialog
        /// reads the value when it opens.
        /// </summary>
        public ObjectName SearchingDialogHeadline { get; private set; }

        /// <summary>
        /// Set only by UpdateMessageBanners, which either shows the not-assigned text or blanks it
        /// with an empty banner.
        /// </summary>
        private ObjectName _UpperAccessoriesMessage;
        public ObjectName UpperAccessoriesMessage
        {
            get { return _UpperAccessoriesMessage; }

            set { SetProperty(ref _UpperAccessoriesMessage, value); }
        }

        /// <summary>
        /// Carries the pairing or not-found text chosen by UpdateMessageBanners from the selected
        /// group's type and the current PairingState.
        /// </summary>
        private ObjectName _SearchingDialogMessage;
        public ObjectName SearchingDialogMessage
        {
            get { return _SearchingDialogMessage; }

            set { SetProperty(ref _SearchingDialogMessage, value); }
        }

        /// <summary>
        /// UpdateMessageBanners sets this to true in each of its branches.
        /// </summary>
        private bool _ShowRefreshButton;
        public bool ShowRefreshButton
        {
            get { return _ShowRefreshButton; }

            set { SetProperty(ref _ShowRefreshButton, value); }
        }

        private bool _IsBTBVisible;
        public bool IsBTBVisible
        {
            get { return _IsBTBVisible; }

            set { SetProperty(ref _IsBTBVisible, value); }
        }

        private bool _IsStreamersVisible;
        public bool IsStreamersVisible
        {
            get { return _IsStreamersVisible; }

            set { SetProperty(ref _IsStreamersVisible, value); }
        }

        /// <summary>
        /// Set to Undiscovered during initialization, and a Discovering value blocks both the pair
        /// and the unpair commands.
        /// </summary>
        private DiscoveryState _DiscoveryState;
        public DiscoveryState DiscoveryState
        {
            get { return _DiscoveryState; }

            set { SetProperty(ref _DiscoveryState, value); }
        }

        /// <summary>
        /// Defaults to RemoteControl, and DoPairing uses the same value when it is given no
        /// accessory.
        /// </summary>
        private FuseAccessoryType _PairingIconType = FuseAccessoryType.RemoteControl;
        public FuseAccessoryType PairingIconType
        {
            get { return _PairingIconType; }

            set { SetProperty(ref _PairingIconType, value); }
        }
        private bool _ShowPairingIcon;
        public bool ShowPairingIcon
        {
            get { return _ShowPairingIcon; }

            set { SetProperty(ref _ShowPairingIcon, value); }
        }

        /// <summary>
        /// Changing this value also writes it into the selected group and its selected accessory
        /// through OnPropertyChanged, so one assignment updates all three visuals.
        /// </summary>
        private PairingState _PairingState;
        public PairingState PairingState
        {
            get { return _PairingState; }

            set { SetProperty(ref _PairingState, value); }
        }

        /// <summary>
        /// Group being paired, chosen by accessory type in DoPairing. It stays set after pairing,
        /// which lets RetryPairing and the completion handler reach the last attempted accessory.
        /// </summary>
        private WirelessAccessories SelectedWirelessAccessories { get; set; }

        /// <summary>
        /// Recomputed by GetConnectionState, which runs inside each can-execute check and on
        /// product changes, so the value follows the session's active products.
        /// </summary>
        private ConnectionState _ConnectionState;
        public ConnectionState ConnectionState
        {
            get { return _ConnectionState; }

            set { SetProperty(ref _ConnectionState, value); }
        }

        private WirelessAccessories _RemoteControls;
        public WirelessAccessories RemoteControls
        {
            get { return _RemoteControls; }

            set { SetProperty(ref _RemoteControls, value); }
        }

        private WirelessAccessories _BluetoothBridges;
        public WirelessAccessories BluetoothBridges
        {
            get { return _BluetoothBridges; }

            set { SetProperty(ref _BluetoothBridges, value); }
        }

        private WirelessAccessories _Streamers;
        public WirelessAccessories Streamers
        {
            get { return _Streamers; }

            set { SetProperty(ref _Streamers, value); }
        }

        /// <summary>
        /// Context object taken from the dialog parameters. Unpair requests, session reloads and
        /// the AccessoriesUpdated event all go through it.
        /// </summary>
        private AccessoriesContext _RegionContext;
        public AccessoriesContext RegionContext
        {
            get { return _RegionContext; }

            set { SetProperty(ref _RegionContext, value); }
        }

        //Public commands
        public ICommand LegacyAccessorySearchCancelCommand { get; }
        public ICommand AccessorySlotCancelCommand { get; }
        public ICommand CancelPairingCommand { get; }
        public ICommand InitiatePairingCommand { get; }
        public ICommand RetryPairingCommand { get; }
        public ICommand LegacyAccessoryPairingDoneCommand { get; }
        public ICommand UnPairAccessoryCommand { get; }

        /// <summary>
        /// Only stores the services and builds the commands. Groups, events and state are set up
        /// later by Initialize.
        /// </summary>
        public LegacyAccessoryPopupViewModel(
            IEventAggregator eventAggregator,
            ICyveZoLogger logger,
            ICyveZoDialogService cyvezoDialogService,
            IStringServiceManager stringServiceManager,
            IFittingAPIAccessoriesHandler accessoriesHandler,
            IFittingAPISessionPropertiesHandler session,
            IFittingAPIConnectionHandler connectionHandler,
            IFittingAPIProgramsHandler programsHandler) : base(stringServiceManager, cyvezoDialogService)
        {
            _SessionHandler = session;
            _Logger = logger;
            _StringServiceManager = stringServiceManager;
            _EventAggregator = eventAggregator;
            _AccessoriesHandler = accessoriesHandler;
            _ConnectionHandler = connectionHandler;
            _ProgramsHandler = programsHandler;

            // The async handlers are wrapped with the Await extension because DelegateCommand
            // takes a void action.
            LegacyAccessoryPairingDoneCommand = new DelegateCommand(() => OnLegacyAccessoryPairingDoneCommand().Await());
            LegacyAccessorySearchCancelCommand = new DelegateCommand(() => OnLegacyAccessorySearchCancelCommand().Await());
            AccessorySlotCancelCommand = new DelegateCommand(() => OnAccessorySlotCancel().Await());
            // The cancel and retry predicates return true, so those two commands stay enabled
            // whatever the connection or pairing state.
            CancelPairingCommand = new DelegateCommand(() => CancelPairingExecuted().Await(), CanCancelPairing);
            // The pair and unpair commands take the clicked WirelessAccessory as their command
            // parameter, and their predicates receive the same object.
            InitiatePairingCommand = new DelegateCommand<WirelessAccessory>((acc) => InitiatePairingExecuted(acc).Await(), CanInitiatePairing);
            RetryPairingCommand = new DelegateCommand(RetryPairingExecuted, CanRetryPairing);
            UnPairAccessoryCommand = new DelegateCommand<WirelessAccessory>((acc) => UnPairAccessoryExecuted(acc).Await(), CanExecuteUnPairAccessory);
        }

        /// <summary>
        /// The order matters: InitializeAccessories must create the groups before GetAccessories
        /// assigns their Accessories collections, and the groups must be filled before
        /// UpdateMessageBanners checks whether all of them are empty.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            // Registers the IDs in the nested StringIDs class so GetString can resolve them in
            // this view model.
            AddStrings(typeof(StringIDs));

            InitializeAccessories();

            GetAccessories();
            SuscribeToEvents();
            GetConnectionState();
            UpdateMessageBanners();

            DiscoveryState = DiscoveryState.Undiscovered;
            PairingState = PairingState.Unpaired;
            // CanModify is false when the session cannot be modified or when IsTAInSession is set,
            // and both the pair and unpair predicates need it true.
            CanModify = _SessionHandler.CanModifySession && !_SessionHandler.IsTAInSession;
        }

        public override Task OnDialogOpened(IDialogParameters parameters)
        {
            // With null parameters, or without a DialogContext entry, RegionContext becomes null,
            // and only the null-conditional uses of it tolerate that.
            RegionContext = parameters?.SafeTryGetValue<AccessoriesContext>("DialogContext");
            return base.OnDialogOpened(parameters);
        }

        /// <summary>
        /// CloseSearchingDialog sets PairingState to Unpaired and reloads the groups. NotFound is
        /// assigned afterwards so it wins, and the cancel flag is then set for the pending
        /// completion handler.
        /// </summary>
        private async Task OnLegacyAccessorySearchCancelCommand()
        {
            await CloseSearchingDialog();
            PairingState = PairingState.NotFound;
            _IsPairingCancelled = true;
        }

        private bool CanExecuteUnPairAccessory(WirelessAccessory waAccessory)
        {
            // A null accessory counts as Unpaired, so it passes the NotFound check. Only an
            // accessory whose visual state is NotFound is blocked by it.
            var pairingAcc = waAccessory?.PairingStateVisual ?? PairingState.Unpaired;

            // Re-reading the connection state here keeps the predicate current without a separate
            // connection event, at the cost of a property change whenever the state differs.
            GetConnectionState();
            return ConnectionState == ConnectionState.Connected &&
                   DiscoveryState != DiscoveryState.Discovering &&
                   PairingState != PairingState.Pairing &&
                   pairingAcc != PairingState.NotFound &&
                   CanModify;
        }

        /// <summary>
        /// Maps the accessory's type to its group; any type outside the listed cases leaves the
        /// group null, and nothing is sent. The unpair itself is delegated to
        /// RegionContext.RequestUnpairAccessory.
        /// </summary>
        private async Task UnPairAccessoryExecuted(WirelessAccessory wirelessAccessory)
        {
            if (wirelessAccessory?.Accessory == null) return;

            int index = 0;
            WirelessAccessories selectedAcc;
            switch (wirelessAccessory.Accessory.Type)
            {
                case FuseAccessoryType.BTB:
                    selectedAcc = BluetoothBridges;
                    break;
                case FuseAccessoryType.RemoteControl:
                    selectedAcc = RemoteControls;
                    break;
                case FuseAccessoryType.Streamer:
                case FuseAccessoryType.SASStreamer:
                case FuseAccessoryType.StreamerPlus:
                case FuseAccessoryType.StreamerPro:
                case FuseAccessoryType.LegacyStreamer:
                    selectedAcc = Streamers;
                    // Looks up the streamer's position in the list by reference equality, so it
                    // only matches an instance from the current Streamers collection.
                    for (var i = 0; i < Streamers.Accessories.Count; i++)
                    {
                        if (Streamers.Accessories[i] == wirelessAccessory)
                        {
                            index = i;
                            break;
                        }
                    }

                    break;
                default:
                    selectedAcc = null;
                    break;
            }

            if (selectedAcc != null)
            {
                // When RegionContext is null the expression yields a completed task, so the
                // command finishes without doing anything.
                await (RegionContext?.RequestUnpairAccessory(wirelessAccessory) ?? Task.CompletedTask);
            }
        }

        /// <summary>
        /// Repeats DoPairing for the accessory chosen in the last attempt. Before any pairing has
        /// run, SelectedWirelessAccessories is null and the command does nothing.
        /// </summary>
        private void RetryPairingExecuted()
        {
            if (SelectedWirelessAccessories?.SelectedAccessory != null)
            {
                _Logger.Log("LeagcyAccessoriesPopupViewModel:RetryPairing Executed", CommonCategory.Debug);
                DoPairing(SelectedWirelessAccessories.SelectedAccessory).Await();
            }
        }

        private bool CanRetryPairing()
        {
            return true;
        }

        /// <summary>
        /// Only marks the attempt as cancelled; closing the dialog and resetting the visuals are
        /// left to the completion handler's cancel path.
        /// </summary>
        private void OnSearchDialogCloseEx()
        {
            _IsPairingCancelled = true;
        }

        private Task InitiatePairingExecuted(WirelessAccessory wirelessAccessory)
        {
            // Accessories without an underlying Accessory are ignored here, which keeps DoPairing
            // from receiving one.
            if (wirelessAccessory?.Accessory == null) return Task.CompletedTask;

            return DoPairing(wirelessAccessory);
        }

        /// <summary>
        /// Pairing needs a connected product, no pairing or discovery already running, and a
        /// modifiable session. The connection state is refreshed first, as in the unpair predicate.
        /// </summary>
        private bool CanInitiatePairing(WirelessAccessory wirelessAccessory)
        {
            GetConnectionState();
            return ConnectionState == ConnectionState.Connected &&
                   PairingState != PairingState.Pairing &&
                   DiscoveryState != DiscoveryState.Discovering &&
                   CanModify;
        }

        /// <summary>
        /// The Done button closes the popup without touching pairing state.
        /// </summary>
        private Task OnLegacyAccessoryPairingDoneCommand()
        {
            return RaiseRequestClose();
        }

        /// <summary>
        /// Resets the pairing state, then refreshes from the handler when connected and rebuilds
        /// the groups.
        /// </summary>
        private Task OnAccessorySlotCancel()
        {
            PairingState = PairingState.Unpaired;
            return RefreshAndReloadAccessories();
        }

        private Task CancelPairingExecuted()
        {
            return CloseSearchingDialog();
        }

        private bool CanCancelPairing()
        {
            return true;
        }

        /// <summary>
        /// Unsubscribes at once, so later aggregator events no longer reach this instance, and the
        /// flag stops further connection-state reads on navigation.
        /// </summary>
        private void OnShutDownRequest(ShutDownRequest shutdownRequest)
        {
            _ShuttingDown = true;
            UnsuscribeToEvents();
        }

        /// <summary>
        /// Both arguments are ignored: any discovery report closes the search dialog, which also
        /// resets PairingState to Unpaired and reloads the groups.
        /// </summary>
        private void AccessoryDiscovered(bool result, FuseAccessory detectInfo)
        {
            CloseSearchingDialog().Await();
        }

        /// <summary>
        /// A connection change on either ear closes the whole popup.
        /// </summary>
        private Task OnConnectionStatusChanged(EarSide side)
        {
            return RaiseRequestClose();
        }

        private Task OnInstrumentReadCompleted(EventArgs obj)
        {
            return RefreshAndReloadAccessories();
        }

        private Task OnHostLoadCompleted(EventArgs obj)
        {
            return RefreshAndReloadAccessories();
        }

        /// <summary>
        /// Re-reads the connection state first, so the refresh inside RefreshAndReloadAccessories
        /// only calls the handler while a product is still connected.
        /// </summary>
        private Task OnProductClearedEvent(EventArgs<EarSide> obj)
        {
            GetConnectionState();
            if ((_SessionHandler.RightActiveProduct == null || !_SessionHandler.RightActiveProduct.IsConnected)
                && (_SessionHandler.LeftActiveProduct == null || !_SessionHandler.LeftActiveProduct.IsConnected))
            {
                return RefreshAndReloadAccessories();
            }
            return RefreshAndReloadAccessories();
        }

        /// <summary>
        /// RegionContext must be non-null here. The aggregator subscriptions use named wrapper
        /// methods so that UnsuscribeToEvents can pass the same delegates back to Unsubscribe.
        /// </summary>
        private void SuscribeToEvents()
        {
            _AccessoriesHandler.AccessoryDiscovered += AccessoryDiscovered;
            RegionContext.AccessoriesUpdated += RegionContext_AccessoriesUpdated;

            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<ConnectionStatusChangedEvent>()
                               ?.Subscribe(OnConnectionStatusChangedHandler);
                _EventAggregator.GetEvent<InstrumentReadCompletedEvent>()
                               ?.Subscribe(OnInstrumentReadCompletedHandler);
                _EventAggregator.GetEvent<HostLoadCompletedEvent>()
                               ?.Subscribe(OnHostLoadCompletedHandler);
                _EventAggregator.GetEvent<ProductClearedEvent>()
                               ?.Subscribe(OnProductClearedEventHandler);
                _EventAggregator.GetEvent<ShuttingDownEvent>()
                               ?.Subscribe(OnShutDownRequest);
            }
        }

        /// <summary>
        /// Runs on shutdown and again from Dispose, and it removes exactly the handlers that
        /// SuscribeToEvents added.
        /// </summary>
        private void UnsuscribeToEvents()
        {
            _AccessoriesHandler.AccessoryDiscovered -= AccessoryDiscovered;
            RegionContext.AccessoriesUpdated -= RegionContext_AccessoriesUpdated;

            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<ConnectionStatusChangedEvent>()
                               ?.Unsubscribe(OnConnectionStatusChangedHandler);
                _EventAggregator.GetEvent<InstrumentReadCompletedEvent>()
                               ?.Unsubscribe(OnInstrumentReadCompletedHandler);
                _EventAggregator.GetEvent<HostLoadCompletedEvent>()
                               ?.Unsubscribe(OnHostLoadCompletedHandler);
                _EventAggregator.GetEvent<ProductClearedEvent>()
                               ?.Unsubscribe(OnProductClearedEventHandler);
                _EventAggregator.GetEvent<ShuttingDownEvent>()
                               ?.Unsubscribe(OnShutDownRequest);
            }
        }

        /// <summary>
        /// These wrappers adapt the Task-returning handlers to the void callbacks that Prism's
        /// Subscribe takes.
        /// </summary>
        private void OnConnectionStatusChangedHandler(EarSide side) => OnConnectionStatusChanged(side).Await();

        private void OnInstrumentReadCompletedHandler(EventArgs args) => OnInstrumentReadCompleted(args).Await();

        private void OnHostLoadCompletedHandler(EventArgs args) => OnHostLoadCompleted(args).Await();

        private void OnProductClearedEventHandler(EventArgs<EarSide> args) => OnProductClearedEvent(args).Await();

        /// <summary>
        /// Another view changed the context's accessories, so only the paired-count label needs
        /// recounting here.
        /// </summary>
        private void RegionContext_AccessoriesUpdated(object sender, EventArgs e)
        {
            UpdateAccessoriesLabelDisplayName();
        }

        /// <summary>
        /// Finds the product's program whose ProgramIndex is 6, splits its DisplayName on ';',
        /// shifts the entries via ParseDisplayName, stores the result back and returns it. Returns
        /// null when there is no product, no such program or no name.
        /// </summary>
        private string UpdateSASDisplayName(IActiveProduct activeProduct, int index)
        {
            if (activeProduct != null)
            {
                var sasProgram = activeProduct.AllPrograms.FirstOrDefault(p => p != null && p.ProgramIndex == 6);
                if (!string.IsNullOrEmpty(sasProgram?.DisplayName))
                {
                    sasProgram.DisplayName = ParseDisplayName(sasProgram.DisplayName.Split(';'), index);
                    return sasProgram.DisplayName;
                }
            }
            return null;
        }

        /// <summary>
        /// Shifts each entry from index onward one place left when a paired streamer exists at
        /// accessory position i or later (j + i runs from i upward and out-of-range positions
        /// fail), then blanks the last entry. Example with "A;B;C", index 0, and a paired streamer
        /// at position 0: the result is "B;C;". With no paired streamer the result is "A;B;". A
        /// single entry always becomes empty.
        /// </summary>
        private string ParseDisplayName(string[] displayNames, int index)
        {
            for (var i = index; i < displayNames.Length - 1; i++)
            {
                for (int j = 0; j < _SessionHandler.Accessories.Count; j++)
                {
                    if (CheckIfNextAccessoryIsStreamerAndPaired(j + i))
                    {
                        displayNames[i] = displayNames[i + 1];
                        break;
                    }
                }
            }
            displayNames[displayNames.Length - 1] = string.Empty;
            return string.Join(";", displayNames);
        }

        /// <summary>
        /// Check to make sure an accessory exists and is a paired streamer type
        /// </summary>
        private bool CheckIfNextAccessoryIsStreamerAndPaired(int accessoryIndex)
        {
            // If the session handler or its list is null, the lifted int? comparison is false and
            // the method returns false, with no exception.
            bool isPairedStreamer = false;
            if (accessoryIndex >= 0
                && accessoryIndex < _SessionHandler?.Accessories?.Count)
            {
                FuseAccessory acc = _SessionHandler.Accessories[accessoryIndex];
                isPairedStreamer = IsStreamerAccessory(acc) && acc.IsPaired;
            }
            return isPairedStreamer;
        }

        /// <summary>
        /// Used when adding or removing an accessory in the left panel's SAS
        /// </summary>
        private void CheckAccessoryToRemoveDisplayName(FuseAccessory accessory)
        {
            if (_SessionHandler.Accessories == null || accessory == null)
                return;

            // only needs to happen when streamer is updated
            if (IsStreamerAccessory(accessory))
            {
                // int.MinValue is the value this code treats as "type not found", and in that case
                // no name is changed.
                var index = _SessionHandler.Accessories.GetIndexByType(accessory, accessory.Type);
                // something is very wrong if this negitive. It most likely means the enum was added or rewritten
                // which would be a big mistake as this enum is used for comparisson across write downs
                if (index != int.MinValue)
                {
                    var result = UpdateSASDisplayName(_SessionHandler.RightActiveProduct, index);
                    // if the above returns null-empty then the right ear was not =connected
                    if (result == null)
                    {
                        UpdateSASDisplayName(_SessionHandler.LeftActiveProduct, index);
                    }
                    else
                    {
                        // Copying the right product's result keeps both ears' program names
                        // identical instead of shifting the left one a second time.
                        UpdateSASDisplayName(_SessionHandler.LeftActiveProduct, result);
                    }
                }
            }
        } 
        
        /// <summary>
        /// Overload that writes a ready-made name into the program whose ProgramIndex is 6, turning
        /// null into an empty string.
        /// </summary>
        private void UpdateSASDisplayName(IActiveProduct activeProduct, string displayName)
        {
            if (activeProduct != null)
            {
                var sasProgram = activeProduct.AllPrograms.FirstOrDefault(p => p != null && p.ProgramIndex == 6);
                if (sasProgram != null)
                {
                    sasProgram.DisplayName = displayName ?? string.Empty;
                }
            }
        }

        // During pending operation, set the visuals back to normal, if they disconnect in the middle of pending
        void InitializePairingStateVisuals()
        {
            // Only each group's SelectedAccessory is checked, since that is the one a previous
            // cancel marked NotFound.
            if ((BluetoothBridges?.SelectedAccessory?.PairingStateVisual == PairingState.NotFound))
                BluetoothBridges.SelectedAccessory.PairingStateVisual = PairingState.Unpaired;

            if ((RemoteControls?.SelectedAccessory?.PairingStateVisual == PairingState.NotFound))
                RemoteControls.SelectedAccessory.PairingStateVisual = PairingState.Unpaired;

            if ((Streamers?.SelectedAccessory?.PairingStateVisual == PairingState.NotFound))
                Streamers.SelectedAccessory.PairingStateVisual = PairingState.Unpaired;
        }

        /// <summary>
        /// Runs after the search dialog returns, however it closed. It stops the handler's pairing
        /// and clears _IsSearching, and only a Cancel result marks the attempt as cancelled, so a
        /// null result leaves the flag unchanged.
        /// </summary>
        private Task StopSearchingForAccessories(IDialogResult dialogResult)
        {
            _AccessoriesHandler.StopPairing();
            _IsSearching = false;
            if (dialogResult?.Result == ButtonResult.Cancel)
            {
                _IsPairingCancelled = true;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// The headline and the searching flag are set before the dialog opens, and the await only
        /// resumes once the dialog has closed.
        /// </summary>
        private async Task ShowSearchingDialog(string strHeadline)
        {
            SearchingDialogHeadline = GetString(strHeadline);
            _IsSearching = true;

            var dialogParameters = new DialogParameters
            {
                { "Title", GetString(StringIDs.SearchingForAccessory) },
                { "DialogContext", this}
            };

            // When the dialog service is null, an empty DialogResult stands in so
            // StopSearchingForAccessories still runs and clears the searching flag.
            IDialogResult result = await (CyveZoDialogService?.ShowDialogAsync("LegacyAccessorySearchDialog", dialogParameters, true) ?? Task.FromResult<IDialogResult>(new DialogResult()));
            await StopSearchingForAccessories(result);
        }

        /// <summary>
        /// Chooses the group and selected accessory from the accessory's type, starts the search
        /// dialog without waiting for it, awaits the handler's pairing of that type and channel,
        /// then runs the completion handler on the UI dispatcher.
        /// </summary>
        private async Task DoPairing(WirelessAccessory accessory)
        {
            try
            {
                int accChannel = 0;
                string headLine = string.Empty;

                //before moving on to actual pairing process, set accessories pairingVisual state as NotFound, if applicaple, to Unpaired
                // This is bc it was set to NotFound in previous pairing Cancel of another accessory
                InitializePairingStateVisuals();

                // Falls back to RemoteControl for the icon when no accessory is passed.
                PairingIconType = accessory?.AccessoryType ?? FuseAccessoryType.RemoteControl;

                // Confgiure for the specific accessory 
                switch (accessory.Accessory.Type)
                {
                    case FuseAccessoryType.BTB:
                        headLine = StringIDs.SearchingBTB;
                        // Picks the same instance from the group, or null if the group has been
                        // rebuilt since the button was bound.
                        BluetoothBridges.SelectedAccessory = BluetoothBridges.Accessories.FirstOrDefault(x => x == accessory);
                        SelectedWirelessAccessories = BluetoothBridges;
                        break;
                    case FuseAccessoryType.RemoteControl:
                        headLine = StringIDs.SearchingRemote;
                        RemoteControls.SelectedAccessory = RemoteControls.Accessories.FirstOrDefault(x => x == accessory);
                        SelectedWirelessAccessories = RemoteControls;
                        break;
                    case FuseAccessoryType.Streamer:
                    case FuseAccessoryType.SASStreamer:
                    case FuseAccessoryType.StreamerPlus:
                    case FuseAccessoryType.StreamerPro:
                    case FuseAccessoryType.LegacyStreamer:
                        // Matches streamers by Channel and rewrites the passed accessory's Channel
                        // to the matching list index. With no break, the last match wins. For
                        // example, streamers built with channels 0, 1 and 2 and a clicked channel
                        // of 1 give accChannel 1.
                        for (int i = 0; i < Streamers.Accessories.Count; i++)
                        {
                            if (Streamers.Accessories[i].Channel == accessory.Channel)
                            {
                                Streamers.SelectedAccessory = Streamers.Accessories[i];
                                SelectedWirelessAccessories = Streamers;
                                accessory.Channel = i;
                                accChannel = i;
                            }
                        }

                        headLine = StringIDs.SearchingStreamer;
                        break;
                    default:
                        SelectedWirelessAccessories = null;
                        break;
                }

                // An unknown accessory type leaves the group null, so no pairing starts, although
                // the cancel flag is still cleared below.
                if (SelectedWirelessAccessories != null)
                {
                    int timeoutInSecs = _DefaultTimeoutInSecs;

                    //Set pairing visual
                    PairingState = PairingState.Pairing;
                    CommunicationStatusMessage result = CommunicationStatusMessage.None;

                    // The dialog task is not awaited, so PairAccessories starts while the dialog
                    // is open. When the dialog closes, whether by the user or by the completion
                    // handler, its result goes through StopSearchingForAccessories.
                    Task.Run(async () => await ShowSearchingDialog(headLine));

                    //Pair all the accessories of the selected type
                    CommunicationStatusMessage statusMessage = await _AccessoriesHandler.PairAccessories(SelectedWirelessAccessories.Type, accChannel, timeoutInSecs);
                    result = statusMessage;

                    // Dispatcher.Invoke returns the Task produced on the UI thread, and awaiting
                    // it makes DoPairing wait for the completion handler before it clears the
                    // cancel flag.
                    await Application.Current.Dispatcher.Invoke(() => OnDoPairingProcessCompleted(result));
                }
            }
            catch (Exception ex)
            {
                // Any exception during pairing or completion is only logged, and the cancel flag
                // is still reset afterwards.
                CyveZoLogger.Instance.LogException(ex);
            }

            // Pairing is not in progress, so no more PairingCancellation
            _IsPairingCancelled = false;
        }

        /// <summary>
        /// Resets selected acc when pairing cancelled
        /// </summary>
        private void CancelPairingSelectedAccessory()
        {
            PairingState originalPairingState = SelectedWirelessAccessories.PairedCount > 0
                                            ? PairingState.Paired
                                            : PairingState.Unpaired;;
            // HACK: work around not found messsage being out of sync with the cancel response
            var notFound = PairingState.NotFound;
            // Assigning NotFound also copies it into the selected group and accessory through
            // OnPropertyChanged. The explicit assignments below write the same value again.
            PairingState = notFound;

            _Logger.Log("LegacyAccessoriesPopupViewModel: Pairing Process Cancelled", CommonCategory.Debug);
            if (SelectedWirelessAccessories != null)
            {
                _Logger.Log("LegacyAccessoriesPopupViewModel:PairingProcess - Accessory not Found", CommonCategory.Debug);
                SelectedWirelessAccessories.PairingState = notFound;

                if (SelectedWirelessAccessories.SelectedAccessory != null)
                {
                    SelectedWirelessAccessories.SelectedAccessory.PairingStateVisual = notFound;

                    WirelessAccessory toReload;
                    // Legacy streamers share types, so the entry to mark is matched by its channel
                    // label. Other types take the first accessory of the same type.
                    if (AccessoryTypes.LegacyStreamerTypes.Contains(SelectedWirelessAccessories.SelectedAccessory.AccessoryType))
                    {
                        toReload = SelectedWirelessAccessories.Accessories?.FirstOrDefault(acc => acc.ChannelDisplay == SelectedWirelessAccessories.SelectedAccessory.ChannelDisplay);
                    }
                    else
                    {
                        toReload = SelectedWirelessAccessories.Accessories?.FirstOrDefault(acc => acc.AccessoryType == SelectedWirelessAccessories.SelectedAccessory.AccessoryType);
                    }

                    // toReload can be a different instance from SelectedAccessory when the list
                    // was rebuilt, so both are marked NotFound.
                    if(toReload != null)
                        toReload.PairingStateVisual = notFound;
                }
            }
            else
            {
                _Logger.Log("LeagcyAccessoriesPopupViewModel:PairingProcess failed.", CommonCategory.Debug);
            }
        }

        /// <summary>
        /// Runs on the UI thread after PairAccessories returns. It closes the dialog if it is still
        /// open, applies either the cancel result or the paired-count comparison, then publishes
        /// the outcome.
        /// </summary>
        private async Task OnDoPairingProcessCompleted(CommunicationStatusMessage result)
        {
            try
            {
                // Closing the dialog here resumes ShowSearchingDialog, which calls
                // StopSearchingForAccessories and clears _IsSearching.
                if (_IsSearching)
                {
                    // Workaround #1
                    // From the docs it says _IsPairingCancelled must be used to check if it got stopped',
                    // but it seems that we can also use that we manually are stopping it,
                    // if we manually stopeed it, it is because we cancelled or we found the instrument.
                    await (CyveZoDialogService?.RaiseRequestCloseDialogAsync("LegacyAccessorySearchDialog", null) ?? Task.CompletedTask);
                }

                if (_IsPairingCancelled)
                {
                    // A cancelled attempt skips the refresh and the banner update and goes
                    // straight to marking the selection NotFound.
                    CancelPairingSelectedAccessory();
                }
                else
                {
                    switch (result)
                    {
                        // Every status value takes the same refresh path; None only adds an
                        // information log line.
                        case CommunicationStatusMessage.None:
                        default:
                            // Refresh the accessories
                            await _AccessoriesHandler.RefreshAccessories();

                            if (SelectedWirelessAccessories != null)
                            {
                                // HACK: Workaround #2, if none are added, will show Found, so we need to check before proceeding
                                //      (get accessories only way to check)
                                PairingState pairingState = PairingState.Unpaired;

                                // get current pair count
                                int prevPairCount = SelectedWirelessAccessories.Accessories.Count(p => p.PairingStateVisual == PairingState.Paired);

                                // The rebuild replaces the group's Accessories collection with new
                                // instances built from the session list that RefreshAccessories
                                // has just updated.
                                GetAccessories(); //GetAccessories needs to be called explicitly to update BluetoothBridges 

                                // get new pair count
                                int newPairCount = SelectedWirelessAccessories.Accessories.Count(p => p.PairingStateVisual == PairingState.Paired);

                                // if nothing found, go to unpaired, otherwise, just set paired
                                if (prevPairCount == newPairCount)
                                {
                                    pairingState = PairingState.NotFound;
                                }
                                else if (SelectedWirelessAccessories.PairedCount > 0)
                                {
                                    pairingState = PairingState.Paired;
                                }

                                SelectedWirelessAccessories.PairingState = pairingState;
                                if (SelectedWirelessAccessories.SelectedAccessory != null)
                                    SelectedWirelessAccessories.SelectedAccessory.PairingStateVisual = pairingState;
                                // This assignment raises OnPropertyChanged, which copies the same
                                // state into the group and its selection again.
                                PairingState = pairingState;
                            }
                            else
                            {
                                // The throw is caught below and only logged, so no status event is
                                // published in that case.
                                throw new Exception("You forgot to set SelectedWirelessAccessories!");
                            }

                            if (result == CommunicationStatusMessage.None)
                            {
                                _Logger.Log($"LeagcyAccessoriesPopupViewModel: Pairing of {SelectedWirelessAccessories.SelectedAccessory?.AccessoryType} Completed", CommonCategory.Information);
                            }

                            // The context reloads from the session first, then the groups are
                            // rebuilt so they reflect that reload.
                            RegionContext?.ReloadAccessoriesFromSession();
                            GetAccessories();

                            break;
                    }
                    UpdateMessageBanners();
                }

                // The accessory is looked up by channel because the list instances were replaced.
                // Bridges and remotes are built with channel 0, so for them this is the first
                // entry of the group.
                var acc = SelectedWirelessAccessories.Accessories.FirstOrDefault(acc => acc.Channel == SelectedWirelessAccessories.SelectedAccessory.Channel);

                // The cancel flag is still set at this point, because DoPairing clears it only
                // after this handler returns, so the published action reports a cancellation
                // correctly.
                _EventAggregator.GetEvent<AccessoryStatusUpdated>()
                    .Publish(new AccessoryUpdatePayload() {
                        StatusMessage = result, 
                        Accessory = acc, 
                        PairingAction = _IsPairingCancelled ? AccessoryPairingAction.PairingCancelled : AccessoryPairingAction.Pairing });
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        /// <summary>
        /// The handler is only asked to refresh while a product is connected. The groups are
        /// rebuilt either way from whatever the session list holds.
        /// </summary>
        private async Task RefreshAndReloadAccessories()
        {
            if (ConnectionState == ConnectionState.Connected)
            {
                await _AccessoriesHandler.RefreshAccessories();
            }

            ReloadAccessories();
        }

        /// <summary>
        /// Rebuilds the groups and banners, then derives each group's state from its PairedCount:
        /// for example, 2 gives Paired and 0 gives Unpaired. NotFound is never produced here.
        /// </summary>
        private void ReloadAccessories()
        {
            GetAccessories();
            UpdateMessageBanners();

            RemoteControls.PairingState = RemoteControls.PairedCount > 0
                                          ? PairingState.Paired
                                          : PairingState.Unpaired;
            BluetoothBridges.PairingState = BluetoothBridges.PairedCount > 0
                                          ? PairingState.Paired
                                          : PairingState.Unpaired;
            Streamers.PairingState = Streamers.PairedCount > 0
                                          ? PairingState.Paired
                                          : PairingState.Unpaired;

            _Logger.Log("LeagcyAccessoriesPopupViewModel:RefreshPairing Executed", CommonCategory.Debug);
        }

        private void UpdateMessageBanners()
        {
            // emptyBanner is the value used to blank a banner.
            ObjectName emptyBanner = new ObjectName(-1, string.Empty);

            // A null group gives a null Count, which never equals 0, so the not-assigned message
            // needs all three groups present and empty.
            if (RemoteControls?.Accessories?.Count == 0 &&
                BluetoothBridges?.Accessories?.Count == 0 &&
                Streamers?.Accessories?.Count == 0)
            {
                UpperAccessoriesMessage = GetString(StringIDs.AccessoriesNotAssigned);
                SearchingDialogMessage = emptyBanner;

                ShowRefreshButton = true;
                ShowPairingIcon = false;
                return;
            }

            // Only the BTB, RemoteControl and Streamer types have messages. The groups are created
            // with exactly these types, and any other type falls through to the next block.
            if (PairingState == PairingState.Pairing && SelectedWirelessAccessories != null)
            {
                PairingIconType = SelectedWirelessAccessories.Type;
                ShowRefreshButton = true;
                ShowPairingIcon = true;
                switch (SelectedWirelessAccessories.Type)
                {
                    case FuseAccessoryType.BTB:
                        UpperAccessoriesMessage = emptyBanner;
                        SearchingDialogMessage = GetString(StringIDs.PairingBTB);
                        return;
                    case FuseAccessoryType.RemoteControl:
                        UpperAccessoriesMessage = emptyBanner;
                        SearchingDialogMessage = GetString(StringIDs.PairingRemote);
                        return;
                    case FuseAccessoryType.Streamer:
                        UpperAccessoriesMessage = emptyBanner;
                        SearchingDialogMessage = GetString(StringIDs.PairingStreamer);
                        return;
                }
            }

            if (PairingState == PairingState.NotFound && SelectedWirelessAccessories != null)
            {
                PairingIconType = SelectedWirelessAccessories.Type;
                ShowRefreshButton = true;
                ShowPairingIcon = true;
                switch (SelectedWirelessAccessories.Type)
                {
                    case FuseAccessoryType.BTB:
                        UpperAccessoriesMessage = emptyBanner;
                        SearchingDialogMessage = GetString(StringIDs.BTBNotFound);
                        return;
                    case FuseAccessoryType.RemoteControl:
                        UpperAccessoriesMessage = emptyBanner;
                        SearchingDialogMessage = GetString(StringIDs.RemoteNotFound);
                        return;
                    case FuseAccessoryType.Streamer:
                        UpperAccessoriesMessage = emptyBanner;
                        SearchingDialogMessage = GetString(StringIDs.StreamerNotFound);
                        return;
                }
            }

            // Neither pairing nor not-found applies, so both banners are blanked and the pairing
            // icon is hidden.
            UpperAccessoriesMessage = emptyBanner;
            SearchingDialogMessage = emptyBanner;
            ShowRefreshButton = true;
            ShowPairingIcon = false;
        }

        /// <summary>
        /// Starts from Disconnected. With both products present, both must be connected; with one,
        /// that one must be; with none, the state stays Disconnected.
        /// </summary>
        private void GetConnectionState()
        {
            ConnectionState = ConnectionState.Disconnected;
            if (_SessionHandler.LeftActiveProduct != null && _SessionHandler.RightActiveProduct != null)
            {
                if (_SessionHandler.RightActiveProduct.IsConnected && _SessionHandler.LeftActiveProduct.IsConnected)
                {
                    ConnectionState = ConnectionState.Connected;
                }
            }
            else if (_SessionHandler.RightActiveProduct != null)
            {
                if (_SessionHandler.RightActiveProduct.IsConnected)
                {
                    ConnectionState = ConnectionState.Connected;
                }
            }
            else if (_SessionHandler.LeftActiveProduct != null)
            {
                if (_SessionHandler.LeftActiveProduct.IsConnected)
                {
                    ConnectionState = ConnectionState.Connected;
                }
            }
        }

        /// <summary>
        /// The dialog service is called without a null check here. After the dialog closes, the
        /// state resets to Unpaired and the groups are rebuilt.
        /// </summary>
        private async Task CloseSearchingDialog()
        {
            await CyveZoDialogService.RaiseRequestCloseDialogAsync("LegacyAccessorySearchDialog", null);
            // set the pairing state visual to unpaired ---
            PairingState = PairingState.Unpaired;
             ReloadAccessories();
        }

        /// <summary>
        /// The collections are cleared and replaced only when the session list exists. The label
        /// and the bridge button visibility are updated in either case.
        /// </summary>
        private void GetAccessories()
        {
            if (_SessionHandler.Accessories != null)
            {
                RemoteControls?.Accessories?.Clear();
                BluetoothBridges?.Accessories?.Clear();
                Streamers?.Accessories?.Clear();

                AddRemoteControls();
                AddBluetoothBridges();
                AddStreamers();
            }

            UpdateAccessoriesLabelDisplayName();

            SetBTBButtonVisibility();
        }

        private void SetBTBButtonVisibility()
        {
            IsBTBAddRemoveVisible = IsAccessoriesSupported(FuseAccessoryType.BTB);
        }

        private void UpdateAccessoriesLabelDisplayName()
        {
            // Counts the handler's paired accessories that are not BLE or new-generation LE types
            // and are supported by the session. A null handler or list gives 0.
            var numPaired = _AccessoriesHandler?.Accessories?.Count(acc => acc.IsPaired
                                                                        && !AccessoriesHelper.IsBleTypeAccessory(acc)
                                                                        && AccessoriesHelper.IsSupportedAccessory(_SessionHandler, null, acc)
                                                                        && !AccessoriesHelper.IsNewGenLETypeAccessory(acc));
            var num = numPaired ?? 0;
            AccessoriesLabelDisplayName = string.Format(GetString(StringIDs.AccessoriesNumPaired).ToString(), num);
        }

        private bool IsStreamerAccessory(FuseAccessory accessory)
        {
            return accessory != null && AccessoryTypes.LegacyStreamerTypes.Contains(accessory.Type);
        }

        /// <summary>
        /// Valid accessories of type Streamer are always listed, while other legacy streamer types
        /// are listed only when paired or marked ToPair. Each entry gets the running channelCount
        /// as its channel and title, so with Streamer (unpaired), StreamerPro (paired) and
        /// StreamerPlus (unpaired, not ToPair) the result is two entries, on channels 0 and 1.
        /// </summary>
        private void AddStreamers()
        {
            var streamers = new ObservableCollection<WirelessAccessory>();
            var channelCount = 0;
            foreach (var accessory in _SessionHandler.Accessories.Where(a => a.IsValid &&
                (a.Type == FuseAccessoryType.Streamer ||
                (IsStreamerAccessory(a) && (a.IsPaired || a.PairingActionType == FusePairingAction.ToPair)))))
            {
                streamers.Add(new WirelessAccessory(accessory, _StringServiceManager, RegionContext, _SessionHandler, _AccessoriesHandler, _Logger, _ProgramsHandler, CyveZoDialogService, channelCount) { Title = GetStreamerChannelName(channelCount++) });
                _Logger.Log("LegacyAccessoryPopupViewModel: Adding Streamer to Accessories", CommonCategory.Debug);
            }

            Streamers.Accessories = streamers;
            IsStreamersVisible = IsAccessoriesSupported(FuseAccessoryType.Streamer);
        }

        /// <summary>
        /// Indexes 0, 1 and 2 map to the Channel1, Channel2 and Channel3 IDs.
        /// </summary>
        private ObjectName GetStreamerChannelName(int index)
        {
            string streamerChannelName = string.Empty;

            switch (index)
            {
                case 0:
                    streamerChannelName = StringIDs.Channel1;
                    break;
                case 1:
                    streamerChannelName = StringIDs.Channel2;
                    break;
                case 2:
                    streamerChannelName = StringIDs.Channel3;
                    break;
            }

            return GetString(streamerChannelName);
        }

        private void AddBluetoothBridges()
        {
            // Bridges are created with channel 0, so they are never distinguished by channel.
            var btbs = new ObservableCollection<WirelessAccessory>();
            foreach (var accessory in _SessionHandler.Accessories.Where(a => a.Type == FuseAccessoryType.BTB && a.IsValid))
            {
                btbs.Add(new WirelessAccessory(accessory, _StringServiceManager, RegionContext, _SessionHandler, _AccessoriesHandler, _Logger, _ProgramsHandler, CyveZoDialogService, 0));
                _Logger.Log("LegacyAccessoryPopupViewModel: Adding BluetoothBridge to Accessories", CommonCategory.Debug);
            }
            BluetoothBridges.Accessories = btbs;
            IsBTBVisible = IsAccessoriesSupported(FuseAccessoryType.BTB);
        }

        private void AddRemoteControls()
        {
            // Like bridges, remote controls are all created with channel 0.
            var rcs = new ObservableCollection<WirelessAccessory>();
            foreach (var accessory in _SessionHandler.Accessories.Where(a => a.Type == FuseAccessoryType.RemoteControl && a.IsValid))
            {
                rcs.Add(new WirelessAccessory(accessory, _StringServiceManager, RegionContext, _SessionHandler, _AccessoriesHandler, _Logger, _ProgramsHandler, CyveZoDialogService, 0));
                _Logger.Log("LegacyAccessoryPopupViewModel: Adding RemoteControl to the list.", CommonCategory.Debug);
            }

            RemoteControls.Accessories = rcs;
        }

        /// <summary>
        /// With one product present, only its store is checked; with both, support on either side
        /// is enough; with none, the result is false.
        /// </summary>
        private bool IsAccessoriesSupported(FuseAccessoryType accessoryType)
        {
            var right = _SessionHandler.RightActiveProduct;
            var left = _SessionHandler.LeftActiveProduct;

            if (right == null && left != null)
            {
                return left.ProductStore.SupportedAccessories.Any(a => a.Type == accessoryType && a.IsValid);
            }
            if (right != null && left == null)
            {
                return right.ProductStore.SupportedAccessories.Any(a => a.Type == accessoryType && a.IsValid);
            }

            return right != null &&
                   left != null &&
                   (left.ProductStore.SupportedAccessories.Any(a => a.Type == accessoryType && a.IsValid)
                    || right.ProductStore.SupportedAccessories.Any(a => a.Type == accessoryType && a.IsValid));
        }


        /// <summary>
        /// Creates only the groups that are missing, so repeated calls keep the existing instances
        /// that the view is bound to. The fixed group types are what UpdateMessageBanners switches
        /// on.
        /// </summary>
        private void InitializeAccessories()
        {
            if (RemoteControls == null)
                RemoteControls = new WirelessAccessories(FuseAccessoryType.RemoteControl, _StringServiceManager);

            if (BluetoothBridges == null)
                BluetoothBridges = new WirelessAccessories(FuseAccessoryType.BTB, _StringServiceManager);

            if (Streamers == null)
                Streamers = new WirelessAccessories(FuseAccessoryType.Streamer, _StringServiceManager);

            GetConnectionState();
            UpdateMessageBanners();

            DiscoveryState = DiscoveryState.Undiscovered;
            PairingState = PairingState.Unpaired;
        }

        #region INavigationAware implementation

        /// <summary>
        /// Returning true makes Prism reuse this instance for every navigation to the view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {

        }

        /// <summary>
        /// Skipped during shutdown so the session products are not read after the shutdown request.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            if (!_ShuttingDown)
                GetConnectionState();
        }
        #endregion
        /// <summary>
        /// Keeps the selected group and accessory in step with PairingState, and closes the search
        /// dialog when the connection drops during pairing.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);

            if (args.PropertyName == nameof(PairingState) && SelectedWirelessAccessories != null)
            {
                if (SelectedWirelessAccessories.SelectedAccessory != null)
                    SelectedWirelessAccessories.SelectedAccessory.PairingStateVisual = PairingState;
                SelectedWirelessAccessories.PairingState = PairingState;
            }

            if (args.PropertyName == nameof(ConnectionState) &&
                ConnectionState == ConnectionState.Disconnected &&
                PairingState == PairingState.Pairing)
            {
                // CloseSearchingDialog also resets PairingState to Unpaired, which re-enters this
                // method through the PairingState branch.
                CloseSearchingDialog().Await();
            }
        }

        /// <summary>
        /// Unsubscribes all handlers and clears IsInitialized, so a later Initialize starts from an
        /// uninitialized state.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            UnsuscribeToEvents();
            IsInitialized = false;
        }

        //string related to this View Model

        private static class StringIDs
        {
            /// <summary>
            /// These IDs are resolved through GetString after Initialize registers this class with
            /// AddStrings.
            /// </summary>
            public const string PairingRemote = "3877";
            public const string PairingBTB = "3878";
            public const string PairingStreamer = "3879";

            public const string Streamers = "3866";
            public const string RemoteControls = "3867";
            public const string BluetoothBridges = "3868";
            public const string Done = "3772";
            public const string Add = "3871";
            public const string Cancel = "2190";
            public const string Retry = "2199";
            public const string Remove = "3876";
            public const string Refresh = "3872";
            public const string SearchingRemote = "3873";
            public const string SearchingBTB = "3874";
            public const string SearchingStreamer = "3875";
            public const string SearchingForAccessory = "6724";
            public const string RemoteNotFound = "3901";
            public const string BTBNotFound = "3902";
            public const string StreamerNotFound = "3903";
            public const string Channel1 = "7003";
            public const string Channel2 = "7004";
            public const string Channel3 = "7002";
            public const string None = "3766";
            public const string SearchingToolTip = "9747";
            public const string InstructionAccDefault = "5289";
            public const string RightInstrument = "3760";
            public const string LeftInstrument = "3761";
            public const string AccessoriesNumPaired = "9177";
            public const string AccessoriesNotAssigned = "3865";
        }
    }
}
