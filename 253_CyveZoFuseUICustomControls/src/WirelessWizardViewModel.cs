using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.DeviceAccessLayer;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// All public state is held in dependency properties read and written through GetValue and
    /// SetValue, so it belongs to the thread that owns this object; this is why every external
    /// event handler below forwards its work to ThreadManager.MainThread before touching any
    /// property.
    /// </summary>
    public class WirelessWizardViewModel : ViewModel
    {
        #region Dependency Properties

        public static readonly DependencyProperty InstrumentsFoundProperty = DependencyProperty.Register("InstrumentsFound", typeof(string), typeof(WirelessWizardViewModel), new FrameworkPropertyMetadata(string.Empty));

        /// <summary>
        /// Properties registered with a change callback re-derive other state when their value
        /// changes: DiscoveryState refreshes the instructional texts, the two instrument properties
        /// refresh their Selected flag and the banners, and ConnectionState refreshes the banners.
        /// WPF only runs these callbacks when the new value differs from the old one, so assigning
        /// the current value again triggers nothing.
        /// </summary>
        public static readonly DependencyProperty DiscoveryStateProperty = DependencyProperty.Register("DiscoveryState", typeof(DiscoveryState), typeof(WirelessWizardViewModel), new FrameworkPropertyMetadata(DiscoveryState.Undiscovered, OnDiscoveryStateChanged));
        public static readonly DependencyProperty RightInstrumentProperty = DependencyProperty.Register("RightInstrument", typeof(DiscoveredInstrument), typeof(WirelessWizardViewModel), new FrameworkPropertyMetadata(null, OnRightInstrumentChanged));
        public static readonly DependencyProperty ConnectionStateProperty = DependencyProperty.Register("ConnectionState", typeof(ConnectionState), typeof(WirelessWizardViewModel), new FrameworkPropertyMetadata(ConnectionState.Disconnected, OnConnectionStateChanged));
        public static readonly DependencyProperty LeftInstrumentProperty = DependencyProperty.Register("LeftInstrument", typeof(DiscoveredInstrument), typeof(WirelessWizardViewModel), new FrameworkPropertyMetadata(null, OnLeftInstrumentChanged));
        public static readonly DependencyProperty RightSelectedProperty = DependencyProperty.Register("RightSelected", typeof(bool), typeof(WirelessWizardViewModel), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty LeftSelectedProperty = DependencyProperty.Register("LeftSelected", typeof(bool), typeof(WirelessWizardViewModel), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// AvailableCommDevices holds the session's communication-device preference object itself,
        /// and SelectedCommDevice mirrors its Value; the change callback of SelectedCommDevice
        /// writes the choice back into that preference.
        /// </summary>
        public static readonly DependencyProperty AvailableCommDevicesProperty = DependencyProperty.Register("AvailableCommDevices", typeof(PreferenceEnum), typeof(WirelessWizardViewModel), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty SelectedCommDeviceProperty = DependencyProperty.Register("SelectedCommDevice", typeof(PreferenceValue), typeof(WirelessWizardViewModel), new FrameworkPropertyMetadata(null, OnSelectedCommDeviceChanged));

        public static readonly DependencyProperty CommIsWirelessProperty = DependencyProperty.Register("CommIsWireless", typeof(bool), typeof(WirelessWizardViewModel), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty UpperAccessoriesMessageProperty = DependencyProperty.Register("UpperAccessoriesMessage", typeof(ObjectName), typeof(WirelessWizardViewModel), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty LowerAccessoriesMessageProperty = DependencyProperty.Register("LowerAccessoriesMessage", typeof(ObjectName), typeof(WirelessWizardViewModel), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// PairingIconType is set to the type of the collection being paired whenever the banners
        /// show a pairing or not-found message; RemoteControl is only the starting value.
        /// </summary>
        public static readonly DependencyProperty PairingIconTypeProperty = DependencyProperty.Register("PairingIconType", typeof(FuseAccessoryType), typeof(WirelessWizardViewModel), new FrameworkPropertyMetadata(FuseAccessoryType.RemoteControl));

        public static readonly DependencyProperty ShowRefreshButtonProperty = DependencyProperty.Register("ShowRefreshButton", typeof(bool), typeof(WirelessWizardViewModel), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty ShowManageInstrumentsButtonProperty = DependencyProperty.Register("ShowManageInstrumentsButton", typeof(bool), typeof(WirelessWizardViewModel), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty ShowPairingIconProperty = DependencyProperty.Register("ShowPairingIcon", typeof(bool), typeof(WirelessWizardViewModel), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty ShowAccessoryUpdateProperty = DependencyProperty.Register("ShowAccessoryUpdate", typeof(bool), typeof(WirelessWizardViewModel), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty RemoteControlsProperty = DependencyProperty.Register("RemoteControls", typeof(WirelessAccessories), typeof(WirelessWizardViewModel), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty BluetoothBridgesProperty = DependencyProperty.Register("BluetoothBridges", typeof(WirelessAccessories), typeof(WirelessWizardViewModel), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty StreamersProperty = DependencyProperty.Register("Streamers", typeof(WirelessAccessories), typeof(WirelessWizardViewModel), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty BluetoothLowEngDevicesProperty = DependencyProperty.Register("BluetoothLowEngDevices", typeof(WirelessAccessories), typeof(WirelessWizardViewModel), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty PairingStateProperty = DependencyProperty.Register("PairingState", typeof(PairingState), typeof(WirelessWizardViewModel), new FrameworkPropertyMetadata(PairingState.Unpaired));
        /// <summary>
        /// These four star widths (1, 1, 3 and 5) apply only until GetColumnWidths runs, which
        /// replaces each with a star weight equal to the number of accessories in that column, or a
        /// zero-pixel width when the column is empty.
        /// </summary>
        public static readonly DependencyProperty RemoteColWidthProperty = DependencyProperty.Register("RemoteColWidth", typeof(System.Windows.GridLength), typeof(WirelessWizardViewModel), new FrameworkPropertyMetadata(new System.Windows.GridLength(1.0, GridUnitType.Star)));
        public static readonly DependencyProperty BTBColWidthProperty = DependencyProperty.Register("BTBColWidth", typeof(System.Windows.GridLength), typeof(WirelessWizardViewModel), new FrameworkPropertyMetadata(new System.Windows.GridLength(1.0, GridUnitType.Star)));
        public static readonly DependencyProperty SASColWidthProperty = DependencyProperty.Register("SASColWidth", typeof(System.Windows.GridLength), typeof(WirelessWizardViewModel), new FrameworkPropertyMetadata(new System.Windows.GridLength(3.0, GridUnitType.Star)));
        public static readonly DependencyProperty BLEColWidthProperty = DependencyProperty.Register("BLEColWidth", typeof(System.Windows.GridLength), typeof(WirelessWizardViewModel), new FrameworkPropertyMetadata(new System.Windows.GridLength(5.0, GridUnitType.Star)));
        public static readonly DependencyProperty ConnectionCompletedCallbackProperty = DependencyProperty.Register("ConnectionCompletedCallback", typeof(WirelessWizardWin.ConnectionCompletedDelegate), typeof(WirelessWizardViewModel), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty InstructionalTextInstrumentsProperty = DependencyProperty.Register("InstructionalTextInstruments", typeof(ObjectName), typeof(WirelessWizardViewModel), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty InstructionalTextAccessoriesProperty = DependencyProperty.Register("InstructionalTextAccessories", typeof(ObjectName), typeof(WirelessWizardViewModel), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty InstructionalTextSummaryProperty = DependencyProperty.Register("InstructionalTextSummary", typeof(ObjectName), typeof(WirelessWizardViewModel), new FrameworkPropertyMetadata(null));
        
        /// <summary>
        /// BTBAddRemoveVisibility is recomputed by SetMFIBTBButtonVisibility on each accessory
        /// rebuild, and BTBDisplayName receives the paired-count text chosen by
        /// UpdateMFIBLETextDisplay.
        /// </summary>
        public static readonly DependencyProperty BTBAddRemoveVisibilityProperty = DependencyProperty.Register("BTBAddRemoveVisibility", typeof(Visibility), typeof(WirelessWizardViewModel), new FrameworkPropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty BTBDisplayNameProperty = DependencyProperty.Register("BTBDisplayName", typeof(ObjectName), typeof(WirelessWizardViewModel), new FrameworkPropertyMetadata(new ObjectName ()));
        #endregion
     
        #region RoutedUICommands

        /// <summary>
        /// Each of these static commands is bound in AddCommands to one Executed handler and one
        /// CanExecute handler on the view; the first constructor argument is only the command's
        /// display text.
        /// </summary>
        public static RoutedUICommand BeepDevice = new RoutedUICommand("Beep", "BeepDevice", (typeof(WirelessWizardViewModel)));
        public static RoutedUICommand NavigateToAccessories = new RoutedUICommand("Accessories", "NavigateToAccessories", (typeof(WirelessWizardViewModel)));
        public static RoutedUICommand NavigateToSummary = new RoutedUICommand("Network Summary", "NavigateToSummary", (typeof(WirelessWizardViewModel)));
        public static RoutedUICommand NavigateToDone = new RoutedUICommand("Done", "NavigateToDone", (typeof(WirelessWizardViewModel)));
        public static RoutedUICommand LaunchAccessoryUpdate = new RoutedUICommand("AccessoryUpdate", "LaunchAccessoryUpdate", (typeof(WirelessWizardViewModel)));
        public static RoutedUICommand TestConnection = new RoutedUICommand("Test Connection", "TestConnection", (typeof(WirelessWizardViewModel)));
        public static RoutedUICommand RefreshPairingTable = new RoutedUICommand("Refresh", "RefreshPairingTable", (typeof(WirelessWizardViewModel)));
        public static RoutedUICommand InitiatePairing = new RoutedUICommand("Initiate Pairing", "InitiatePairing", (typeof(WirelessWizardViewModel)));
        public static RoutedUICommand CancelPairing = new RoutedUICommand("Cancel Pairing", "CancelPairing", (typeof(WirelessWizardViewModel)));
        public static RoutedUICommand RetryPairing = new RoutedUICommand("Retry Pairing", "RetryPairing", (typeof(WirelessWizardViewModel)));
        public static RoutedUICommand UnPairAccessory = new RoutedUICommand("Unpair", "UnPairAccessory", (typeof(WirelessWizardViewModel)));

        #endregion

        #region Private Fields

        /// <summary>
        /// Cached references to the session's left and right products, kept so that the
        /// StateChanged handler can be removed from the previous product when the session swaps one
        /// in AttachToActiveProducts.
        /// </summary>
        private ActiveProduct _ActiveProductLeft;
        private ActiveProduct _ActiveProductRight;
        /// <summary>
        /// One delegate instance, created in the constructor, used for every += and -= on the
        /// products' PropertyChanged events.
        /// </summary>
        private PropertyChangedEventHandler _StateChanged;
        /// <summary>
        /// Accessory collection of the type currently being paired, chosen by
        /// InitiatePairingExecuted; DoPairing, RetryPairing, CancelPairingExecuted, the banner
        /// logic and the pairing completion all read it, and a retry reuses whatever the last
        /// initiation chose.
        /// </summary>
        private WirelessAccessories _SelectedAccessories;
        /// <summary>
        /// Raised for the duration of SyncActiveProducts so that DoActiveProductChanged ignores the
        /// session notifications that ClearActiveProducts raises while products are being cleared.
        /// </summary>
        private bool _SyncingProducts;
        private ISession _Session;
        private IConfigMan _ConfigMan;
        private DeviceAccessLayer.DeviceManager _DeviceManager;
        private IFrameWorkController _FrameworkController;
        /// <summary>
        /// Filled from the "BeepDelay" session preference in the constructor, falling back to
        /// LocalConstants.DefaultBeepDelay.
        /// </summary>
        private int _BeepDelay;
        /// <summary>
        /// Taken from configMan.StrServiceManager once in the constructor; UpdateMFIBLETextDisplay
        /// reads strings through it, while the other methods fetch _ConfigMan.StrServiceManager
        /// again at each call.
        /// </summary>
        private readonly IStringServiceManager _StringServiceManager;

        #endregion Private Fields

        #region Local Contstants
        /// <summary>
        /// Value is the property name that DoAvailableCommDevicesChanged reacts to,
        /// NullSerialnumber minus one yields the serial "-1" that CanShowInList hides,
        /// PairingTimeout is DoPairing's fallback when the "PairingTime" preference is absent, and
        /// DefaultBeepDelay is the fallback for "BeepDelay".
        /// </summary>
        private static class LocalConstants
        {
            public const string Wireless = "Wireless";
            public const string Value = "Value";
            public const int NullSerialnumber = 0;
            public const int NullNetworkAddress = 0;
            public const int PairingTimeout = 30;
            public const int DefaultBeepDelay = 5;
        }
        #endregion Constants

        #region Local String  ID's
        /// <summary>
        /// Keys passed to the string service's GetString; the texts are looked up each time a
        /// message, title or banner is set, never cached here.
        /// </summary>
        private static class LocalStringIDs
        {
            public const string FailedToConnect = "2172";
            public const string DongleMessage = "3781";
            public const string BeepMessage = "3794";
            public const string SearchAgain = "3780";
            public const string ProductMismatch = "3857";
            public const string MismatchError = "3513";
            public const string TestFailed = "3286";
            public const string CommTest = "3285";
            public const string RemoteControl = "3858";
            public const string BluetoothBridge = "3859";
            public const string Streamer = "3860";
            public const string InstrumentsNotConnected = "3863";
            public const string InstrumentsNotAssigned = "3864";
            public const string AccessoriesNotAssigned = "3865";
            public const string PairingRemote = "3877";
            public const string PairingBTB = "3878";
            public const string PairingStreamer = "3879";
            public const string RemoteNotFound = "3901";
            public const string BTBNotFound = "3902";
            public const string StreamerNotFound = "3903";
            public const string InstructionInstDicovery = "6989";
            public const string InstructionInstAssign = "5286";
            public const string InstructionInstNotFound = "5287";
            public const string InstructionInstConfirm = "5288";
            public const string InstructionAccDefault = "5289";
            public const string InstructionAccNotConnected = "5290";
            public const string InstructionAccNotAssigned = "5291";
            public const string InstructionAccNotDiscovery = "5292";
            public const string InstructionAccNotFound = "5293";
            public const string InstructionSummaryVerify = "5294";
            public const string WirelssMatchingMessage = "3512";
            public const string InstrumentsFound = "6988";
            public const string BluetoothBridges = "3868";
            public const string BluetoothBridges2 = "7688";
            public const string IPhone = "7693";
            public const string PairedDevice0Of5 = "8243";
            public const string PairedDevice1Of5 = "7999";
            public const string PairedDevice2Of5 = "8000";
            public const string PairedDevice3Of5 = "8001";
            public const string PairedDevice4Of5 = "8002";
            public const string PairedDevice5Of5 = "8003";
        }
        #endregion Local String ID's

        #region Public Events

        /// <summary>
        /// Raised by the three navigation commands with the target page; nothing is raised when no
        /// handler is attached.
        /// </summary>
        public event EventHandler<NavigationEventArgs> Navigate;

        #endregion Public Events

        #region Public Properties

        public string InstrumentsFound { get { return (string)GetValue(InstrumentsFoundProperty); } set { SetValue(InstrumentsFoundProperty, value); } }
        public DiscoveryState DiscoveryState { get { return (DiscoveryState)GetValue(DiscoveryStateProperty); } set { SetValue(DiscoveryStateProperty, value); } }
        /// <summary>
        /// Static WPF callback; d is the instance whose DiscoveryState changed, and the as-cast
        /// with ?. skips any other owner.
        /// </summary>
        private static void OnDiscoveryStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var vm = d as WirelessWizardViewModel;
            vm?.UpdateInstructionalText();
        }

        public DiscoveredInstrument RightInstrument { get { return (DiscoveredInstrument)GetValue(RightInstrumentProperty); } set { SetValue(RightInstrumentProperty, value); } }
        /// <summary>
        /// Keeps RightSelected in step with whether a right instrument is set, then refreshes the
        /// banners, which also re-runs the instructional texts. Beyond its first check
        /// UpdateMessageBanners reads the accessory collections, so setting an instrument before
        /// Load can throw there.
        /// </summary>
        private static void OnRightInstrumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var vm = d as WirelessWizardViewModel;
            if (vm != null)
            {
                vm.RightSelected = vm.RightInstrument != null;
                vm.UpdateMessageBanners();
            }
        }
        public ConnectionState ConnectionState { get { return (ConnectionState)GetValue(ConnectionStateProperty); } set { SetValue(ConnectionStateProperty, value); } }
        /// <summary>
        /// ConnectionState feeds CanInitiatePairing and CanUnPairAccessory; the banners are
        /// refreshed here, and command availability follows at the next requery.
        /// </summary>
        private static void OnConnectionStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var vm = d as WirelessWizardViewModel;
            vm?.UpdateMessageBanners();
        }
        public DiscoveredInstrument LeftInstrument { get { return (DiscoveredInstrument)GetValue(LeftInstrumentProperty); } set { SetValue(LeftInstrumentProperty, value); } }
        /// <summary>
        /// Mirror of OnRightInstrumentChanged for the left side: LeftSelected becomes true exactly
        /// when LeftInstrument is non-null, then the banners are rebuilt.
        /// </summary>
        private static void OnLeftInstrumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var vm = d as WirelessWizardViewModel;
            if (vm != null)
            {
                vm.LeftSelected = vm.LeftInstrument != null;
                vm.UpdateMessageBanners();
            }
        }
        public bool RightSelected { get { return (bool)GetValue(RightSelectedProperty); } set { SetValue(RightSelectedProperty, value); } }
        public bool LeftSelected { get { return (bool)GetValue(LeftSelectedProperty); } set { SetValue(LeftSelectedProperty, value); } }

        public PreferenceEnum AvailableCommDevices { get { return (PreferenceEnum)GetValue(AvailableCommDevicesProperty); } set { SetValue(AvailableCommDevicesProperty, value); } }
        public PreferenceValue SelectedCommDevice { get { return (PreferenceValue)GetValue(SelectedCommDeviceProperty); } set { SetValue(SelectedCommDeviceProperty, value); } }
        /// <summary>
        /// A null new value or a missing preference leaves the preference untouched. Otherwise the
        /// choice is written into the preference's Value; if the preference then raises
        /// PropertyChanged for "Value", DoAvailableCommDevicesChanged recomputes CommIsWireless.
        /// The requery re-evaluates CanTestConnection for the new device.
        /// </summary>
        private static void OnSelectedCommDeviceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var vm = d as WirelessWizardViewModel;
            var val = e.NewValue as PreferenceValue;

            if (vm != null && vm.AvailableCommDevices != null && val != null)
            {
                vm.AvailableCommDevices.Value = val;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public bool CommIsWireless { get { return (bool)GetValue(CommIsWirelessProperty); } set { SetValue(CommIsWirelessProperty, value); } }

        public ObjectName UpperAccessoriesMessage { get { return (ObjectName)GetValue(UpperAccessoriesMessageProperty); } set { SetValue(UpperAccessoriesMessageProperty, value); } }
        public ObjectName LowerAccessoriesMessage { get { return (ObjectName)GetValue(LowerAccessoriesMessageProperty); } set { SetValue(LowerAccessoriesMessageProperty, value); } }
        public FuseAccessoryType PairingIconType { get { return (FuseAccessoryType)GetValue(PairingIconTypeProperty); } set { SetValue(PairingIconTypeProperty, value); } }

        public bool ShowRefreshButton { get { return (bool)GetValue(ShowRefreshButtonProperty); } set { SetValue(ShowRefreshButtonProperty, value); } }

        public bool ShowManageInstrumentsButton { get { return (bool)GetValue(ShowManageInstrumentsButtonProperty); } set { SetValue(ShowManageInstrumentsButtonProperty, value); } }
        public bool ShowPairingIcon { get { return (bool)GetValue(ShowPairingIconProperty); } set { SetValue(ShowPairingIconProperty, value); } }
        public bool ShowAccessoryUpdate { get { return (bool)GetValue(ShowAccessoryUpdateProperty); } set { SetValue(ShowAccessoryUpdateProperty, value); } }

        public WirelessAccessories RemoteControls { get { return (WirelessAccessories)GetValue(RemoteControlsProperty); } set { SetValue(RemoteControlsProperty, value); } }
        public WirelessAccessories BluetoothBridges { get { return (WirelessAccessories)GetValue(BluetoothBridgesProperty); } set { SetValue(BluetoothBridgesProperty, value); } }
        public WirelessAccessories Streamers { get { return (WirelessAccessories)GetValue(StreamersProperty); } set { SetValue(StreamersProperty, value); } }
        public WirelessAccessories BluetoothLowEngDevices { get { return (WirelessAccessories)GetValue(BluetoothLowEngDevicesProperty); } set { SetValue(BluetoothLowEngDevicesProperty, value); } }
        public PairingState PairingState { get { return (PairingState)GetValue(PairingStateProperty); } set { SetValue(PairingStateProperty, value); } }
        public System.Windows.GridLength RemoteColWidth { get { return (System.Windows.GridLength)GetValue(RemoteColWidthProperty); } set { SetValue(RemoteColWidthProperty, value); } }
        public System.Windows.GridLength BTBColWidth { get { return (System.Windows.GridLength)GetValue(BTBColWidthProperty); } set { SetValue(BTBColWidthProperty, value); } }
        public System.Windows.GridLength SASColWidth { get { return (System.Windows.GridLength)GetValue(SASColWidthProperty); } set { SetValue(SASColWidthProperty, value); } }
        public System.Windows.GridLength BLEColWidth { get { return (System.Windows.GridLength)GetValue(BLEColWidthProperty); } set { SetValue(BLEColWidthProperty, value); } }
        public WirelessWizardWin.ConnectionCompletedDelegate ConnectionCompletedCallback { get { return (WirelessWizardWin.ConnectionCompletedDelegate)GetValue(ConnectionCompletedCallbackProperty); } set { SetValue(ConnectionCompletedCallbackProperty, value); } }

        public ObjectName InstructionalTextInstruments { get { return (ObjectName)GetValue(InstructionalTextInstrumentsProperty); } set { SetValue(InstructionalTextInstrumentsProperty, value); } }
        public ObjectName InstructionalTextAccessories { get { return (ObjectName)GetValue(InstructionalTextAccessoriesProperty); } set { SetValue(InstructionalTextAccessoriesProperty, value); } }
        public ObjectName InstructionalTextSummary { get { return (ObjectName)GetValue(InstructionalTextSummaryProperty); } set { SetValue(InstructionalTextSummaryProperty, value); } }

        public Visibility BTBAddRemoveVisibility { get { return (Visibility)GetValue(BTBAddRemoveVisibilityProperty); } set { SetValue(BTBAddRemoveVisibilityProperty, value); } }
        public ObjectName BTBDisplayName { get { return (ObjectName)GetValue(BTBDisplayNameProperty); } set { SetValue(BTBDisplayNameProperty, value); } }
        #endregion Public Properties

        #region Constructor
        /// <summary>
        /// Throws ArgumentNullException, without a parameter name, when session, configMan,
        /// frameworkController or its DeviceManager is null; the view is only passed on to the base
        /// class. Fields are assigned before AddCommands, which needs View, and before
        /// UpdateInstructionalText, which needs _ConfigMan. The accessory collections are still
        /// null when the constructor returns.
        /// </summary>
        public WirelessWizardViewModel(System.Windows.FrameworkElement view, ISession session, IConfigMan configMan, IFrameWorkController frameworkController) : base(view)
        {
            if (session == null || frameworkController == null || frameworkController.DeviceManager == null || configMan == null)
            {
                throw new ArgumentNullException();
            }
            _Session = session;
            _FrameworkController = frameworkController;
            _DeviceManager = _FrameworkController.DeviceManager;
            _ConfigMan = configMan;
            _FrameworkController = frameworkController;
            _StringServiceManager = configMan.StrServiceManager;
            _StateChanged = StateChanged;

            AddCommands();
            GetBeepDelayPreference();
            // With default property values, both Selected flags false, DiscoveryState Undiscovered
            // and PairingState Unpaired, this picks InstructionInstDicovery for instruments and
            // InstructionAccNotAssigned for accessories.
            UpdateInstructionalText();

            // Read only once here; CanLaunchAccessoryUpdate asks the session again on every
            // requery.
            ShowAccessoryUpdate = _Session.IsAccessoryUpdaterAvailable;
        }
        #endregion Constructor

        #region Command Executors

        /// <summary>
        /// Beeps the DiscoveredInstrument passed as the command parameter; any other parameter does
        /// nothing. A failed status is turned into a DFuseException, so the one catch block handles
        /// both thrown errors and bad statuses: it logs through ExceptionHandler and shows a beep
        /// failure dialog. The using block is left before the catch runs, so the wait cursor is
        /// restored before the dialog opens.
        /// </summary>
        private void BeepDeviceExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                using (new OverrideCursor(Cursors.Wait))
                {
                    var discoveredInstrument = e.Parameter as DiscoveredInstrument;

                    if (discoveredInstrument != null)
                    {
                        var status = CommunicationStatusMessage.Success;
                        // When the instrument reports the side it is connected on and the
                        // session's product on that side exists but is not connected, the beep
                        // fails here without a call to the device manager.
                        if (discoveredInstrument.DeviceInfo.ConnectedSide != null)
                        {
                            var activeProduct = _Session.GetActiveProduct((EarSide)discoveredInstrument.DeviceInfo.ConnectedSide);

                            if (activeProduct != null && activeProduct.IsConnected == false)
                            {
                                status = CommunicationStatusMessage.DeviceCommunicationFail;
                            }
                        }
                        if (status == CommunicationStatusMessage.Success)
                        {
                            status = _DeviceManager.Beep(discoveredInstrument.DeviceInfo);
                        }

                        if (status != CommunicationStatusMessage.Success)
                        {
                            var msg = String.Format("Beep Command Failed: {0}", status);

                            throw new DFuseException(msg, ExceptionSeverity.Critical);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                var title = _ConfigMan.StrServiceManager.GetString(LocalStringIDs.BeepMessage);
                var message = _ConfigMan.StrServiceManager.GetString(LocalStringIDs.FailedToConnect);
                MessageBoxDialog.ShowDeviceMessage(title, message, MessageBoxButtonOptions.OK, DeviceStates.FailedConnect);
            }

            // Runs after success and after failure, so CanBeepDevice is re-evaluated in both
            // cases.
            CommandManager.InvalidateRequerySuggested();

        }
        /// <summary>
        /// The side comes from NetworkPairedState: Left gives LEFT_EAR, Right gives RIGHT_EAR, and
        /// any other state leaves NO_EARS, which disables the command. Otherwise the beep needs a
        /// wireless comm device, an instrument with CanBeep, and a side the session does not report
        /// via IsOneSideConnectedOneSideSimulated. When the parameter is not a
        /// DiscoveredInstrument, CanExecute keeps its default of false.
        /// </summary>
        private void CanBeepDevice(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e == null) { return; }
            DiscoveredInstrument instrument = e.Parameter as DiscoveredInstrument;
            if (instrument != null)
            {
                var side = EarSide.NO_EARS;
                if (instrument.DeviceInfo.NetworkPairedState == PairedState.Left)
                {
                    side = EarSide.LEFT_EAR;
                }
                if (instrument.DeviceInfo.NetworkPairedState == PairedState.Right)
                {
                    side = EarSide.RIGHT_EAR;
                }
                
                e.CanExecute = CommIsWireless && instrument.CanBeep && side != EarSide.NO_EARS && !_Session.IsOneSideConnectedOneSideSimulated(side);
            }
        }

        /// <summary>
        /// Each of the three navigation commands raises Navigate with its own WirelessNavigation
        /// target; its CanExecute only blocks navigation while PairingState is Pairing, so the
        /// wizard cannot leave a page in the middle of pairing.
        /// </summary>
        private void NavigateToAccessoriesExecuted(object sender, ExecutedRoutedEventArgs e)
        { 
            if (Navigate != null)
            {
                Navigate(this, new NavigationEventArgs(WirelessNavigation.Accessories));
            }

            CommandManager.InvalidateRequerySuggested();
        }
        private void CanNavigateToAccessories(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = PairingState != PairingState.Pairing;
        }

        private void NavigateToSummaryExecuted(object sender, ExecutedRoutedEventArgs e)
        { 
            if (Navigate != null)
            {
                Navigate(this, new NavigationEventArgs(WirelessNavigation.BluetoothSmartDevices));
            }

            CommandManager.InvalidateRequerySuggested();
        }

        private void CanNavigateToSummary(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = PairingState != PairingState.Pairing;
        }

        private void NavigateToDoneExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (Navigate != null)
            {
                Navigate(this, new NavigationEventArgs(WirelessNavigation.Done));
            }

            CommandManager.InvalidateRequerySuggested();
        }

        private void CanNavigateToDone(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = PairingState != PairingState.Pairing;
        }

        /// <summary>
        /// Starts the accessory updater through the session; availability is decided in
        /// CanLaunchAccessoryUpdate.
        /// </summary>
        private void LaunchAccessoryUpdateExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            _Session.LaunchAccessoryUpdater();
         
            CommandManager.InvalidateRequerySuggested();
        }

        private void CanLaunchAccessoryUpdate(object sender, CanExecuteRoutedEventArgs e)
        {
            // This is the only CanExecute handler here that marks the event handled, which stops
            // the query from routing further up the element tree.
            e.CanExecute = _Session.IsAccessoryUpdaterAvailable;
            e.Handled = true;
        }

        /// <summary>
        /// One of two known device IDs selects an application preference that holds the path of a
        /// test tool; any other ID leaves pathFileName empty. The preference is read through
        /// ConfigMan.Instance, not the injected _ConfigMan. When the test returns false, a dialog
        /// names the tested device ID. SelectedCommDevice is dereferenced without a check, which
        /// relies on CanTestConnection having rejected null.
        /// </summary>
        private void TestConnectionExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ICommunicationDeviceTest device = new CommunicationDeviceTest();

            var pathFileName = string.Empty;
            if (SelectedCommDevice.ID == "SpeedLink:0")
            {
                pathFileName = ConfigMan.Instance.GetAppPreference("SpeedLinkTestToolPath");
            }
            else if (SelectedCommDevice.ID == "FittingDongle:0")
            {
                pathFileName = ConfigMan.Instance.GetAppPreference("AirLinkTestToolPath");
            }
            var status = device.TestCommDevice(pathFileName);
            if (!status)
            {
                var title = _ConfigMan.StrServiceManager.GetString(LocalStringIDs.TestFailed);
                var message = string.Format("{0} : {1}", _ConfigMan.StrServiceManager.GetString(LocalStringIDs.CommTest), SelectedCommDevice.ID);
                MessageBoxDialog.ShowDeviceMessage(title, message, MessageBoxButtonOptions.OK, DeviceStates.GeneralException);
            }

            CommandManager.InvalidateRequerySuggested();
        }

        private void CanTestConnection(object sender, CanExecuteRoutedEventArgs e)
        {
            // Disabled when no device is selected or when the device ID equals either of the two
            // IDs excluded here.
            e.CanExecute = SelectedCommDevice != null && SelectedCommDevice.ID != "NoahLink" && SelectedCommDevice.ID != "Hipro";
        }

        /// <summary>
        /// Asks the controller to re-read the accessories from the devices only while connected;
        /// when disconnected, the lists are rebuilt from what the session already holds. Each of
        /// the three classic collections then becomes Paired when at least one entry is paired,
        /// else Unpaired; BluetoothLowEngDevices is not touched. For example, one paired streamer
        /// out of two sets Streamers to Paired.
        /// </summary>
        private void RefreshPairingTableExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (ConnectionState.Connected == ConnectionState)
            {
                _FrameworkController.RefreshAccessories();
            }

            GetAccessories();
            UpdateMessageBanners();

            RemoteControls.PairingState = (RemoteControls.PairedCount > 0) ? PairingState.Paired : PairingState.Unpaired;
            BluetoothBridges.PairingState = (BluetoothBridges.PairedCount > 0) ? PairingState.Paired : PairingState.Unpaired;
            Streamers.PairingState = (Streamers.PairedCount > 0) ? PairingState.Paired : PairingState.Unpaired;
            CommandManager.InvalidateRequerySuggested();
        }

        private void CanRefreshPairingTable(object sender, CanExecuteRoutedEventArgs e)
        {
            // Refreshing is blocked while discovery runs, while a pairing runs, and while a
            // not-found result waits to be retried or cancelled.
            e.CanExecute = (!(DiscoveryState == DiscoveryState.Discovering) && !(PairingState == PairingState.Pairing) && !(PairingState == PairingState.NotFound));
        }

        /// <summary>
        /// Maps the accessory's type to the matching collection. BLE and any other type set
        /// _SelectedAccessories to null, in which case DoPairing does nothing and only the requery
        /// runs.
        /// </summary>
        private void InitiatePairingExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var accessory = e.Parameter as WirelessAccessory;
            if (accessory != null)
            {
                switch (accessory.Accessory.Type)
                {
                    case FuseAccessoryType.BTB:
                        _SelectedAccessories = BluetoothBridges;
                        break;
                    case FuseAccessoryType.RemoteControl:
                        _SelectedAccessories = RemoteControls;
                        break;
                    case FuseAccessoryType.SAS:
                        _SelectedAccessories = Streamers;
                        break;
                    default:
                        _SelectedAccessories = null;
                        break;
                }
                DoPairing();

                CommandManager.InvalidateRequerySuggested();
            }
        }

        private void CanInitiatePairing(object sender, CanExecuteRoutedEventArgs e)
        {
            // Pairing requires a connected product and no discovery, pairing or pending not-found
            // result, the same gate that CanUnPairAccessory applies.
            e.CanExecute = (ConnectionState.Connected == ConnectionState) && (PairingState != PairingState.Pairing) && (PairingState != PairingState.NotFound) && DiscoveryState != DiscoveryState.Discovering;
        }

        /// <summary>
        /// StopPairing is called in both states this command allows. Only the NotFound state is
        /// resolved here, by setting both the collection and the view model to Paired or Unpaired
        /// from the collection's PairedCount. In the Pairing state this method leaves PairingState
        /// as it is; DoPairingProcessCompleted resets it when a cancelled completion arrives.
        /// </summary>
        private void CancelPairingExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            _FrameworkController.StopPairing();
            if (PairingState.NotFound == PairingState)
            {
                if (_SelectedAccessories != null)
                {
                    var result = _SelectedAccessories.PairedCount > 0 ? PairingState.Paired : PairingState.Unpaired;
                    _SelectedAccessories.PairingState = result;
                    PairingState = result;
                }
                else
                    throw new Exception("You forgot to set _SelectedAccessories!");
            }
            UpdateMessageBanners();

            CommandManager.InvalidateRequerySuggested();
        }

        private void CanCancelPairing(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (PairingState.NotFound == PairingState) || (PairingState.Pairing == PairingState);
        }

        /// <summary>
        /// Starts a new pairing for the collection chosen by the last InitiatePairing, using the
        /// same timeout lookup as the first attempt.
        /// </summary>
        private void RetryPairingExecuted(object sender, ExecutedRoutedEventArgs e)
        {

            DoPairing();

            CommandManager.InvalidateRequerySuggested();
        }

        private void CanRetryPairing(object sender, CanExecuteRoutedEventArgs e)
        {
            // Retry is offered only after a failed attempt left PairingState at NotFound, and not
            // during discovery.
            e.CanExecute = (PairingState.NotFound == PairingState) && DiscoveryState != DiscoveryState.Discovering;
        }

        /// <summary>
        /// Removes the accessory passed as the parameter, including BLE ones. Streamer display
        /// names are adjusted before the removal, while the accessory still occupies its index
        /// among the session's accessories. After the change the accessories are written, refreshed
        /// and rebuilt, and the type's PairingState, mirrored to the view model, becomes Paired
        /// only if something of that type is still paired.
        /// </summary>
        private void UnPairAccessoryExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var accessory = e.Parameter as WirelessAccessory;
            if (accessory != null)
            {
                WirelessAccessories wirelessAccessories = null;
                switch (accessory.Accessory.Type)
                {
                    case FuseAccessoryType.BLE:
                        wirelessAccessories = BluetoothLowEngDevices;
                        break;
                    case FuseAccessoryType.BTB:
                        wirelessAccessories = BluetoothBridges;
                        break;
                    case FuseAccessoryType.RemoteControl:
                        wirelessAccessories = RemoteControls;
                        break;
                    case FuseAccessoryType.SAS:
                        wirelessAccessories = Streamers;
                        break;
                }

                // ActiveProductsMap can hold null values for empty sides, so they are dropped
                // before the Any checks below.
                var activeProducts = _Session.ActiveProductsMap.Values.Where(ap => ap != null).ToList();
                // The streamer display-name adjustment only runs when some connected wireless
                // product is not a BLE device.
                if (activeProducts.Any(ap => ap.IsWireless && ap.IsConnected && !ap.IsBLEDevice))
                {
                    CheckAccessoryToRemoveDisplayName(accessory.Accessory);
                }

                if (wirelessAccessories != null)
                {
                    if (accessory.Accessory.Type != FuseAccessoryType.BLE)
                    {
                        // With a connected wireless product the plain Remove overload is used;
                        // otherwise the overload with false as its second argument.
                        if (activeProducts.Any(ap => ap.IsWireless && ap.IsConnected))
                        {
                            _Session.Accessories.Remove(accessory.Accessory);
                        }
                        else
                        {
                            _Session.Accessories.Remove(accessory.Accessory, false);
                        }
                    }
                    else
                    {
                        // BLE accessories are not removed from the session; the session entry with
                        // the same BleAddress is unpaired in place, and only when it is valid and
                        // currently paired.
                        var acc = _Session.Accessories.First(acc1 => acc1.BleAddress == accessory.Accessory.BleAddress);
                        if (acc != null)
                        {
                            if (acc.IsValid && acc.IsPaired)
                            {
                                acc.UnPair();
                            }
                        }
                    }
                    _FrameworkController.WriteAccessories();
                    _FrameworkController.RefreshAccessories();
                    GetAccessories();
                    var result = wirelessAccessories.PairedCount > 0 ? PairingState.Paired : PairingState.Unpaired;
                    wirelessAccessories.PairingState = result;
                    PairingState = result;
                    UpdateMessageBanners();
                }
            }

            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Only streamers (SAS) are handled. The accessory's index among those of its type is
        /// looked up, with int.MinValue meaning not found. The right product's streamer slot names
        /// are shifted first; if the right product had no such slot, the left product gets its own
        /// shift, otherwise the left product receives the right product's resulting string so that
        /// both sides carry the same names.
        /// </summary>
        private void CheckAccessoryToRemoveDisplayName(FuseAccessory accessory)
        {
            if (_Session.Accessories == null || accessory == null)
            {
                return;
            }

            if (accessory.Type == FuseAccessoryType.SAS)
            {
                var index = _Session.Accessories.GetIndexByType(accessory, accessory.Type);

                if (index != int.MinValue)
                {
                    var displayName = UpdateSASDisplayName(_Session.ActiveProductRight, index);
                    if (displayName == null)
                        {
                            UpdateSASDisplayName(_Session.ActiveProductLeft, index);
                        }
                        else
                        {
                            UpdateSASDisplayName(_Session.ActiveProductLeft, displayName);
                        }
                }
            }
        }

        /// <summary>
        /// Returns the rewritten semicolon-separated display name of the product's SAS auto-program
        /// slot, or null when there is no product, no such slot or no program. The slot's program
        /// is changed in place.
        /// </summary>
        private string UpdateSASDisplayName(ActiveProduct activeProduct, int index)
        {
            if (activeProduct != null)
            {
                var slot = activeProduct.GetSlotByAutoProgramType(FuseAccessoryType.SAS.ToString());
                
                if (slot != null && slot.Program != null)
                {
                    slot.Program.DisplayName = ParseDisplayName(slot.Program.DisplayName.Split(';'), index);
                    return slot.Program.DisplayName;
                }
            }
            return null;
        }

        /// <summary>
        /// Copies a ready display-name string into the SAS slot of the product, storing an empty
        /// string when given null.
        /// </summary>
        private void UpdateSASDisplayName(ActiveProduct activeProduct, string displayName)
        {
            if (activeProduct != null)
            {
                var slot = activeProduct.GetSlotByAutoProgramType(FuseAccessoryType.SAS.ToString());
                if (slot != null && slot.Program != null)
                {
                    slot.Program.DisplayName = displayName == null ? string.Empty : displayName;
                }
            }
        }

        /// <summary>
        /// Shifts the names after position index one place left, then blanks the last one. Position
        /// i takes name i+1 only when some accessory at index i, i+1, up to i+Count-1 is a paired
        /// streamer. Example: "A;B;C" with index 0 and accessory 0 a paired streamer gives "B" at
        /// position 0; position 1 takes "C" if any accessory from index 1 on is a paired streamer,
        /// giving "B;C;". Out-of-range index returns an empty string.
        /// </summary>
        private string ParseDisplayName(string[] displayNames, int index)
        {
            if (_Session.Accessories == null || displayNames == null || index < 0 || index >= displayNames.Length)
            {
                return string.Empty;
            }
            
            for (var i = index; i < displayNames.Length - 1; i++)
            {
                for (var j = 0; j < _Session.Accessories.Count; j++)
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
        /// Indices past the end of the session's accessory list count as not matching, which keeps
        /// the i+j probe in ParseDisplayName in range; since i and j start at zero or above, the
        /// index is never negative.
        /// </summary>
        private bool CheckIfNextAccessoryIsStreamerAndPaired(int accessoryIndex)
        {
            if (_Session.Accessories == null || accessoryIndex >= _Session.Accessories.Count)
            {
                return false;
            }
            if (_Session.Accessories[accessoryIndex].Type != FuseAccessoryType.SAS)
            {
                return false;
            }

            return _Session.Accessories[accessoryIndex].IsPaired;
        }

        private void CanUnPairAccessory(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (ConnectionState.Connected == ConnectionState) && (DiscoveryState != DiscoveryState.Discovering) && (PairingState != PairingState.Pairing) && (PairingState != PairingState.NotFound);
        }
        #endregion

        #region Public Methods       

        /// <summary>
        /// Creates each accessory collection only if it is still null, so a second Load keeps the
        /// existing collections and their bindings. The -= before += keeps repeated loads from
        /// subscribing twice to the session. The comm device must be read before CommIsWireless,
        /// and products attached before instruments and connection state are derived from them. Any
        /// failure is logged and rethrown.
        /// </summary>
        public override void Load()
        {
            try
            {
                if (RemoteControls == null)
                {
                    RemoteControls = new WirelessAccessories(FuseAccessoryType.RemoteControl);
                }
                if (BluetoothBridges == null)
                {
                    BluetoothBridges = new WirelessAccessories(FuseAccessoryType.BTB);
                }
                if (Streamers == null)
                {
                    Streamers = new WirelessAccessories(FuseAccessoryType.SAS);
                }
                if (BluetoothLowEngDevices == null)
                {
                    BluetoothLowEngDevices = new WirelessAccessories(FuseAccessoryType.BLE);
                }
                _Session.PropertyChanged -= ActiveProductChanged;
                _Session.PropertyChanged += ActiveProductChanged;

                GetAvailableCommDevices();
                GetCommIsWireless();
                AttachToActiveProducts();
                GetInstruments();
                GetConnectionState();
                UpdateMessageBanners();
                // Load does not rebuild the accessory lists, so the widths reflect whatever the
                // collections already contain, on a first load an empty width for every column.
                GetColumnWidths();

                // DiscoveryState only fires its callback, and so refreshes the instructional text,
                // when it was not already Undiscovered; PairingState has no callback.
                DiscoveryState = DiscoveryState.Undiscovered;
                PairingState = PairingState.Unpaired;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// The bindings live on the view's CommandBindings, so these handlers only receive commands
        /// routed through the view's element tree.
        /// </summary>
        private void AddCommands()
        {
            View.CommandBindings.Add(new CommandBinding(BeepDevice, BeepDeviceExecuted, CanBeepDevice));

            View.CommandBindings.Add(new CommandBinding(NavigateToAccessories, NavigateToAccessoriesExecuted, CanNavigateToAccessories));

            View.CommandBindings.Add(new CommandBinding(NavigateToSummary, NavigateToSummaryExecuted, CanNavigateToSummary));

            View.CommandBindings.Add(new CommandBinding(NavigateToDone, NavigateToDoneExecuted, CanNavigateToDone));

            View.CommandBindings.Add(new CommandBinding(TestConnection, TestConnectionExecuted, CanTestConnection));

            View.CommandBindings.Add(new CommandBinding(RefreshPairingTable, RefreshPairingTableExecuted, CanRefreshPairingTable));

            View.CommandBindings.Add(new CommandBinding(InitiatePairing, InitiatePairingExecuted, CanInitiatePairing));

            View.CommandBindings.Add(new CommandBinding(CancelPairing, CancelPairingExecuted, CanCancelPairing));

            View.CommandBindings.Add(new CommandBinding(RetryPairing, RetryPairingExecuted, CanRetryPairing));

            View.CommandBindings.Add(new CommandBinding(UnPairAccessory, UnPairAccessoryExecuted, CanUnPairAccessory));

            View.CommandBindings.Add(new CommandBinding(LaunchAccessoryUpdate, LaunchAccessoryUpdateExecuted, CanLaunchAccessoryUpdate));
        }

        private void GetBeepDelayPreference()
        {
            // A missing preference, or one that is not a PreferenceNumber, gives the default
            // delay; otherwise its value goes through Convert.ToInt32.
            var pref = _Session.FindPreference("BeepDelay") as PreferenceNumber;
            _BeepDelay = pref != null ? Convert.ToInt32(pref.Value) : LocalConstants.DefaultBeepDelay;
        }

        /// <summary>
        /// Unhooks the cached product before replacing it with the session's current one and hooks
        /// the new one, so after a swap only the current left and right products deliver State
        /// changes; a side that became null simply stays unhooked.
        /// </summary>
        private void AttachToActiveProducts()
        {
            if (_ActiveProductLeft != null)
            {
                this._ActiveProductLeft.PropertyChanged -= this._StateChanged;
            }
            this._ActiveProductLeft = this._Session.ActiveProductLeft;
            if (this._ActiveProductLeft != null)
            {
                this._ActiveProductLeft.PropertyChanged += this._StateChanged;
            }
            if (this._ActiveProductRight != null)
            {
                this._ActiveProductRight.PropertyChanged -= this._StateChanged;
            }
            this._ActiveProductRight = this._Session.ActiveProductRight;
            if (this._ActiveProductRight != null)
            {
                this._ActiveProductRight.PropertyChanged += this._StateChanged;
            }
        }

        /// <summary>
        /// Builds one instrument per side from the cached products. When both sides yield an
        /// instrument and exactly one of their products is wireless, a mismatch dialog appears and
        /// the method returns with RightInstrument and LeftInstrument keeping their previous
        /// values. Otherwise right is assigned before left, each firing its change callback if the
        /// value changed.
        /// </summary>
        private void GetInstruments()
        {
            try
            {
                
                var right = GetDiscoveredInstrument(_ActiveProductRight);
                var left = GetDiscoveredInstrument(_ActiveProductLeft);
                Product rightProduct = null;
                Product leftProduct = null;

                if (right != null)
                {
                    rightProduct = right.Product;
                }

                if (left != null)
                {
                    leftProduct = left.Product;
                }                
                
                if (rightProduct != null && leftProduct != null && rightProduct.IsWireless != leftProduct.IsWireless)
                {
                    var title = _ConfigMan.StrServiceManager.GetString(LocalStringIDs.WirelssMatchingMessage);
                    var message = _ConfigMan.StrServiceManager.GetString(LocalStringIDs.MismatchError);
                    MessageBoxDialog.ShowDeviceMessage(title, message, MessageBoxButtonOptions.OK, DeviceStates.GeneralException);
                    return;
                }

                RightInstrument = right;
                LeftInstrument = left;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns null for a missing product or store, for NO_EARS, and for a product that is not
        /// wireless or lacks a network address, serial number or product ID. Network addresses are
        /// parsed with Convert.ToInt32, so non-numeric text throws and is logged and rethrown; an
        /// empty OtherNetworkAddress becomes 0. RIGHT_EAR maps to PairedState.Right and every other
        /// side to Left.
        /// </summary>
        private DiscoveredInstrument GetDiscoveredInstrument(ActiveProduct activeProduct)
        {
            if (activeProduct == null || activeProduct.ProductStore == null)
            {
                return null;
            }
            
            if (EarSide.NO_EARS == activeProduct.EarSide || activeProduct.EarSide == EarSide.NO_EARS)
            {
                return null;
            }

            try
            {
                var product = activeProduct.ProductStore;
                if (product.IsWireless && !string.IsNullOrEmpty(activeProduct.NetworkAddress) && !string.IsNullOrEmpty(activeProduct.SerialNumber) && !string.IsNullOrEmpty(product.ProductID))
                {
                    var info = new DetectedDeviceInformation()
                    {
                        NetworkAddress = Convert.ToInt32(activeProduct.NetworkAddress),
                        OtherNetworkAddress = string.IsNullOrEmpty(activeProduct.OtherNetworkAddress) ? 0 : Convert.ToInt32(activeProduct.OtherNetworkAddress),
                        SerialNumber = activeProduct.SerialNumber,
                        NetworkPairedState = activeProduct.EarSide == EarSide.RIGHT_EAR ? PairedState.Right : PairedState.Left,
                        DeviceName = activeProduct.GetDeviceName()
                    };
                    // For an upgraded product with a replaced product available, the instrument
                    // reports the replaced product and its device name, while address and serial
                    // stay those of the active product.
                    if (product.IsUpgraded)
                    {
                        var replacedProduct = product.GetReplacedProduct();
                        if (replacedProduct != null)
                        {
                            product = replacedProduct;
                            info.DeviceName = product.GetDeviceName();
                        }
                    }

                    return new DiscoveredInstrument { DeviceInfo = info, Product = product, CanBeep = true };
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                throw;
            }
            return null;
        }

        /// <summary>
        /// Leaves both properties untouched when the session has no comm-device preference. Setting
        /// SelectedCommDevice runs OnSelectedCommDeviceChanged, which writes the same value back
        /// into the preference.
        /// </summary>
        private void GetAvailableCommDevices()
        {
            try
            {
                var pref = _Session.CommDevicePreference;
                if (pref != null)
                {
                    AvailableCommDevices = pref;
                    AvailableCommDevices.PropertyChanged -= AvailableCommDevicesChanged;
                    AvailableCommDevices.PropertyChanged += AvailableCommDevicesChanged;
                    SelectedCommDevice = AvailableCommDevices.Value;                    
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Does nothing before a preference is known. CommIsWireless becomes true only when the
        /// selected ID equals the same ID that TestConnectionExecuted maps to its second tool-path
        /// preference; a null Value throws and is logged and rethrown.
        /// </summary>
        private void GetCommIsWireless()
        {
            if (AvailableCommDevices == null)
            {
                return;
            }
            try
            {
                CommIsWireless = AvailableCommDevices.Value.ID == "FittingDongle:0";
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Picks banner texts and button flags by the first matching case: nothing assigned on
        /// either side while wireless; no remotes, bridges or streamers, where BLE devices are not
        /// counted; pairing in progress; pairing not found; otherwise blank messages. For example,
        /// pairing a bridge shows a blank upper message, PairingBTB below, the pairing icon and the
        /// refresh button. The instructional texts are refreshed first in every case.
        /// </summary>
        private void UpdateMessageBanners()
        {
            try
            {
                var strSM = _ConfigMan.StrServiceManager;
                UpdateInstructionalText();
                if (_ActiveProductRight == null && _ActiveProductLeft == null && RightInstrument == null && LeftInstrument == null && CommIsWireless)
                {
                    UpperAccessoriesMessage = strSM.GetString(LocalStringIDs.InstrumentsNotAssigned);
                    // ObjectName(-1L, string.Empty) is the blank message value used throughout the
                    // banner logic.
                    LowerAccessoriesMessage = new ObjectName(-1L, string.Empty);
                    ShowManageInstrumentsButton = true;
                    ShowRefreshButton = false;
                    ShowPairingIcon = false;
                    return;
                }
                if (RemoteControls.Accessories.Count == 0 && BluetoothBridges.Accessories.Count == 0 && Streamers.Accessories.Count == 0)
                {
                    UpperAccessoriesMessage = strSM.GetString(LocalStringIDs.AccessoriesNotAssigned);
                    LowerAccessoriesMessage = new ObjectName(-1L, string.Empty);
                    ShowManageInstrumentsButton = false;
                    ShowRefreshButton = true;
                    ShowPairingIcon = false;
                    return;
                }
                // The pairing and not-found cases need _SelectedAccessories, whose type chooses
                // both the icon and the message; with no selection the method falls through to the
                // default blank banners.
                if (PairingState.Pairing == PairingState && _SelectedAccessories != null)
                {
                    PairingIconType = _SelectedAccessories.Type;
                    ShowManageInstrumentsButton = false;
                    ShowRefreshButton = true;
                    ShowPairingIcon = true;
                    switch (_SelectedAccessories.Type)
                    {
                        case FuseAccessoryType.BTB:
                            UpperAccessoriesMessage = new ObjectName(-1L, string.Empty);
                            LowerAccessoriesMessage = strSM.GetString(LocalStringIDs.PairingBTB);
                            return;

                        case FuseAccessoryType.RemoteControl:
                            UpperAccessoriesMessage = new ObjectName(-1L, string.Empty);
                            LowerAccessoriesMessage = strSM.GetString(LocalStringIDs.PairingRemote);
                            return;

                        case FuseAccessoryType.SAS:
                            UpperAccessoriesMessage = new ObjectName(-1L, string.Empty);
                            LowerAccessoriesMessage = strSM.GetString(LocalStringIDs.PairingStreamer);
                            return;
                    }
                }
                if (PairingState.NotFound == PairingState && _SelectedAccessories != null)
                {
                    PairingIconType = _SelectedAccessories.Type;
                    ShowManageInstrumentsButton = false;
                    ShowRefreshButton = true;
                    ShowPairingIcon = true;
                    switch (_SelectedAccessories.Type)
                    {
                        case FuseAccessoryType.BTB:
                            UpperAccessoriesMessage = new ObjectName(-1L, string.Empty);
                            LowerAccessoriesMessage = strSM.GetString(LocalStringIDs.BTBNotFound);
                            return;

                        case FuseAccessoryType.RemoteControl:
                            UpperAccessoriesMessage = new ObjectName(-1L, string.Empty);
                            LowerAccessoriesMessage = strSM.GetString(LocalStringIDs.RemoteNotFound);
                            return;

                        case FuseAccessoryType.SAS:
                            UpperAccessoriesMessage = new ObjectName(-1L, string.Empty);
                            LowerAccessoriesMessage = strSM.GetString(LocalStringIDs.StreamerNotFound);
                            return;
                    }
                }
                UpperAccessoriesMessage = new ObjectName(-1L, string.Empty);
                LowerAccessoriesMessage = new ObjectName(-1L, string.Empty);
                ShowManageInstrumentsButton = false;
                ShowRefreshButton = true;
                ShowPairingIcon = false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Runs the three text updates in order; each one swallows nothing, logging and rethrowing
        /// its own failures.
        /// </summary>
        private void UpdateInstructionalText()
        {
            UpdateInstructionalTextInstruments();
            UpdateInstructionalTextAccessories();
            UpdateInstructionalTextSummary();
        }

        /// <summary>
        /// Both sides selected yields the confirmation text whatever the discovery state; otherwise
        /// Discovered gives the assign text, Failed the not-found text, and any other state,
        /// Undiscovered included, the discovery text.
        /// </summary>
        private void UpdateInstructionalTextInstruments()
        {
            try
            {
                var strSM = _ConfigMan.StrServiceManager;

                if (RightSelected && LeftSelected)
                {
                    InstructionalTextInstruments = strSM.GetString(LocalStringIDs.InstructionInstConfirm);
                }
                else
                {
                    switch (DiscoveryState)
                    {
                        case DiscoveryState.Discovered:
                            InstructionalTextInstruments = strSM.GetString(LocalStringIDs.InstructionInstAssign);
                            break;
                        case DiscoveryState.Failed:
                            InstructionalTextInstruments = strSM.GetString(LocalStringIDs.InstructionInstNotFound);
                            break;
                        default: 
                            InstructionalTextInstruments = strSM.GetString(LocalStringIDs.InstructionInstDicovery);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// NotFound gives InstructionAccNotFound and Pairing gives InstructionAccNotDiscovery;
        /// every other pairing state ends with InstructionAccNotAssigned, whether or not
        /// instruments are selected.
        /// </summary>
        private void UpdateInstructionalTextAccessories()
        {
            try
            {
                var strSM = _ConfigMan.StrServiceManager;
                InstructionalTextAccessories = strSM.GetString(LocalStringIDs.InstructionAccNotAssigned);
                if (PairingState == PairingState.NotFound)
                {
                    InstructionalTextAccessories = strSM.GetString(LocalStringIDs.InstructionAccNotFound);
                }
                else if (PairingState == PairingState.Pairing)
                {
                    InstructionalTextAccessories = strSM.GetString(LocalStringIDs.InstructionAccNotDiscovery);
                }
                else if (!RightSelected && !LeftSelected)
                {
                    InstructionalTextAccessories = strSM.GetString(LocalStringIDs.InstructionAccNotAssigned);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// The summary page always shows the same verify text, fetched again on each call.
        /// </summary>
        private void UpdateInstructionalTextSummary()
        {
            try
            {
                var strSM = _ConfigMan.StrServiceManager;
                InstructionalTextSummary = strSM.GetString(LocalStringIDs.InstructionSummaryVerify);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// When the session has accessories, all four lists are cleared and refilled, remotes
        /// always and the rest only when neither side's detected device is flagged as corrupted.
        /// When the session's list is null, the existing entries stay. Widths, bridge button
        /// visibility and the BLE count text are recomputed in both cases.
        /// </summary>
        private void GetAccessories()
        {
            try
            {
                if (_Session.Accessories != null)
                {
                    RemoteControls.Accessories.Clear();
                    BluetoothBridges.Accessories.Clear();
                    Streamers.Accessories.Clear();
                    BluetoothLowEngDevices.Accessories.Clear();

                    AddRemoteControls();
                    if (!IsCorrupted(EarSide.RIGHT_EAR) && !IsCorrupted(EarSide.LEFT_EAR))
                    {
                        AddBluetoothBridges();
                        AddStreamers();
                        AddBluetoothLowEngDevices();
                    }

                }
                GetColumnWidths();
                SetMFIBTBButtonVisibility();
                UpdateMFIBLETextDisplay();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Corruption is bit 0 of the detected device's DoNotBootFlag: a flag of 3 gives 3 &amp; 1
        /// = 1 and returns true, a flag of 2 returns false. A side with no detected device counts
        /// as not corrupted.
        /// </summary>
        private bool IsCorrupted(EarSide side)
        {
            var isCorrupted = false;
            var productInfo = _FrameworkController.DeviceManager.GetDetectedDevice(side);

            if (productInfo.HasValue)
            {
                isCorrupted = ((int)productInfo.Value.DoNotBootFlag & 1) == 1;
            }
            return isCorrupted;
        }

        /// <summary>
        /// Starts visible and collapses as soon as either side's product store reports
        /// MFISupportLevel.NoSupport. The session's products are read here, not the cached ones.
        /// </summary>
        private void SetMFIBTBButtonVisibility()
        {
            BTBAddRemoveVisibility = Visibility.Visible;
            if (_Session.ActiveProductLeft != null && _Session.ActiveProductLeft.ProductStore != null && _Session.ActiveProductLeft.ProductStore.MFISupportLevel == MFISupportLevel.NoSupport)
            {
                BTBAddRemoveVisibility = Visibility.Collapsed;
                return;
            }
            if (_Session.ActiveProductRight != null && _Session.ActiveProductRight.ProductStore != null && _Session.ActiveProductRight.ProductStore.MFISupportLevel == MFISupportLevel.NoSupport)
            {
                BTBAddRemoveVisibility = Visibility.Collapsed;
                return;
            }
        }

        /// <summary>
        /// Counts the BLE entries whose PairingState is Paired and shows the matching text for 0 to
        /// 5; for example three paired devices select PairedDevice3Of5. A count above five falls to
        /// the default and shows the same text as zero.
        /// </summary>
        private void UpdateMFIBLETextDisplay()
        {
            BTBDisplayName = _StringServiceManager.GetString(LocalStringIDs.PairedDevice0Of5);
            var count = 0;
            if (BluetoothLowEngDevices != null && BluetoothLowEngDevices.Accessories != null)
            {
                count = BluetoothLowEngDevices.Accessories.Where(acc => acc.PairingState == PairingState.Paired).Count();
            }
            switch (count)
            {
                case 0:
                    BTBDisplayName = _StringServiceManager.GetString(LocalStringIDs.PairedDevice0Of5);
                    break;
                case 1:
                    BTBDisplayName = _StringServiceManager.GetString(LocalStringIDs.PairedDevice1Of5);
                    break;
                case 2:
                    BTBDisplayName = _StringServiceManager.GetString(LocalStringIDs.PairedDevice2Of5);
                    break;
                case 3:
                    BTBDisplayName = _StringServiceManager.GetString(LocalStringIDs.PairedDevice3Of5);
                    break;
                case 4:
                    BTBDisplayName = _StringServiceManager.GetString(LocalStringIDs.PairedDevice4Of5);
                    break;
                case 5:
                    BTBDisplayName = _StringServiceManager.GetString(LocalStringIDs.PairedDevice5Of5);
                    break;
                default:
                    BTBDisplayName = _StringServiceManager.GetString(LocalStringIDs.PairedDevice0Of5);
                    break;
            }
        }

        /// <summary>
        /// Each Add method wraps every session accessory of one type in a WirelessAccessory whose
        /// PairingState mirrors IsPaired, and keeps only valid ones; the BLE variant also copies
        /// BleDeviceName.
        /// </summary>
        private void AddBluetoothBridges()
        {
            foreach (var acc in _Session.Accessories.Where(a => a.Type == FuseAccessoryType.BTB))
            {
                var accessory = new WirelessAccessory {Accessory = acc, IsValid = acc.IsValid, PairingState = acc.IsPaired ? PairingState.Paired : PairingState.Unpaired};
                if (accessory.IsValid)
                {
                    BluetoothBridges.Accessories.Add(accessory);
                }
            }
        }

        private void AddRemoteControls()
        {
            foreach (var acc in _Session.Accessories.Where(a => a.Type == FuseAccessoryType.RemoteControl))
            {
                var accessory = new WirelessAccessory { Accessory = acc, IsValid = acc.IsValid, PairingState = acc.IsPaired ? PairingState.Paired : PairingState.Unpaired };
                if (accessory.IsValid)
                {
                    RemoteControls.Accessories.Add(accessory);
                }
            }
        }
    

        private void AddStreamers()
        {
            foreach (var acc in _Session.Accessories.Where(a => a.Type == FuseAccessoryType.SAS))
            {
                var accessory = new WirelessAccessory { Accessory = acc, IsValid = acc.IsValid, PairingState = acc.IsPaired ? PairingState.Paired : PairingState.Unpaired };
                if (accessory.IsValid)
                {
                    Streamers.Accessories.Add(accessory);
                }
            }
        }

        private void AddBluetoothLowEngDevices()
        {
            foreach (var acc in _Session.Accessories.Where(a => a.Type == FuseAccessoryType.BLE))
            {
                var accessory = new WirelessAccessory { Accessory = acc, IsValid = acc.IsValid, PairingState = acc.IsPaired ? PairingState.Paired : PairingState.Unpaired, DeviceName = acc.BleDeviceName };
                if (accessory.IsValid)
                {
                    BluetoothLowEngDevices.Accessories.Add(accessory);
                }
            }
        }

        /// <summary>
        /// Star weights follow the counts, so two remotes and three streamers split the star space
        /// 2 to 3 between those columns; an empty list gets a zero-pixel width and takes no space.
        /// Each call replaces the defaults set at registration.
        /// </summary>
        private void GetColumnWidths()
        {
            try
            {
                RemoteColWidth = RemoteControls.Accessories.Count > 0 ? new System.Windows.GridLength(RemoteControls.Accessories.Count, System.Windows.GridUnitType.Star) : new System.Windows.GridLength(0.0);
                BTBColWidth = BluetoothBridges.Accessories.Count > 0 ? new System.Windows.GridLength(BluetoothBridges.Accessories.Count, System.Windows.GridUnitType.Star) : new System.Windows.GridLength(0.0);
                SASColWidth = Streamers.Accessories.Count > 0 ? new System.Windows.GridLength(Streamers.Accessories.Count, System.Windows.GridUnitType.Star) : new System.Windows.GridLength(0.0);
                BLEColWidth = BluetoothLowEngDevices.Accessories.Count > 0 ? new System.Windows.GridLength(BluetoothLowEngDevices.Accessories.Count, System.Windows.GridUnitType.Star) : new System.Windows.GridLength(0.0);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Does nothing unless the comm device is wireless. A side whose instrument was taken off
        /// the list is cleared in the session when its active product is wireless and has a serial
        /// number. The sides still assigned are left as they are. If neither side is activated
        /// afterwards, all active products are cleared, and the cached references are re-read from
        /// the session.
        /// </summary>
        public void SyncActiveProducts()
        {
            if (!CommIsWireless)
            {
                return;
            }
            try
            {
                // Set before any ClearActiveProducts call so that the session notifications raised
                // by clearing are ignored by DoActiveProductChanged.
                _SyncingProducts = true;
                
                //both instruments lifted from list
                if (RightInstrument == null && LeftInstrument == null)
                {
                    if (_ActiveProductRight != null && _ActiveProductRight.ProductStore.IsWireless && !string.IsNullOrEmpty(_ActiveProductRight.SerialNumber)) 
                    {
                        _Session.ClearActiveProducts(EarSide.RIGHT_EAR);
                    }
                    if (_ActiveProductLeft != null && _ActiveProductLeft.ProductStore.IsWireless && !string.IsNullOrEmpty(_ActiveProductLeft.SerialNumber))
                    {
                        _Session.ClearActiveProducts(EarSide.LEFT_EAR);
                    }                    
                }
                else if (RightInstrument != null && LeftInstrument == null) //only right is assigned
                {
                    if (_ActiveProductLeft != null && _ActiveProductLeft.ProductStore.IsWireless && !string.IsNullOrEmpty(_ActiveProductLeft.SerialNumber))
                    {
                        _Session.ClearActiveProducts(EarSide.LEFT_EAR);
                    } 
                }
                else if (LeftInstrument != null && RightInstrument == null) //only left is assigned
                {
                    if (_ActiveProductRight != null && _ActiveProductRight.ProductStore.IsWireless && !string.IsNullOrEmpty(_ActiveProductRight.SerialNumber))
                    {
                        _Session.ClearActiveProducts(EarSide.RIGHT_EAR);
                    }
                }

                // Runs in every branch, so a session left with neither side activated is fully
                // cleared even when instruments are still assigned.
                if (!_Session.LeftProductActivated && !_Session.RightProductActivated)
                {
                    _Session.ClearActiveProducts();
                }

                _ActiveProductRight = _Session.ActiveProductRight;
                _ActiveProductLeft = _Session.ActiveProductLeft;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                throw;
            }
            finally
            {
                // Cleared in finally so that an exception from the session cannot leave
                // DoActiveProductChanged ignoring notifications.
                _SyncingProducts = false;
            }
        }

        /// <summary>
        /// Returns true when any assigned instrument has no product on its side, a product with a
        /// different serial number, or a product that is not connected; with nothing assigned, or
        /// with all assigned sides matching and connected, it returns false. Example: right
        /// assigned with serial X and the right product also X but disconnected gives true.
        /// </summary>
        private bool IsConnectNeeded()
        {
            try
            {
                if (RightInstrument == null && LeftInstrument == null)
                {
                    return false;
                }

                if (RightInstrument != null && LeftInstrument != null)
                {
                    if (_ActiveProductLeft != null && _ActiveProductRight != null)
                    {
                        if (_ActiveProductLeft.SerialNumber != LeftInstrument.DeviceInfo.SerialNumber)
                        {
                            return true;
                        }
                        if (_ActiveProductRight.SerialNumber != RightInstrument.DeviceInfo.SerialNumber)
                        {
                            return true;
                        }
                        if (!_ActiveProductLeft.IsConnected)
                        {
                            return true;
                        }
                        if (!_ActiveProductRight.IsConnected)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
                else if (RightInstrument != null)
                {
                    if (_ActiveProductRight != null)
                    {
                        if (_ActiveProductRight.SerialNumber != RightInstrument.DeviceInfo.SerialNumber)
                        {
                            return true;
                        }

                        if (!_ActiveProductRight.IsConnected)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
                else if (LeftInstrument != null)
                {
                    if (_ActiveProductLeft != null)
                    {
                        if (_ActiveProductLeft.SerialNumber != LeftInstrument.DeviceInfo.SerialNumber)
                        {
                            return true;
                        }

                        if (!_ActiveProductLeft.IsConnected)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                throw;
            }

            return false;
        }

        /// <summary>
        /// Does nothing without a selected collection. The -= before += means a retry does not
        /// stack a second completion handler; DoPairingProcessCompleted removes it again. The
        /// timeout comes from the "PairingTime" preference when present, else
        /// LocalConstants.PairingTimeout. Both PairingStates are set to Pairing before the
        /// asynchronous start, so the CanExecute gates already see it, and the banners are updated
        /// to the pairing message.
        /// </summary>
        public void DoPairing()
        {
            try
            {
                if (_SelectedAccessories != null)
                {
                    _FrameworkController.PairAccessoryProcessCompleted -= PairingProcessCompleted;
                    _FrameworkController.PairAccessoryProcessCompleted += PairingProcessCompleted;
                    var timeout = LocalConstants.PairingTimeout;
                    var timeoutPref = _Session.FindPreference("PairingTime") as PreferenceNumber;
                    if (timeoutPref != null)
                    {
                        timeout = (int)timeoutPref.Value;
                    }
                    _SelectedAccessories.PairingState = PairingState.Pairing;
                    PairingState = PairingState.Pairing;
                    _FrameworkController.PairAccessoriesAsync(_SelectedAccessories.Type, timeout);
                    UpdateMessageBanners();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Takes object so it can serve as a predicate over discovered instruments. It hides
        /// non-instruments, empty serials, the serial "-1", and instruments already assigned to a
        /// side. For an assigned instrument whose side has an upgraded product, it also replaces
        /// RightInstrument or LeftInstrument with the discovered object, which fires that
        /// property's change callback.
        /// </summary>
        public bool CanShowInList(object o)
        {
            var di = o as DiscoveredInstrument;
            if (di == null)
            {
                return false;
            }
            var serialNumber = di.DeviceInfo.SerialNumber;
            // LocalConstants.NullSerialnumber - 1 is -1, so the text compared here is "-1".
            if (string.IsNullOrEmpty(serialNumber) || serialNumber == (LocalConstants.NullSerialnumber - 1).ToString())
            {
                return false;
            }
            if (IsDetectedAssigned(EarSide.RIGHT_EAR, serialNumber))
            {
                var product = _Session.ActiveProductRight;
                if (product != null && product.ProductStore.IsUpgraded)
                {
                    RightInstrument = di;
                }
                return false;
            }
            if (IsDetectedAssigned(EarSide.LEFT_EAR, serialNumber))
            {
                var product = _Session.ActiveProductLeft;
                if (product != null && product.ProductStore.IsUpgraded)
                {
                    LeftInstrument = di;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Compares serial numbers with string.Equals, which is ordinal and case-sensitive;
        /// NO_EARS, a missing instrument or a null serial on that side all yield false.
        /// </summary>
        private bool IsDetectedAssigned(EarSide earSide, string serialNumber)
        {
            if ((earSide == EarSide.NO_EARS) || (earSide == EarSide.NO_EARS))
            {
                return false;
            }

            var currentInstrument = earSide == EarSide.RIGHT_EAR ? RightInstrument : LeftInstrument;
            if (currentInstrument != null)
            {
                if (currentInstrument.DeviceInfo.SerialNumber != null)
                {
                    return currentInstrument.DeviceInfo.SerialNumber.Equals(serialNumber);
                }
            }

            return false;
        }

		#endregion Private Methods

        #region Event Handlers

        /// <summary>
        /// Session notifications may arrive on another thread, so the handler body runs through
        /// ThreadManager.MainThread when this thread lacks access; only the property name is handed
        /// over.
        /// </summary>
        private void ActiveProductChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!ThreadManager.MainThread.CheckAccess())
            {
                ThreadManager.MainThread.Invoke(new Action<string>(DoActiveProductChanged), new Object[] { e.PropertyName });
            }
            else
            {
                DoActiveProductChanged(e.PropertyName);
            }
        }

        /// <summary>
        /// Ignores empty names and anything raised during SyncActiveProducts, and reacts only to a
        /// swap of the left or right product. While ConnectionState is Connecting, only the product
        /// handlers are re-attached; instruments, connection state and banners are left as they
        /// are.
        /// </summary>
        private void DoActiveProductChanged(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return;
            }
            if (_SyncingProducts)
            {
                return;
            }

            try
            {
                if (propertyName.Equals(PropertyNames.ActiveProductLeft) || 
                    propertyName.Equals(PropertyNames.ActiveProductRight))
                {
                    AttachToActiveProducts();
                    if (ConnectionState != ConnectionState.Connecting)
                    {
                        GetInstruments();
                        GetConnectionState();
                        UpdateMessageBanners();
                        CommandManager.InvalidateRequerySuggested();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Receives PropertyChanged from the cached left and right products and, like the session
        /// handler, moves the work to ThreadManager.MainThread when needed.
        /// </summary>
        private void StateChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!ThreadManager.MainThread.CheckAccess())
            {
                ThreadManager.MainThread.Invoke(new Action<string>(DoStateChanged), new Object[] { e.PropertyName });
            }
            else
            {
                DoStateChanged(e.PropertyName);
            }
        }

        /// <summary>
        /// Only the State property matters. The connection state is always recomputed first. A
        /// State change while pairing is treated as a cancelled completion with a Canceled result,
        /// so DoPairingProcessCompleted skips the accessory refresh and resets PairingState from
        /// the paired count; in every other pairing state only the banners are redrawn.
        /// </summary>
        private void DoStateChanged(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return;
            }
            try
            {
                if (PropertyNames.State == propertyName)
                {
                    //Refresh
                    GetConnectionState();
                    if (PairingState.Pairing == PairingState)
                    {
                        DoPairingProcessCompleted(null, new FuseWorkerCompletedEventArgs(CommunicationStatusMessage.Canceled, null, true));
                    }
                    else
                    {
                        UpdateMessageBanners();
                    }

                    CommandManager.InvalidateRequerySuggested();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Fires for every property of the comm-device preference; the handler body runs on
        /// ThreadManager.MainThread.
        /// </summary>
        private void AvailableCommDevicesChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!ThreadManager.MainThread.CheckAccess())
            {
                ThreadManager.MainThread.Invoke(new Action<string>(DoAvailableCommDevicesChanged), new Object[] { e.PropertyName });
            }
            else
            {
                DoAvailableCommDevicesChanged(e.PropertyName);
            }
        }

        private void DoAvailableCommDevicesChanged(string propertyName)
        {
            try
            {
                // Only a change of the preference's Value recomputes CommIsWireless and requeries
                // the commands; other property names are ignored.
                if (propertyName.Equals(LocalConstants.Value))
                {
                    GetCommIsWireless();
                    CommandManager.InvalidateRequerySuggested();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                throw;
            }
        }

        private void PairingProcessCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            if (!ThreadManager.MainThread.CheckAccess())
            {
                ThreadManager.MainThread.Invoke(new Action<object, FuseWorkerCompletedEventArgs>(DoPairingProcessCompleted), new Object[] { sender, e });
            }
            else
            {
                DoPairingProcessCompleted(sender, e);
            }
        }

        /// <summary>
        /// Always unsubscribes from the completion event first. A Success result refreshes the
        /// accessories from the devices. A cancelled run rebuilds the lists and sets Paired or
        /// Unpaired from PairedCount. A failed result gives NotFound. For a success the paired
        /// count is taken before and after the rebuild: 1 before and 2 after gives Paired, while 1
        /// and 1 gives NotFound because nothing new was paired.
        /// </summary>
        private void DoPairingProcessCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            try
            {
                var result = (CommunicationStatusMessage)e.Result;
                _FrameworkController.PairAccessoryProcessCompleted -= PairingProcessCompleted;
                if (result == CommunicationStatusMessage.Success)
                {
                    _FrameworkController.RefreshAccessories();
                }

                var cancelled = e.Cancelled;
                if (cancelled)
                {
                    GetAccessories();
                    var pairingResult = (_SelectedAccessories.PairedCount > 0) ? PairingState.Paired : PairingState.Unpaired;
                    _SelectedAccessories.PairingState = pairingResult;
                    PairingState = pairingResult;
                    UpdateMessageBanners();
                    CommandManager.InvalidateRequerySuggested();
                    return;
                }

                if (result != CommunicationStatusMessage.Success)
                {
                    PairingState = PairingState.NotFound;
                    if (_SelectedAccessories != null)
                    {
                        _SelectedAccessories.PairingState = PairingState.NotFound;
                    }
                    GetAccessories();
                    UpdateMessageBanners();
                    CommandManager.InvalidateRequerySuggested();
                    return;
                }

                if (_SelectedAccessories != null)
                {
                    var pairingResult = PairingState.Unpaired;
                    // Counted before GetAccessories replaces the entries of the same collection
                    // with fresh ones built from the refreshed session, which is why the count
                    // after the rebuild can differ.
                    var pairedCount = _SelectedAccessories.Accessories.Where(p => p.PairingState == PairingState.Paired).Count();
                    GetAccessories();

                    var refreshedPairedCount = _SelectedAccessories.Accessories.Where(p => p.PairingState == PairingState.Paired).Count();

                    if (pairedCount == refreshedPairedCount)
                    {
                        pairingResult = PairingState.NotFound;
                    }
                    else
                    {
                        if (_SelectedAccessories.PairedCount > 0)
                        {
                            pairingResult = PairingState.Paired;
                        }
                    }
                    _SelectedAccessories.PairingState = pairingResult;
                    PairingState = pairingResult;
                }
                else
                    throw new Exception("You forgot to set _SelectedAccessories!");
                UpdateMessageBanners();
                CommandManager.InvalidateRequerySuggested();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// With both products present, Connected needs both to be connected; with one present, that
        /// one decides; any other case gives Disconnected. Example: both present, right connected
        /// and left not, gives Disconnected. Connecting is never assigned here.
        /// </summary>
        private void GetConnectionState()
        {
            try
            {
                if (_ActiveProductLeft != null && _ActiveProductRight != null)
                {
                    if (_ActiveProductRight.IsConnected && _ActiveProductLeft.IsConnected)
                    {
                        ConnectionState = ConnectionState.Connected;
                        return;
                    }
                }
                else if (_ActiveProductRight != null && _ActiveProductRight.IsConnected)
                {
                    ConnectionState = ConnectionState.Connected;
                    return;
                }
                else if (_ActiveProductLeft != null && _ActiveProductLeft.IsConnected)
                {
                    ConnectionState = ConnectionState.Connected;
                    return;
                }
                ConnectionState = ConnectionState.Disconnected;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns false regardless of e.
        /// </summary>
        private bool OnConnectCalibrateOverrideHandler(EventArgs<object> e)
        {
            return false;
        }
		#endregion Event Handlers

		/// <summary>
		/// Property names matched against PropertyChangedEventArgs.PropertyName in the product and
		/// session handlers, using an ordinal comparison.
		/// </summary>
		private static class PropertyNames
        {
            public const string ActiveProductLeft = "ActiveProductLeft";
            public const string ActiveProductRight = "ActiveProductRight";
            public const string State = "State";
        }
    }
}
