/*
 * Drives the accessory pairing screen. It sorts the session's accessories into remote-control,
 * Bluetooth-bridge and streamer lists, plus an optional BLE list, and runs pairing and unpairing
 * through the fitting API accessories handler. Initialize loads the lists and then subscribes to
 * connection, instrument-read, host-load, product-cleared, shutdown and teleaudiology events, most
 * of which end in RefreshAccessories or a state change. A pairing attempt runs DoPairing, opens
 * the searching dialog, calls the handler's PairAccessories, and hands the result to
 * OnDoPairingProcessCompleted on the UI thread. That method compares paired counts before and
 * after a reload to decide between Paired and NotFound. PairingState, SelectedWirelessAccessories
 * and _PairingAccessoryIndex are shared by pairing, retry, the banners and the command-enable
 * checks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.AccessoryPairing.Models;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using EventArgs = System.EventArgs;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Theme.Interfaces;
using Unity.Resolution;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using DRANOZA.Fitting.Preferences;

namespace CyveZo.Fuse2.AccessoryPairing.ViewModels
{

    /// <summary>
    /// Prism navigation-aware view model; IsDialogMode decides whether the Done button shows and
    /// whether a connection change closes the view instead of refreshing it.
    /// </summary>
    public class AccessoryPairingViewModel : BaseViewModel, INavigationAware
    {
        /// <summary>
        /// Timeout in seconds used while pairing an accessory.
        /// </summary>
        public const int _DefaultTimeoutInSecs = 180;
        /// <summary>
        /// Accessory types treated as streamers when numbering channels, shifting display names and
        /// choosing the group to unpair from; IsStreamerAccessory tests membership.
        /// </summary>
        private static readonly List<FuseAccessoryType> _StreamerTypes =
        new()
        {
            FuseAccessoryType.Streamer,
            FuseAccessoryType.BleTvStreamer1
        };

        private readonly ICyveZoLogger _Logger;
        private readonly IStringServiceManager _StringServiceManager;
        /// <summary>
        /// The handler talks to the devices (pair, remove, write, refresh, stop), while _Session
        /// holds the active products and the accessory list that most rows are built from.
        /// </summary>
        private readonly IFittingAPIAccessoriesHandler _AccessoriesHandler;
        private readonly IFittingAPISessionPropertiesHandler _Session;
        private readonly IEventAggregator _EventAggregator;
        /// <summary>
        /// Set once a shutdown request arrives; after that, OnNavigatedFrom no longer refreshes.
        /// </summary>
        bool _ShuttingDown = false;
        /// <summary>
        /// True from the moment the searching dialog opens until its result callback runs; the
        /// completion handler closes the dialog only while this is still set.
        /// </summary>
        bool _IsSearching = false;
        bool _IsDialogMode = false;
        /// <summary>
        /// Position of the row being paired within the selected group's list, kept so a retry can
        /// find the row again after the lists are rebuilt. At -1 nothing has been paired yet, and
        /// ElementAtOrDefault(-1) yields null, so a retry then does nothing.
        /// </summary>
        int _PairingAccessoryIndex = -1;
        private ConnectionState _ConnectionState;
        private bool _IsBleVisible;
        private bool _IsBTBVisible = false;
        private bool _IsStreamersVisible = false;
        private bool _isDoneButtonVisible = true;
        private PairingState _PairingState;
        private bool _ShowManageInstrumentsButton;
        private bool _ShowRefreshButton;

        private DiscoveryState _DiscoveryState;
        private bool _ShowPairingIcon;
        private bool _ShowAccessoryUpdate;
        private FuseAccessoryType _PairingIconType = FuseAccessoryType.RemoteControl;
        private WirelessAccessories _RemoteControls;
        private WirelessAccessories _BluetoothBridges;
        private WirelessAccessories _Streamers;
        private WirelessAccessories _BluetoothLowEngDevices;
        private string _InstructionalTextInstruments;
        private string _searchingDialogInfoToolTip;
        private string _InstructionalTextSummary;
        private bool _IsBTBAddRemoveVisible = true;
        private string _BTBDisplayName;
        private string _BLEDisplayName;
        private string _AccessoriesLabelDisplayName;
        private ObjectName _UpperAccessoriesMessage;
        private ObjectName _SearchingDialogMessage;
        private bool _IsAccessoriesEnabled = true;

        /// <summary>
        /// SearchingDialogCommand and AccessorySlotCancelCommand have public setters; the other
        /// commands are fixed in the constructor.
        /// </summary>
        public ICommand SearchingDialogCommand { get; set; }

        public ICommand AccessorySlotCancelCommand { get; set; }

        public ICommand FittingAccPairingDoneCommand { get; }

        public ICommand CancelPairingCommand { get; }

        public ICommand InitiatePairingCommand { get; }

        public ICommand RefreshPairingTableCommand { get; }

        public ICommand RetryPairingCommand { get; }

        public ICommand UnPairAccessoryCommand { get; }

        public bool IsDialogMode { get => _IsDialogMode; set => SetProperty(ref _IsDialogMode, value); }

        /// <summary>
        /// The group that the current pairing attempt targets, set in DoPairing and read by the
        /// banner, unpair and completion logic; it stays null until the first pairing, and an
        /// accessory type with no group sets it back to null.
        /// </summary>
        private WirelessAccessories SelectedWirelessAccessories { get; set; }

        public ConnectionState ConnectionState
        {
            get => _ConnectionState; set
            {
                SetProperty(ref _ConnectionState, value);

                // A disconnect in the middle of pairing closes the searching dialog. This setter
                // also runs from GetConnectionState, which the command checks call on every query.
                if (value == ConnectionState.Disconnected && PairingState == PairingState.Pairing)
                {
                    CloseSearchingDialog().Await();
                }
            }
        }

        public bool IsDoneButtonVisible { get => _isDoneButtonVisible; set { SetProperty(ref _isDoneButtonVisible, value); } }

        /// <summary>
        /// Indicates the message banner indicating if BLE can be shown or not.
        /// </summary>
        public bool IsBleVisible { get => _IsBleVisible; set => SetProperty(ref _IsBleVisible, value); }
        /// <summary>
        /// Indicated if BTB section can be seen or not.
        /// </summary>
        public bool IsBTBVisible { get => _IsBTBVisible; set => SetProperty(ref _IsBTBVisible, value); }
        /// <summary>
        /// Indicated if eSS section can be seen or not.
        /// </summary>
        public bool IsStreamersVisible { get => _IsStreamersVisible; set => SetProperty(ref _IsStreamersVisible, value); }

        public PairingState PairingState
        {
            get => _PairingState;
            set
            {
                // The new state is copied to the selected group and to its selected row before
                // PropertyChanged fires, so the row visuals already match when the banner handler
                // reacts.
                if (SelectedWirelessAccessories != null)
                {
                    if (SelectedWirelessAccessories?.SelectedAccessory != null)
                        SelectedWirelessAccessories.SelectedAccessory.PairingStateVisual = value;
                    SelectedWirelessAccessories.PairingState = value;
                }
                
                SetProperty(ref _PairingState, value);
            }
        }
        public bool ShowManageInstrumentsButton { get => _ShowManageInstrumentsButton; set => SetProperty(ref _ShowManageInstrumentsButton, value); }
        public bool ShowRefreshButton { get => _ShowRefreshButton; set => SetProperty(ref _ShowRefreshButton, value); }

        /// <summary>
        /// Starts as Undiscovered on load; refresh, pairing and unpairing are blocked while it is
        /// Discovering.
        /// </summary>
        public DiscoveryState DiscoveryState { get => _DiscoveryState; set => SetProperty(ref _DiscoveryState, value); }

        public FuseAccessoryType PairingIconType { get => _PairingIconType; set => SetProperty(ref _PairingIconType, value); }
        public bool ShowPairingIcon { get => _ShowPairingIcon; set => SetProperty(ref _ShowPairingIcon, value); }

        public bool ShowAccessoryUpdate { get => _ShowAccessoryUpdate; set => SetProperty(ref _ShowAccessoryUpdate, value); }

        public WirelessAccessories RemoteControls { get => _RemoteControls; set => SetProperty(ref _RemoteControls, value); }

        public WirelessAccessories BluetoothBridges { get => _BluetoothBridges; set => SetProperty(ref _BluetoothBridges, value); }

        public WirelessAccessories Streamers { get => _Streamers; set => SetProperty(ref _Streamers, value); }

        public WirelessAccessories BluetoothLowEngDevices { get => _BluetoothLowEngDevices; set => SetProperty(ref _BluetoothLowEngDevices, value); }

        /// <summary>
        /// Only SetBLEViewMode switches this on; it gates both building the BLE list and unpairing
        /// BLE devices.
        /// </summary>
        public bool ShowBLE { get; private set; } = false;

        public string InstructionalTextInstruments { get => _InstructionalTextInstruments; set => SetProperty(ref _InstructionalTextInstruments, value); }

        public string SearchingDialogInfoToolTip { get => _searchingDialogInfoToolTip; set => SetProperty(ref _searchingDialogInfoToolTip, value); }

        public string InstructionalTextSummary { get => _InstructionalTextSummary; set => SetProperty(ref _InstructionalTextSummary, value); }

        public bool IsBTBAddRemoveVisible { get => _IsBTBAddRemoveVisible; set => SetProperty(ref _IsBTBAddRemoveVisible, value); }

        public string BTBDisplayName { get => _BTBDisplayName; set => SetProperty(ref _BTBDisplayName, value); }

        public string BLEDisplayName { get => _BLEDisplayName; set => SetProperty(ref _BLEDisplayName, value); }

        public string AccessoriesLabelDisplayName { get => _AccessoriesLabelDisplayName; set => SetProperty(ref _AccessoriesLabelDisplayName, value); }

        /// <summary>
        /// Shares the backing field with PairingState but raises only its own name and does not
        /// copy the value to the selected group or row.
        /// </summary>
        public PairingState PairingState1 { get => _PairingState; set => SetProperty(ref _PairingState, value); }

        public ObjectName SearchingDialogHeadline { get; private set; }

        public ObjectName UpperAccessoriesMessage { get => _UpperAccessoriesMessage; set => SetProperty(ref _UpperAccessoriesMessage, value); }
        public ObjectName SearchingDialogMessage { get => _SearchingDialogMessage; set => SetProperty(ref _SearchingDialogMessage, value); }
        public bool IsAccessoriesEnabled { get => _IsAccessoriesEnabled; set => SetProperty(ref _IsAccessoriesEnabled, value); }
        /// <summary>
        /// Each command lambda starts its async handler through Await, so the DelegateCommand
        /// delegates stay synchronous; the Can* predicates decide when each command is enabled.
        /// </summary>
        public AccessoryPairingViewModel(IEventAggregator eventAggregator, ICyveZoLogger logger,
            ICyveZoDialogService cyvezoDialogService, IStringServiceManager stringServiceManager,
            IFittingAPIAccessoriesHandler accessoriesHandler, IFittingAPISessionPropertiesHandler session, IPreferenceService preferenceService)
        : base(stringServiceManager, cyvezoDialogService)
        {
            _Session = session;
            _Logger = logger;
            _StringServiceManager = stringServiceManager;
            _EventAggregator = eventAggregator;
            _AccessoriesHandler = accessoriesHandler;

            // With no session the screen starts enabled; with a session it is enabled only while
            // no teleaudiology session is flagged. Initialize and OnTeleAudiologyEvent overwrite
            // this value later.
            _IsAccessoriesEnabled = !_Session?.IsTAInSession ?? true;

            FittingAccPairingDoneCommand = new DelegateCommand(() => { OnFittingAccPairingDoneCommand(); });
            SearchingDialogCommand = new DelegateCommand<string>(p =>
            {
                OnSearchingDialogCommand(p).Await();
            }
            );
            AccessorySlotCancelCommand = new DelegateCommand(OnAccessorySlotCancel);
            CancelPairingCommand = new DelegateCommand(() => { CancelPairingExecuted(); }, CanCancelPairing);
            InitiatePairingCommand = new DelegateCommand<WirelessAccessory>((c) =>
            {
                InitiatePairingExecuted(c).Await();
            }
            , CanInitiatePairing);
            RefreshPairingTableCommand = new DelegateCommand(() =>
                {
                    RefreshPairingTableExecuted().Await();
                }
            , CanRefreshPairingTable);
            RetryPairingCommand = new DelegateCommand(() =>
                {
                    RetryPairingExecuted().Await();
                }
            , CanRetryPairing);
            UnPairAccessoryCommand = new DelegateCommand<WirelessAccessory>((c) =>
                {
                    UnPairAccessoryExecuted(c).Await();
                },
            CanExecuteUnPairAccessory);
        }

        public override void Initialize()
        {
            base.Initialize();
            AddStrings(typeof(StringIDs));
            // The steps passed to Await follow LoadAccessories, because the groups it creates must
            // exist before the lists are rebuilt and before events start calling
            // RefreshAccessories. A load failure is logged inside LoadAccessories, so these steps
            // still run.
            LoadAccessories().Await(() =>
            {
                GetAccessories();
                SuscribeToEvents();
                // CanModify gates the initiate and unpair commands.
                CanModify = _Session.CanModifySession;
                // SetBLEViewMode rebuilds the lists again, this time with BLE rows when ShowBLE
                // has been switched on.
                SetBLEViewMode();
                IsDoneButtonVisible = IsDialogMode;
                // Unlike in the constructor, a null session here yields false, so accessories are
                // disabled.
                IsAccessoriesEnabled = _Session?.IsTAInSession == false;
            });
        }

        /// <summary>
        /// A null accessory is never treated as a streamer.
        /// </summary>
        private static bool IsStreamerAccessory(FuseAccessory accessory) => accessory != null && _StreamerTypes.Contains(accessory.Type);

        private async Task OnSearchingDialogCommand(string arg)
        {
            try
            {
                // Matching ignores case because the argument is upper-cased. A null argument
                // throws at this point and, like any other unhandled argument, is only logged.
                var command = arg.ToUpper();
                if (command == "SEARCH_CANCEL_COMMAND")
                {
                    await CloseSearchingDialog();
                }
                else throw new ArgumentException("SearchingDialog CommandParameter not handled", arg);
            }
            catch (Exception ex)
            {
                _Logger.Log(ex.Message, Category.Exception);
            }
        }
        /// <summary>
        /// Goes through the PairingState setter, so the selected group and its selected row are
        /// reset to Unpaired as well.
        /// </summary>
        private void OnAccessorySlotCancel() => PairingState = PairingState.Unpaired;

        /// <summary>
        /// async void because it is an event-aggregator callback; the publisher does not wait for
        /// the refresh.
        /// </summary>
        private async void OnInstrumentReadCompleted(EventArgs obj) => await RefreshAccessories();

        private async Task LoadAccessories()
        {
            try
            {
                // Groups are created only when missing, so repeated loads keep the same group
                // objects the view is bound to; the BLE group is created separately in
                // InitializeBLEMode.
                RemoteControls ??= new WirelessAccessories(FuseAccessoryType.RemoteControl, _StringServiceManager);
                BluetoothBridges ??= new WirelessAccessories(FuseAccessoryType.BTB, _StringServiceManager);
                Streamers ??= new WirelessAccessories(FuseAccessoryType.Streamer, _StringServiceManager);
                // Connection state comes before the refresh because RefreshAccessories asks the
                // handler for fresh data only when ConnectionState is Connected; the banners need
                // the groups created just above.
                GetConnectionState();
                UpdateMessageBanners();
                DiscoveryState = DiscoveryState.Undiscovered;
                // On first load SelectedWirelessAccessories is still null, so only the view
                // model's own state changes.
                PairingState = PairingState.Unpaired;
                await RefreshAccessories();
            }
            catch (Exception ex)
            {
                // Failures are only logged; the caller's follow-up steps still run.
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        /// <summary>
        /// Replaces every group's row collection with new rows built from the session, so any
        /// WirelessAccessory held from before no longer belongs to the new lists. When the session
        /// has no accessory list the rows stay as they were, but the label, bridge buttons and BLE
        /// text are still refreshed.
        /// </summary>
        private void GetAccessories()
        {
            try
            {
                if (_Session.Accessories != null)
                {
                    RemoteControls?.Accessories?.Clear();
                    BluetoothBridges?.Accessories?.Clear();
                    Streamers?.Accessories?.Clear();
                    BluetoothLowEngDevices?.Accessories?.Clear();

                    AddRemoteControls();
                    AddBluetoothBridges();
                    AddStreamers();
                    if (ShowBLE)
                    {
                        AddBluetoothLowEngDevices();
                    }
                }
                UpdateAccessoriesLabelDisplayName();
                SetMFIBTBButtonVisibility();
                UpdateMFIBLETextDisplay();

            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        private void AddRemoteControls()
        {
            var remote = new ObservableCollection<WirelessAccessory>();
            // Remote controls come from the handler's accessory list, while bridges, streamers and
            // BLE devices come from _Session.Accessories; only valid remotes are listed.
            foreach (var acc in _AccessoriesHandler.Accessories.Where(a => a.Type == FuseAccessoryType.RemoteControl && a.IsValid))
            {
                remote.Add(new WirelessAccessory(acc, _StringServiceManager));
                _Logger.Log("AccessoriesPairingViewModel: Adding RemoteControl to the list.", Category.Info);
            }
            RemoteControls.Accessories = remote;
        }

        private void AddStreamers()
        {
            var streamers = new ObservableCollection<WirelessAccessory>();
            int channel = 1;
            // Valid plain streamers are always listed; BleTvStreamer1 entries are listed only when
            // already paired or marked ToPair.
            foreach (var acc in _Session.Accessories.Where(a => a.IsValid && (a.Type == FuseAccessoryType.Streamer || (IsStreamerAccessory(a) && (a.IsPaired || a.PairingActionType == FusePairingAction.ToPair)))))
            {
                // Channel titles follow list order starting at 1, so three rows become Channel1,
                // Channel2 and Channel3.
                streamers.Add(new WirelessAccessory(acc, _StringServiceManager) { Title = GetStreamerChannelName(channel++) });
                _Logger.Log("AccessoriesPairingViewModel: Adding Streamer to Accessories", Category.Info);
            }
            Streamers.Accessories = streamers;
            // Visibility depends on what the active products support, not on whether any streamer
            // rows were found.
            IsStreamersVisible = IsAccessoriesSupported(FuseAccessoryType.Streamer);
        }

        /// <summary>
        /// Channel numbers start at 1; any index outside 1 to 3 yields null, so a fourth streamer
        /// row gets no title.
        /// </summary>
        private ObjectName GetStreamerChannelName(int index)
        {
            ObjectName name = null;
            switch (index)
            {
                case 1:
                    name = GetString(StringIDs.Channel1);
                    break;
                case 2:
                    name = GetString(StringIDs.Channel2);
                    break;
                case 3:
                    name = GetString(StringIDs.Channel3);
                    break;
            }
            return name;
        }

        private void AddBluetoothBridges()
        {
            var bnb = new ObservableCollection<WirelessAccessory>();
            foreach (var acc in _Session.Accessories.Where(a => a.Type == FuseAccessoryType.BTB && a.IsValid))
            {
                bnb.Add(new WirelessAccessory(acc, _StringServiceManager));
                _Logger.Log("AccessoriesPairingViewModel: Adding BluetoothBridge to Accessories", Category.Info);
            }
            BluetoothBridges.Accessories = bnb;
            // As with streamers, the section shows when a product supports bridges, even if the
            // list is empty.
            IsBTBVisible = IsAccessoriesSupported(FuseAccessoryType.BTB);
        }

        private void AddBluetoothLowEngDevices()
        {
            if (!ShowBLE) return;
            var bnb = new ObservableCollection<WirelessAccessory>();
            // All three BLE-family types share one list.
            foreach (var acc in _Session.Accessories.Where(a => (a.Type == FuseAccessoryType.BLE ||
            a.Type == FuseAccessoryType.BleGenericCentral || a.Type == FuseAccessoryType.SimpleBLE) && a.IsValid))
            {
                bnb.Add(new WirelessAccessory(acc, _StringServiceManager));
                _Logger.Log("AccessoriesPairingViewModel: Adding BluetoothLowEngDevice to Accessories", Category.Info);
            }
            BluetoothLowEngDevices.Accessories = bnb;
        }

        /// <summary>
        /// With a single product, only that side's supported list is checked; with both, support on
        /// either side is enough; with no product the result is false. For example, if the left
        /// product supports BTB and the right does not, the result is true.
        /// </summary>
        private bool IsAccessoriesSupported(FuseAccessoryType accessoryType)
        {
            var right = _Session.RightActiveProduct;
            var left = _Session.LeftActiveProduct;

            if (right == null && left != null)
            {
                return left.ProductStore.SupportedAccessories.Any(a => a.Type == accessoryType && a.IsValid);
            }
            if (right != null && left == null)
            {
                return right.ProductStore.SupportedAccessories.Any(a => a.Type == accessoryType && a.IsValid);
            }
            return right != null && left != null &&
                (left.ProductStore.SupportedAccessories.Any(a => a.Type == accessoryType && a.IsValid) ||
                right.ProductStore.SupportedAccessories.Any(a => a.Type == accessoryType && a.IsValid));
        }

        private void SetMFIBTBButtonVisibility()
        {
            // The add and remove controls for bridges follow the handler's MFI device check.
            IsBTBAddRemoveVisible = _AccessoriesHandler.AreMFISupportedDevices();
        }

        private void UpdateAccessoriesLabelDisplayName()
        {
            var count = 0;
            try
            {
                // Counts paired accessories in the handler's list, leaving out the three
                // BLE-family types, and inserts the count into the localized format. For example,
                // two paired remotes and one paired BLE device give 2. On any failure the error is
                // logged and the previous label stays.
                if (_AccessoriesHandler?.Accessories != null)
                    count = _AccessoriesHandler.Accessories?.Where(acc => acc.IsPaired
                                    && acc.Type != FuseAccessoryType.BLE
                                    && acc.Type != FuseAccessoryType.BleGenericCentral
                                    && acc.Type != FuseAccessoryType.SimpleBLE)?.Count()
                                    ?? 0;
                AccessoriesLabelDisplayName = string.Format(GetString(StringIDs.AccessoriesNumPaired).ToString(), count);
            }
            catch (Exception ex)
            {
                _Logger.Log("UpdateAccessoriesLabelDisplayName: something went wrong" + ex.Message, Category.Info);
            }
        }

        private void UpdateMFIBLETextDisplay()
        {
            // Set first so the text has a value even when no BLE rows exist.
            BLEDisplayName = GetString(StringIDs.PairedDevice0Of5).ToString();
            var numPairedDevices = 0;
            if (BluetoothLowEngDevices != null && BluetoothLowEngDevices.Accessories != null)
            {
                // Counts BLE rows shown as Paired; a count above 5 falls to the default and shows
                // the zero text, so 6 paired rows look the same as 0.
                numPairedDevices = BluetoothLowEngDevices.Accessories.Count((acc) => { return acc.PairingStateVisual == PairingState.Paired; });
            }
            switch (numPairedDevices)
            {
                case 0:
                    BLEDisplayName = GetString(StringIDs.PairedDevice0Of5).ToString();
                    break;
                case 1:
                    BLEDisplayName = GetString(StringIDs.PairedDevice1Of5).ToString();
                    break;
                case 2:
                    BLEDisplayName = GetString(StringIDs.PairedDevice2Of5).ToString();
                    break;
                case 3:
                    BLEDisplayName = GetString(StringIDs.PairedDevice3Of5).ToString();
                    break;
                case 4:
                    BLEDisplayName = GetString(StringIDs.PairedDevice4Of5).ToString();
                    break;
                case 5:
                    BLEDisplayName = GetString(StringIDs.PairedDevice5Of5).ToString();
                    break;
                default:
                    BLEDisplayName = GetString(StringIDs.PairedDevice0Of5).ToString();
                    break;
            }
        }

        private void AccessoryPairingViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The handler detaches itself while it runs, because UpdateMessageBanners sets bound
            // properties that raise PropertyChanged again; without this, each banner update would
            // call back into the handler. Only ConnectionState and PairingState changes refresh
            // the banners.
            PropertyChanged -= AccessoryPairingViewModel_PropertyChanged;
            var accessoryPairingViewModel = sender as AccessoryPairingViewModel;
            if (accessoryPairingViewModel is not null)
            {
                if (e.PropertyName == nameof(ConnectionState) || e.PropertyName == nameof(PairingState))
                {
                    accessoryPairingViewModel.UpdateMessageBanners();
                }
            }
            PropertyChanged += AccessoryPairingViewModel_PropertyChanged;
        }

        private void UpdateInstructionalTextSummary()
        {
            try
            {
                InstructionalTextSummary = GetString(StringIDs.InstructionSummaryVerify).ToString();
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }
        /// <summary>
        /// The streamer program display name holds one entry per channel, separated by ';'.
        /// When a streamer is removed, the following entries are shifted down and the last one is emptied.
        /// </summary>  
        private void CheckAccessoryToRemoveDisplayName(FuseAccessory accessory)
        {
            if (_Session.Accessories == null || accessory == null) return;
            if (IsStreamerAccessory(accessory))
            {
                // Position of the accessory among session accessories of the same type;
                // Int32.MinValue means not found and skips the rename.
                int index = _Session.Accessories.GetIndexByType(accessory, accessory.Type);
                if (index != Int32.MinValue)
                {
                    // The right product is updated first. If it produced a name, the left product
                    // gets that exact string so both sides match; otherwise the left product
                    // shifts its own list using the same index.
                    var sasDisplayNameRight = UpdateSASDisplayName(_Session.RightActiveProduct, index);
                    if (sasDisplayNameRight == null)
                    {
                        var _ = UpdateSASDisplayName(_Session.LeftActiveProduct, index);
                    }
                    else
                    {
                        UpdateSASDisplayName(_Session.LeftActiveProduct, sasDisplayNameRight);
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites the display name of the program with ProgramIndex 6 and returns the new name,
        /// or null when there is no product, no such program, or an empty name.
        /// </summary>
        private string UpdateSASDisplayName(IActiveProduct activeProduct, int index)
        {
            if (activeProduct != null)
            {
                var streamerProgram = activeProduct.AllPrograms.FirstOrDefault(p => p != null && p.ProgramIndex == 6);

                if (!string.IsNullOrEmpty(streamerProgram?.DisplayName))
                {
                    // Splitting on ';' gives one entry per channel; ParseDisplayName joins them
                    // back with ';'.
                    var nameSpaceDisplayName = streamerProgram.DisplayName.Split(';');
                    streamerProgram.DisplayName = ParseDisplayName(nameSpaceDisplayName, index);
                    return streamerProgram.DisplayName;
                }
            }
            return null;
        }

        /// <summary>
        /// Copies a name already computed for the other side; a null name is stored as empty.
        /// </summary>
        private void UpdateSASDisplayName(IActiveProduct activeProduct, string displayName)
        {
            if (activeProduct != null)
            {
                var streamerProgram = activeProduct.AllPrograms.FirstOrDefault(p => p != null && p.ProgramIndex == 6);
                if (streamerProgram != null)
                {
                    streamerProgram.DisplayName = displayName ?? string.Empty;
                }
            }
        }

        private string ParseDisplayName(string[] displayNames, int index)
        {
            // For each position from index up to the second-to-last, the inner loop checks whether
            // any session accessory at position i or later is a paired streamer; if one is, the
            // next entry moves down into this slot. Example: with names "A;B;C", index 1 and a
            // paired streamer at session position 2, slot 1 takes C, and clearing the last slot
            // gives "A;C;".
            for (int i = index; i < displayNames.Length - 1; i++)
            {
                for (int j = 0; j < _Session.Accessories.Count; j++)
                {
                    if (this.CheckIfNextAccessoryIsStreamerAndPaired(j + i))
                    {
                        displayNames[i] = displayNames[i + 1];
                        break;
                    }
                }
            }
            // The last slot is always emptied, even when nothing moved, so the number of entries
            // stays the same.
            displayNames[displayNames.Length - 1] = string.Empty;
            return String.Join(";", displayNames);
        }

        /// <summary>
        /// Any position outside the session list, including sums of j and i past its end, counts as
        /// not a paired streamer.
        /// </summary>
        private bool CheckIfNextAccessoryIsStreamerAndPaired(int accessoryIndex)
        {
            var isStreamerAndPaired = false;
            if (accessoryIndex >= 0 && accessoryIndex < _Session?.Accessories?.Count)
            {
                var nextAccessory = _Session.Accessories[accessoryIndex];
                isStreamerAndPaired = IsStreamerAccessory(nextAccessory) && nextAccessory.IsPaired;
            }
            return isStreamerAndPaired;
        }

        /// <summary>
        /// Picks the group for the accessory's type, adjusts the streamer display names when
        /// allowed, removes or unpairs the accessory, writes and re-reads the devices, then
        /// rebuilds the rows and recomputes the overall state.
        /// </summary>
        private async Task UnPairAccessoryExecuted(WirelessAccessory wirelessAccessory)
        {
            // Rows with no underlying accessory are ignored.
            if (wirelessAccessory is not { Accessory: { } }) return;
            // For streamers this becomes the row's position in the Streamers list and is passed to
            // RemoveAccessory; it stays 0 for other types or when the row is not found.
            var streamerIndex = 0;
            WirelessAccessories accessories;
            switch (wirelessAccessory.Accessory.Type)
            {
                case FuseAccessoryType.BLE:
                case FuseAccessoryType.BleGenericCentral:
                case FuseAccessoryType.SimpleBLE:
                    accessories = BluetoothLowEngDevices;
                    break;
                case FuseAccessoryType.BTB:
                    accessories = BluetoothBridges;
                    break;
                case FuseAccessoryType.RemoteControl:
                    accessories = RemoteControls;
                    break;
                case FuseAccessoryType.Streamer:
                case FuseAccessoryType.BleTvStreamer1:
                    accessories = Streamers;
                    for (int i = 0; i < Streamers.Accessories.Count; i++)
                    {
                        if (Streamers.Accessories[i] == wirelessAccessory)
                        {
                            streamerIndex = i;
                            break;
                        }
                    }
                    break;
                default:
                    // Unknown types get no group, so only the display-name step below can run and
                    // nothing is removed.
                    accessories = null;
                    break;
            }

            // Streamer display names are shifted only while the handler reports no connected BLE
            // devices.
            if (!_AccessoriesHandler.AreConnectedBLEDevices())
            {
                CheckAccessoryToRemoveDisplayName(wirelessAccessory.Accessory);
            }
            if (accessories != null)
            {
                var pairingState = PairingState.Unpaired;

                // Non-BLE accessories are removed through the handler; BLE devices are unpaired
                // directly on their session entries, and only while the BLE section is shown.
                if (wirelessAccessory.Accessory.Type != FuseAccessoryType.BLE
                    && wirelessAccessory.Accessory.Type != FuseAccessoryType.BleGenericCentral
                    && wirelessAccessory.Accessory.Type != FuseAccessoryType.SimpleBLE)
                {
                    _AccessoriesHandler.RemoveAccessory(wirelessAccessory.Accessory, streamerIndex);
                }
                else if (ShowBLE)
                {
                    // The session entry is looked up both by BleAddress and by BleByteAddress, and
                    // each match is unpaired only if it is valid and still paired.
                    var acc = _Session.Accessories.FirstOrDefault(acc => acc.BleAddress == wirelessAccessory.Accessory.BleAddress);
                    if (acc?.IsValid == true && acc.IsPaired)
                    {
                        acc.UnPair();
                    }
                    var acc2 = _Session.Accessories.FirstOrDefault(acc => acc.BleByteAddress == wirelessAccessory.Accessory.BleByteAddress);
                    if (acc2?.IsValid == true && acc2.IsPaired)
                    {
                        acc2.UnPair();
                    }
                }
                // The changes are written to the devices first and then read back, and only then
                // are the rows rebuilt, so the lists show what the devices report.
                await _AccessoriesHandler.WriteAccessories();
                await _AccessoriesHandler.RefreshAccessories();
                GetAccessories();
                // Paired if the group targeted by the last pairing still has a paired row,
                // otherwise Unpaired. That group need not be the one the removed row came from.
                pairingState = SelectedWirelessAccessories != null ? (SelectedWirelessAccessories.PairedCount > 0 ? PairingState.Paired : PairingState.Unpaired) : PairingState.Unpaired;
                if (SelectedWirelessAccessories != null)
                {
                    SelectedWirelessAccessories.PairingState = pairingState;
                }
                PairingState = pairingState;
                UpdateMessageBanners();
            }
            _Logger.Log("AccessoriesPairingViewModel:UnPairAccessory Executed", Category.Info);
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// The Done command asks the host to close this view with no result.
        /// </summary>
        private Task OnFittingAccPairingDoneCommand()
        {
            return RaiseRequestClose(null, null);
        }

        private async Task RetryPairingExecuted()
        {
            // Needs an earlier pairing target; without one, only the command re-query runs.
            if (SelectedWirelessAccessories?.SelectedAccessory != null)
            {
                _Logger.Log("AccessoriesPairingViewModel:RetryPairing Executed", Category.Info);
                // The rows may have been rebuilt since the last attempt, so the row at the same
                // position in the current list is paired again.
                var current = SelectedWirelessAccessories.Accessories?.ElementAtOrDefault(_PairingAccessoryIndex);
                if (current != null)
                {
                    await DoPairing(current);
                }
            }
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Opens the searching dialog for the accessory's type, makes the row the group's selected
        /// row, starts pairing through the handler and hands the result to
        /// OnDoPairingProcessCompleted on the UI dispatcher. Any exception is logged and pairing
        /// does not start; this includes Single failing when the row is not in the group's current
        /// list.
        /// </summary>
        public async Task DoPairing(WirelessAccessory wa)
        {
            try
            {
                int channelToBePaired = 0;
                // Rows left in NotFound by an earlier attempt return to Unpaired before the new
                // scan.
                InitializePairingStateVisuals();
                switch (wa.Accessory.Type)
                {
                    case FuseAccessoryType.BTB:
                        await ShowSearchingDialog(StringIDs.SearchingBTB);
                        BluetoothBridges.SelectedAccessory = BluetoothBridges.Accessories.Single(x => x == wa);
                        SelectedWirelessAccessories = BluetoothBridges;
                        break;

                    case FuseAccessoryType.RemoteControl:
                        await ShowSearchingDialog(StringIDs.SearchingRemote);
                        RemoteControls.SelectedAccessory = RemoteControls.Accessories.Single(x => x == wa);
                        SelectedWirelessAccessories = RemoteControls;
                        break;

                    case FuseAccessoryType.Streamer:
                    case FuseAccessoryType.BleTvStreamer1:
                        await ShowSearchingDialog(StringIDs.SearchingStreamer);
                        // The streamer's position in the list is the 0-based channel sent to the
                        // handler; the loop does not stop early, so the last matching position
                        // wins.
                        for (int i = 0; i < Streamers.Accessories.Count; i++)
                        {
                            if (Streamers.Accessories[i] == wa)
                            {
                                Streamers.SelectedAccessory = Streamers.Accessories[i];
                                SelectedWirelessAccessories = Streamers;
                                channelToBePaired = i;
                            }
                        }
                        break;
                    default:
                        // Other types have no group, so no dialog opens and no pairing starts.
                        SelectedWirelessAccessories = null;
                        break;
                }
                if (SelectedWirelessAccessories != null)
                {
                    // Stored so that RetryPairing can look the row up again by position.
                    _PairingAccessoryIndex = SelectedWirelessAccessories.Accessories.IndexOf(SelectedWirelessAccessories.SelectedAccessory);
                    var timeoutInSecs = _DefaultTimeoutInSecs;
                    // While Pairing, the refresh, initiate and unpair commands are blocked until
                    // the completion handler replaces the state.
                    PairingState = PairingState.Pairing;
                    var result = await _AccessoriesHandler.PairAccessories(SelectedWirelessAccessories.Type, channelToBePaired, timeoutInSecs);
                    // Invoke returns the Task from OnDoPairingProcessCompleted, and that task is
                    // awaited, so DoPairing ends only after the result has been applied on the UI
                    // thread.
                    await Application.Current.Dispatcher.Invoke(() => OnDoPairingProcessCompleted(result));
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        private bool CanRetryPairing()
        {
            return true;
        }

        private Task CancelPairingExecuted()
        {
            return CloseSearchingDialog();
        }

        private bool CanCancelPairing()
        {
            return true;
        }

        private Task RefreshPairingTableExecuted()
        {
            return RefreshAccessories();
        }

        /// <summary>
        /// The handler is asked to re-read only while connected; otherwise the rows are rebuilt
        /// from what the session already holds.
        /// </summary>
        private async Task RefreshAccessories()
        {
            if (ConnectionState == ConnectionState.Connected)
            {
                await _AccessoriesHandler.RefreshAccessories();
            }
            ReloadAccessories();
        }

        private void ReloadAccessories()
        {
            GetAccessories();
            UpdateMessageBanners();

            // Each group's overall state follows whether it has any paired row; the BLE list gets
            // no group-level state here.
            RemoteControls.PairingState = RemoteControls.PairedCount > 0 ? PairingState.Paired : PairingState.Unpaired;
            BluetoothBridges.PairingState = BluetoothBridges.PairedCount > 0 ? PairingState.Paired : PairingState.Unpaired;
            Streamers.PairingState = Streamers.PairedCount > 0 ? PairingState.Paired : PairingState.Unpaired;

            _Logger.Log("AccessoriesPairingViewModel:RefreshPairing Executed", Category.Info);
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Refresh is blocked during discovery, during pairing and while a NotFound result is
        /// shown.
        /// </summary>
        private bool CanRefreshPairingTable()
        {
            return DiscoveryState != DiscoveryState.Discovering &&
                PairingState != PairingState.Pairing &&
                PairingState != PairingState.NotFound;
        }

        private bool CanExecuteUnPairAccessory(WirelessAccessory waAccessory)
        {
            var pairingState = PairingState.Unpaired;
            if (waAccessory != null)
                pairingState = waAccessory.PairingStateVisual;
            // Each query refreshes ConnectionState, which can close the searching dialog if the
            // link dropped mid-pairing. A row shown as NotFound cannot be unpaired, and a null row
            // is treated as Unpaired.
            GetConnectionState();
            return ConnectionState == ConnectionState.Connected &&
                DiscoveryState != DiscoveryState.Discovering &&
                PairingState != PairingState.Pairing &&
                pairingState != PairingState.NotFound
                && CanModify;
        }

        private async Task InitiatePairingExecuted(WirelessAccessory wirelessAccessory)
        {
            // Rows with no underlying accessory are ignored.
            if (wirelessAccessory is not { Accessory: { } }) return;
            await DoPairing(wirelessAccessory);
            CommandManager.InvalidateRequerySuggested();
        }

        private async Task OnDoPairingProcessCompleted(CommunicationStatusMessage result)
        {
            try
            {
                // Closes the searching dialog only if it is still open, meaning its result
                // callback has not run yet.
                if (_IsSearching)
                {
                    await (CyveZoDialogService?.RaiseRequestCloseDialogAsync("SearchingDialog") ?? Task.CompletedTask);
                }
                // Every result takes the same path; Success only adds a log line.
                switch (result)
                {
                    default:
                        await _AccessoriesHandler.RefreshAccessories();
                        // Reaching this point with no target group throws, and the catch below
                        // only logs it, so no state or banner changes.
                        if (SelectedWirelessAccessories != null)
                        {
                            var pairingState = PairingState.Unpaired;
                            // Paired rows are counted before and after the rebuild, because the
                            // handler refresh above only updates the session data. Equal counts
                            // mean nothing new was paired and give NotFound; 1 before and 2 after
                            // gives Paired; a fall to 0 leaves Unpaired.
                            var accCountBeforeRefresh = SelectedWirelessAccessories.Accessories.Where(p => p.PairingStateVisual == PairingState.Paired).Count();
                            GetAccessories();
                            var accCountAfterRefresh = SelectedWirelessAccessories.Accessories.Where(p => p.PairingStateVisual == PairingState.Paired).Count();
                            if (accCountBeforeRefresh == accCountAfterRefresh)
                                pairingState = PairingState.NotFound;
                            else if (SelectedWirelessAccessories.PairedCount > 0)
                                pairingState = PairingState.Paired;
                            SelectedWirelessAccessories.PairingState = pairingState;
                            SelectedWirelessAccessories.SelectedAccessory.PairingStateVisual = pairingState;
                            PairingState = pairingState;
                        }
                        else
                            throw new Exception("You forgot to set SelectedWirelessAccessories!");
                        UpdateMessageBanners();
                        if (result == CommunicationStatusMessage.Success)
                        {
                            _Logger.Log("AccessoriesPairingViewModel: Pairing Process Completed", Category.Info);
                        }
                        CommandManager.InvalidateRequerySuggested();
                        break;
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        /// <summary>
        /// Pairing needs a connected link, no pairing or discovery in progress, and modify rights;
        /// a row's own NotFound state does not block a new attempt. Each query also refreshes
        /// ConnectionState.
        /// </summary>
        private bool CanInitiatePairing(WirelessAccessory wirelessAccessory)
        {
            GetConnectionState();
            return ConnectionState == ConnectionState.Connected &&
                PairingState != PairingState.Pairing &&
                DiscoveryState != DiscoveryState.Discovering
                && CanModify;
        }

        /// <summary>
        /// This method updates the Messages shown on Application.
        /// This looks at the current state and the static message stored from the string service for the current pairing state.
        /// </summary>
        private void UpdateMessageBanners()
        {
            try
            {
                // One blank name with id -1 is used to clear either message.
                ObjectName emptyName = new(-1, string.Empty);
                // With no remote, bridge or streamer rows, the not-assigned text wins over any
                // pairing state; BLE rows are not counted.
                if (RemoteControls.Accessories.Count == 0 && BluetoothBridges.Accessories.Count == 0 && Streamers.Accessories.Count == 0)
                {
                    UpperAccessoriesMessage = GetString(StringIDs.AccessoriesNotAssigned);
                    SearchingDialogMessage = emptyName;
                    ShowManageInstrumentsButton = false;
                    ShowRefreshButton = true;
                    ShowPairingIcon = false;
                    return;
                }
                // During pairing, the dialog message names the target type. A group type missing
                // from the switch falls through to the NotFound check and then to the default
                // reset below.
                if (PairingState == PairingState.Pairing && SelectedWirelessAccessories != null)
                {
                    PairingIconType = SelectedWirelessAccessories.Type;
                    ShowManageInstrumentsButton = false;
                    ShowRefreshButton = true;
                    ShowPairingIcon = true;
                    switch ((SelectedWirelessAccessories.Type))
                    {
                        case FuseAccessoryType.BTB:
                            UpperAccessoriesMessage = emptyName;
                            SearchingDialogMessage = GetString(StringIDs.PairingBTB);
                            return;
                        case FuseAccessoryType.RemoteControl:
                            UpperAccessoriesMessage = emptyName;
                            SearchingDialogMessage = GetString(StringIDs.PairingRemote);
                            return;
                        case FuseAccessoryType.Streamer:
                            UpperAccessoriesMessage = emptyName;
                            SearchingDialogMessage = GetString(StringIDs.PairingStreamer);
                            return;
                    }
                }
                if (PairingState == PairingState.NotFound && SelectedWirelessAccessories != null)
                {
                    PairingIconType = SelectedWirelessAccessories.Type;
                    ShowManageInstrumentsButton = false;
                    ShowRefreshButton = true;
                    ShowPairingIcon = true;
                    switch ((SelectedWirelessAccessories.Type))
                    {
                        case FuseAccessoryType.BTB:
                            UpperAccessoriesMessage = emptyName;
                            SearchingDialogMessage = GetString(StringIDs.BTBNotFound);
                            return;
                        case FuseAccessoryType.RemoteControl:
                            UpperAccessoriesMessage = emptyName;
                            SearchingDialogMessage = GetString(StringIDs.RemoteNotFound);
                            return;
                        case FuseAccessoryType.Streamer:
                            UpperAccessoriesMessage = emptyName;
                            SearchingDialogMessage = GetString(StringIDs.StreamerNotFound);
                            return;
                    }
                }
                // Default when not pairing and not NotFound, or when no target group is set: both
                // messages are cleared and the pairing icon is hidden.
                UpperAccessoriesMessage = emptyName;
                SearchingDialogMessage = emptyName;
                ShowManageInstrumentsButton = false;
                ShowRefreshButton = true;
                ShowPairingIcon = false;
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        /// <summary>
        /// With both products present, both must be connected. With one product, that one must be
        /// connected. Example: both present, right connected and left not, gives Disconnected,
        /// because the else-if branches are skipped once the first condition matches.
        /// </summary>
        private void GetConnectionState()
        {
            try
            {
                if (_Session.LeftActiveProduct != null && _Session.RightActiveProduct != null)
                {
                    if (_Session.RightActiveProduct.IsConnected && _Session.LeftActiveProduct.IsConnected)
                    {
                        ConnectionState = ConnectionState.Connected;
                        return;
                    }
                }
                else if (_Session.RightActiveProduct != null && _Session.RightActiveProduct.IsConnected)
                {
                    ConnectionState = ConnectionState.Connected;
                    return;
                }
                else if (_Session.LeftActiveProduct != null && _Session.LeftActiveProduct.IsConnected)
                {
                    ConnectionState = ConnectionState.Connected;
                    return;
                }
                ConnectionState = ConnectionState.Disconnected;
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }
        public void OnNavigatedTo(NavigationContext navigationContext)
        {

        }

        /// <summary>
        /// Sets the BLE mode.
        /// If a product is configured with BLE program, BLE section will show up.
        /// </summary>
        private void SetBLEViewMode()
        {
            // ShowBLE is switched on here and never switched off; GetAccessories then runs so the
            // BLE rows appear.
            if (IsBleVisible)
            {
                ShowBLE = true;
                InitializeBLEMode();
            }
            GetAccessories();
        }

        private void InitializeBLEMode()
        {
            // Created once. Receivers that support detection get the generic-central type and
            // others plain BLE; either way AddBluetoothLowEngDevices lists all three BLE kinds.
            if (BluetoothLowEngDevices == null)
            {
                if (_Session.IsDetectableReceiverSupported)
                {
                    BluetoothLowEngDevices = new WirelessAccessories(FuseAccessoryType.BleGenericCentral, _StringServiceManager);
                }
                else
                {
                    BluetoothLowEngDevices = new WirelessAccessories(FuseAccessoryType.BLE, _StringServiceManager);
                }
            }
        }

        /// <summary>
        /// The same instance is reused for every navigation to this view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        private async Task ShowSearchingDialog(string strHeadline)
        {
            try
            {
                // The headline lives on this view model, and the view model itself is passed as
                // DialogContext so the dialog binds to it. StopSearchingForAccessories is the
                // callback for when the dialog returns a result.
                SearchingDialogHeadline = GetString(strHeadline);
                // Set before the dialog opens so the completion handler knows it has a dialog to
                // close.
                _IsSearching = true;
                var prompts = new DialogParameters
                    {
                        {"Title", GetString(StringIDs.SearchingForAccessory)},
                        {"DialogContext", this}
                    };
                await (CyveZoDialogService?.ShowAsync("SearchingDialog", prompts, StopSearchingForAccessories, true) ?? Task.CompletedTask);
            }
            catch (Exception ex)
            {
                _Logger.Log(ex.Message, Category.Exception);
            }
        }

        private Task CloseSearchingDialog()
        {
            // With no dialog service, this returns an already completed task.
            return CyveZoDialogService?.RaiseRequestCloseDialogAsync("SearchingDialog") ?? Task.CompletedTask;
        }

        /// <summary>
        /// Clears _IsSearching and tells the handler to stop pairing whenever the dialog reports a
        /// result, whether cancelled or closed after completion.
        /// </summary>
        private Task StopSearchingForAccessories(IDialogResult dialogResult)
        {
            _IsSearching = false;
            _AccessoriesHandler.StopPairing();
            return Task.CompletedTask;
        }

        private void InitializePairingStateVisuals()
        {
            if (BluetoothBridges?.SelectedAccessory?.PairingStateVisual == PairingState.NotFound)
            {
                BluetoothBridges.SelectedAccessory.PairingStateVisual = PairingState.Unpaired; // will update to Paired or NotFound after Scan
            }
            if (RemoteControls?.SelectedAccessory?.PairingStateVisual == PairingState.NotFound)
            {
                RemoteControls.SelectedAccessory.PairingStateVisual = PairingState.Unpaired; // will update to Paired or NotFound after Scan
            }
            if (Streamers?.SelectedAccessory?.PairingStateVisual == PairingState.NotFound)
            {
                Streamers.SelectedAccessory.PairingStateVisual = PairingState.Unpaired; // will update to Paired or NotFound after Scan
            }
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // After a shutdown request, leaving the view no longer touches the devices; otherwise
            // it re-reads the connection state and refreshes.
            if (_ShuttingDown) return;
            GetConnectionState();
            RefreshAccessories().Await();
        }

        private void OnConnectionStatusChanged(EarSide side)
        {
            // In dialog mode, a connection change closes the dialog instead of refreshing it.
            if (IsDialogMode)
            {
                RaiseRequestClose(null, null).Await();
                return;
            }
            GetConnectionState();
            RefreshAccessories().Await();
        }

        private void OnShutDownRequest(ShutDownRequest shutdownRequest)
        {
            _ShuttingDown = true;
            UnsuscribeToEvents();
        }

        private void OnProductClearedEvent(EventArgs<EarSide> obj)
        {
            GetConnectionState();
            // Refreshes only if at least one remaining product is connected.
            if ((_Session.RightActiveProduct != null && _Session.RightActiveProduct.IsConnected) ||
                (_Session.LeftActiveProduct != null && _Session.LeftActiveProduct.IsConnected))
            {
                RefreshAccessories().Await();
            }
        }

        private void OnHostLoadCompleted(EventArgs obj)
        {
            RefreshAccessories().Await();
        }

        /// <summary>
        /// Must run after the groups exist, because every handler ends in RefreshAccessories, which
        /// rebuilds them; UnsuscribeToEvents mirrors this list.
        /// </summary>
        private void SuscribeToEvents()
        {
            PropertyChanged += AccessoryPairingViewModel_PropertyChanged;
            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<ConnectionStatusChangedEvent>()?.Subscribe(OnConnectionStatusChanged);
                _EventAggregator.GetEvent<InstrumentReadCompletedEvent>()?.Subscribe(OnInstrumentReadCompleted);
                _EventAggregator.GetEvent<HostLoadCompletedEvent>()?.Subscribe(OnHostLoadCompleted);
                _EventAggregator.GetEvent<ProductClearedEvent>()?.Subscribe(OnProductClearedEvent);
                _EventAggregator.GetEvent<ShuttingDownEvent>()?.Subscribe(OnShutDownRequest);
                _EventAggregator.GetEvent<TeleaudiologySessionEvent>()?.Subscribe(OnTeleAudiologyEvent);
            }
        }

        private void OnTeleAudiologyEvent(ITeleAudiologyViewModel obj)
        {
            // A null event, or one with no session in progress, enables accessories; only a
            // session in progress disables them.
            IsAccessoriesEnabled = true;
            if (obj is { IsSessionInProgress: true })
            {
                IsAccessoriesEnabled = false;
            }
        }

        private void UnsuscribeToEvents()
        {
            // Detaches exactly what SuscribeToEvents attached; it runs on shutdown and again on
            // dispose.
            PropertyChanged -= AccessoryPairingViewModel_PropertyChanged;
            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<ConnectionStatusChangedEvent>()?.Unsubscribe(OnConnectionStatusChanged);
                _EventAggregator.GetEvent<InstrumentReadCompletedEvent>()?.Unsubscribe(OnInstrumentReadCompleted);
                _EventAggregator.GetEvent<HostLoadCompletedEvent>()?.Unsubscribe(OnHostLoadCompleted);
                _EventAggregator.GetEvent<ProductClearedEvent>()?.Unsubscribe(OnProductClearedEvent);
                _EventAggregator.GetEvent<ShuttingDownEvent>()?.Unsubscribe(OnShutDownRequest);
                _EventAggregator.GetEvent<TeleaudiologySessionEvent>()?.Unsubscribe(OnTeleAudiologyEvent);
            }

        }

        public override void Dispose()
        {
            base.Dispose();
            // Unsubscribing on dispose stops event callbacks from reaching this instance;
            // IsInitialized is then reset.
            UnsuscribeToEvents();
            IsInitialized = false;
        }

        /// <summary>
        /// String-service keys for this screen, registered through AddStrings in Initialize and
        /// read with GetString; the values are lookup keys, not display text.
        /// </summary>
        internal static class StringIDs
        {
            // SearchingForAccessory header
            public const string PairingRemote = "3877";
            public const string PairingBTB = "3878";
            public const string PairingStreamer = "3879";

            public const string Done = "3772";
            // "Streamers"
            public const string Streamers = "3866";
            // "Remote controls"
            public const string RemoteControls = "3867";
            // "Bluetooth audio bridges",
            public const string BluetoothBridges = "3868";

            /* "Remote Controls" */
            public const string RemoteControls2 = "7689";

            /* "Bluetooth audio bridges" */
            public const string BluetoothBridges2 = "7688";

            // "Manage accessories",
            public const string ManagaeInstruments = "3869";
            // "Show network summary",
            public const string NetworkSummary = "3870";
            // "Add",
            public const string Add = "3871";
            // "Cancel",
            public const string Cancel = "2190";
            // "Retry",
            public const string Retry = "2199";
            // "Remove",
            public const string Remove = "3876";
            // Refresh
            public const string Refresh = "3872";

            public const string SearchingRemote = "3873";
            public const string SearchingBTB = "3874";
            public const string SearchingStreamer = "3875";
            public const string SearchingForAccessory = "6724";

            public const string RemoteNotFound = "3901";
            public const string BTBNotFound = "3902";
            public const string StreamerNotFound = "3903";

            // "Connect",
            public const string Connect = "2182";

            // "Serial number:",
            public const string SerialNumberColon = "3764";

            // "Accessory Updater",
            public const string AccessoryUpdater = "6151";

            // "Channel 1",
            public const string Channel1 = "7003";

            // "Channel 2",
            public const string Channel2 = "7004";

            // "Channel 3",
            public const string Channel3 = "7002";

            //"Manage Accessories"
            public const string ManageAccessories = "3771";

            // "None",
            public const string None = "3766";
            public const string ViewAssociatedHIs = "8240";
            public const string SearchingToolTip = "9747";

            //Instruement not selected
            public const string InstructionAccDefault = "5289";
            public const string InstructionAccNotConnected = "5290";
            public const string InstructionAccNotAssigned = "5291";
            public const string InstructionAccNotDiscovery = "5292";
            public const string InstructionAccNotFound = "5293";
            public const string InstructionSummaryVerify = "5294";
            public const string RightInstrument = "3760";
            public const string LeftInstrument = "3761";
            public const string Family = "3762";
            public const string Model = "3763";
            public const string SerialNumber = "3765";
            public const string Beep = "3773";
            //For Emergency banner
            public const string BLEInfoFlyOut = "8279";
            //For apple help banner
            public const string IPhone = "7693";
            public const string PairedDevice0Of5 = "8243";
            public const string PairedDevice1Of5 = "7999";
            public const string PairedDevice2Of5 = "8000";
            public const string PairedDevice3Of5 = "8001";
            public const string PairedDevice4Of5 = "8002";
            public const string PairedDevice5Of5 = "8003";

            public const string AccessoriesNumPaired = "9177";
            public const string AccessoriesNotAssigned = "3865";

            public const string NonBLEInfoFlyOut = "9874";

        }


    }
}
