/*
 * Runs the wireless instrument-discovery screen of a connection flow. It starts detection through
 * the state machine's device manager, turns each detected device that maps to a known product into
 * an entry, and groups entries into pairs when their network addresses point at each other. The
 * user then selects entries and assigns them to the right or left ear; RightInstrument and
 * LeftInstrument hold that assignment, and their change callbacks re-evaluate ContinueCommand.
 * Products already connected in the session seed the assignment at construction, block their side
 * from being reassigned, and are put back on Continue if the user cleared that side. Detection
 * events are subscribed only while a search runs and are dropped on stop, on completion and on
 * Dispose.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.CustomControls;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine;
using Logger = CyveZo.Fuse.Support.Logger;
using MainJALLERIXActions = CyveZo.Fuse.Support.MainJALLERIXActions;

#endregion

namespace CyveZo.Fuse.DeviceManager.UI.ViewModels
{
    public partial class ConnectionWirelessViewModel : ConnectionBaseViewModel
    {
        #region Constants

        private const Int32 NULL_SERIAL_NUMBER = 0;
        /// <summary>
        /// A zero network address counts as no address: AssignRight and AssignLeft skip the search
        /// for a linked partner when either of an instrument's two addresses equals this value.
        /// </summary>
        private const Int32 NULL_NETWORK_ADDRESS = 0;
        /// <summary>
        /// Fallback for _BeepDelay when the session has no "BeepDelay" number preference.
        /// </summary>
        private const Int32 DEFAULT_BEEP_DELAY = 5; 
        /// <summary>
        /// Passed unchanged to DetectAsync as its time argument for every search started by
        /// DetectDevices.
        /// </summary>
        private const Int32 WIRELESS_DISC_TIME = 120; 
        private const Int32 MAX_NUMBER_OF_SELECTED_DEVICE = 2; 
        /// <summary>
        /// Seconds the search spinner stays visible per StartSpinTimer call; 15 becomes a 15-second
        /// DispatcherTimer interval.
        /// </summary>
        private const Int32 SHOW_SPIN_DELAY = 15;

        //transfer for Legacy HI Comm in JALLERIX
        private const String LEGACY_RETURN = "LEGACY_RETURN";

        #endregion

        #region Fields

        /// <summary>
        /// Session from the constructor; its active products decide which sides are locked, what
        /// counts as saved to the session and whether the link is wireless.
        /// </summary>
        private readonly ISession _Session;

        /// <summary>
        /// Read once in InitializeRunTimeFields and handed to StartBeepTimer of every entry built
        /// in InitializeInstrument.
        /// </summary>
        private Int32 _BeepDelay;
        /// <summary>
        /// True only around the ResetViewModel call in InitializeRunTimeFields; while it is set,
        /// StopDetectingDevices leaves the device manager's StopDetect uncalled.
        /// </summary>
        private Boolean _Initializing;
        private IStringServiceManager _StringServiceManager;

        // A connected HI may not be discovered all the time, hence need to save connected HIs from the session
        private DiscoveredInstrumentViewModel _SessionConnectedRightHI;
        /// <summary>
        /// Filled by SaveTheConnectedHIFromSession from the entry ResetViewModel assigned to this
        /// side, and put back by ExecuteContinue when the side has been cleared by then.
        /// </summary>
        private DiscoveredInstrumentViewModel _SessionConnectedLeftHI;
        /// <summary>
        /// Serial numbers from SetPreselectedWirelessProducts; each newly added entry's serial is
        /// compared with the left one first and then with the right one, and a match is selected
        /// and assigned to that side.
        /// </summary>
        private String _LeftPreSelectedSerialNumber;
        private String _RightPreSelectedSerialNumber;

        #endregion

        #region Properties

        /// <summary>
        /// True while a spin timer runs; OnSpinTimerExpired, StopDetectingDevices and detection
        /// completion set it back to false.
        /// </summary>
        public static readonly DependencyProperty ShowSpinSearchProperty =
            DependencyProperty.Register("ShowSpinSearch", typeof(Boolean), typeof(ConnectionWirelessViewModel));

        public Boolean ShowSpinSearch
        {
            get { return (Boolean)GetValue(ShowSpinSearchProperty); }
            set { SetValue(ShowSpinSearchProperty, value); }
        }

        /// <summary>
        /// Set true right after DetectAsync starts; ExecuteRefresh restarts detection only while
        /// this is false, and completion handling acts only while it is true.
        /// </summary>
        public static readonly DependencyProperty IsDiscoveringProperty =
            DependencyProperty.Register("IsDiscovering", typeof(Boolean), typeof(ConnectionWirelessViewModel));

        public Boolean IsDiscovering
        {
            get { return (Boolean)GetValue(IsDiscoveringProperty); }
            set { SetValue(IsDiscoveringProperty, value); }
        }

        /// <summary>
        /// Flat list of entries, at most one per serial number, since DeviceManager_DeviceDetected
        /// adds only serials not already listed.
        /// </summary>
        public static readonly DependencyProperty DiscoveredInstrumentsProperty =
            DependencyProperty.Register("DiscoveredInstruments", typeof(ObservableCollection<DiscoveredInstrumentViewModel>), typeof(ConnectionWirelessViewModel));

        public ObservableCollection<DiscoveredInstrumentViewModel> DiscoveredInstruments
        {
            get { return (ObservableCollection<DiscoveredInstrumentViewModel>)GetValue(DiscoveredInstrumentsProperty); }
            set { SetValue(DiscoveredInstrumentsProperty, value); }
        }

        /// <summary>
        /// Each pair holds one or two entries; a pair with both slots null stands in for an empty
        /// result and is cleared by the first detection that yields a product.
        /// TryToPairTheInstrument replaces the whole collection to reorder it.
        /// </summary>
        public static readonly DependencyProperty DiscoveredInstrumentPairsProperty =
            DependencyProperty.Register("DiscoveredInstrumentPairs", typeof(ObservableCollection<DiscoveredInstrumentPairViewModel>), typeof(ConnectionWirelessViewModel));

        public ObservableCollection<DiscoveredInstrumentPairViewModel> DiscoveredInstrumentPairs
        {
            get { return (ObservableCollection<DiscoveredInstrumentPairViewModel>)GetValue(DiscoveredInstrumentPairsProperty); }
            set { SetValue(DiscoveredInstrumentPairsProperty, value); }
        }

        /// <summary>
        /// Changing the highlighted entry re-evaluates the assign, beep and popup commands through
        /// UpdateInstrumentSpecificCommands.
        /// </summary>
        public static readonly DependencyProperty SelectedInstrumentProperty =
            DependencyProperty.Register("SelectedInstrument", typeof(DiscoveredInstrumentViewModel), typeof(ConnectionWirelessViewModel), new PropertyMetadata(OnSelectedInstrumentChanged));

        public DiscoveredInstrumentViewModel SelectedInstrument
        {
            get { return (DiscoveredInstrumentViewModel)GetValue(SelectedInstrumentProperty); }
            set { SetValue(SelectedInstrumentProperty, value); }
        }

        /// <summary>
        /// Static DependencyProperty callback; it reaches the instance through the DependencyObject
        /// argument.
        /// </summary>
        private static void OnSelectedInstrumentChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj != null && obj as ConnectionWirelessViewModel is ConnectionWirelessViewModel connectionWirelessViewModel)
            {
                connectionWirelessViewModel.UpdateInstrumentSpecificCommands();
            }
        }

        /// <summary>
        /// Entry currently assigned to the right ear; the change callback refreshes
        /// ContinueCommand, so ContinueCommand must exist before the first non-null value is set.
        /// </summary>
        public static readonly DependencyProperty RightInstrumentProperty =
            DependencyProperty.Register("RightInstrument", typeof(DiscoveredInstrumentViewModel), typeof(ConnectionWirelessViewModel), new PropertyMetadata(OnRightInstrumentChanged));

        public DiscoveredInstrumentViewModel RightInstrument
        {
            get { return (DiscoveredInstrumentViewModel)GetValue(RightInstrumentProperty); }
            set { SetValue(RightInstrumentProperty, value); }
        }

        private static void OnRightInstrumentChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj != null && obj as ConnectionWirelessViewModel is ConnectionWirelessViewModel connectionWirelessViewModel)
            {
                // WPF invokes this callback only when the value actually changes, so setting null
                // over null does not reach this line.
                connectionWirelessViewModel.ContinueCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Entry currently assigned to the left ear; mirrors RightInstrument.
        /// </summary>
        public static readonly DependencyProperty LeftInstrumentProperty =
            DependencyProperty.Register("LeftInstrument", typeof(DiscoveredInstrumentViewModel), typeof(ConnectionWirelessViewModel), new PropertyMetadata(OnLeftInstrumentChanged));

        public DiscoveredInstrumentViewModel LeftInstrument
        {
            get { return (DiscoveredInstrumentViewModel)GetValue(LeftInstrumentProperty); }
            set { SetValue(LeftInstrumentProperty, value); }
        }

        private static void OnLeftInstrumentChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj != null && obj as ConnectionWirelessViewModel is ConnectionWirelessViewModel connectionWirelessViewModel)
            {
                connectionWirelessViewModel.ContinueCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// True only when the session's communication device preference has the exact ID checked in
        /// ResetViewModel; beeping and assigning both require it.
        /// </summary>
        public static readonly DependencyProperty CommIsWirelessProperty =
            DependencyProperty.Register("CommIsWireless", typeof(bool), typeof(ConnectionWirelessViewModel), new FrameworkPropertyMetadata(false));

        public Boolean CommIsWireless
        {
            get { return (Boolean)GetValue(CommIsWirelessProperty); }
            set { SetValue(CommIsWirelessProperty, value); }
        }

        /// <summary>
        /// True when no pair holds an instrument; while true, StartSpinTimer returns without
        /// showing the spinner.
        /// </summary>
        public static readonly DependencyProperty RefreshOnNoDiscoveredHiProperty =
            DependencyProperty.Register("RefreshOnNoDiscoveredHi", typeof(bool), typeof(ConnectionWirelessViewModel), new FrameworkPropertyMetadata(false));

        public bool RefreshOnNoDiscoveredHi
        {
            get { return (bool)GetValue(RefreshOnNoDiscoveredHiProperty); }
            set { SetValue(RefreshOnNoDiscoveredHiProperty, value); }
        }

        /// <summary>
        /// Tooltip text for the entries, set from the string service in ResetViewModel.
        /// </summary>
        public static readonly DependencyProperty HiToolTipProperty =
            DependencyProperty.Register("HiToolTip", typeof(ObjectName), typeof(ConnectionWirelessViewModel), new FrameworkPropertyMetadata(null));

        public ObjectName HiToolTip
        {
            get { return (ObjectName)GetValue(HiToolTipProperty); }
            set { SetValue(HiToolTipProperty, value); }
        }

        /// <summary>
        /// Tooltip for the link toggle; ExecuteLinkPairedDevices switches it between the unpair
        /// text after linking and the pair text after unlinking.
        /// </summary>
        public static readonly DependencyProperty LinkToolTipProperty =
            DependencyProperty.Register("LinkToolTip", typeof(ObjectName), typeof(ConnectionWirelessViewModel), new FrameworkPropertyMetadata(null));

        public ObjectName LinkToolTip
        {
            get { return (ObjectName)GetValue(LinkToolTipProperty); }
            set { SetValue(LinkToolTipProperty, value); }
        }

        /// <summary>
        /// Recomputed by IsRightEarSelected after selection changes in ExecuteSelectInstrument,
        /// AssignRightExecute and AssignLeftExecute.
        /// </summary>
        public static readonly DependencyProperty RightEarSideSelectedProperty =
            DependencyProperty.Register("RightEarSideSelected", typeof(bool), typeof(ConnectionWirelessViewModel), new FrameworkPropertyMetadata(false));

        public Boolean RightEarSideSelected
        {
            get { return (bool)GetValue(RightEarSideSelectedProperty); }
            set { SetValue(RightEarSideSelectedProperty, value); }
        }

        /// <summary>
        /// Recomputed by IsLeftEarSelected at the same points as RightEarSideSelected.
        /// </summary>
        public static readonly DependencyProperty LeftEarSideSelectedProperty =
            DependencyProperty.Register("LeftEarSideSelected", typeof(bool), typeof(ConnectionWirelessViewModel), new FrameworkPropertyMetadata(false));

        public Boolean LeftEarSideSelected
        {
            get { return (bool)GetValue(LeftEarSideSelectedProperty); }
            set { SetValue(LeftEarSideSelectedProperty, value); }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Restarts detection when none is running; see ExecuteRefresh.
        /// </summary>
        public DelegateCommand RefreshCommand { get; private set; }

        public DelegateCommand BackCommand { get; private set; }

        /// <summary>
        /// Enabled only while CanContinue holds; re-queried from the side-instrument callbacks and
        /// the assign and unassign helpers.
        /// </summary>
        public DelegateCommand ContinueCommand { get; private set; }

        public DelegateCommand<DiscoveredInstrumentViewModel> BeepCommand { get; private set; }

        public DelegateCommand<DiscoveredInstrumentViewModel> AssignRightCommand { get; private set; }

        public DelegateCommand<DiscoveredInstrumentViewModel> AssignLeftCommand { get; private set; }

        public DelegateCommand<InfoPopup> CloseDiscoveryInfoPopupCommand { get; private set; }

        /// <summary>
        /// Toggles an entry's selection; SyncSelectedInstruments also executes it to deselect
        /// conflicting entries.
        /// </summary>
        public DelegateCommand<DiscoveredInstrumentViewModel> SelectInstrumentCommand { get; private set; }

        /// <summary>
        /// Toggles whether a pair's two entries are assigned together.
        /// </summary>
        public DelegateCommand<DiscoveredInstrumentPairViewModel> LinkPairedDevices { get; private set; }

        public DelegateCommand ReturnToSmartFitCommand { get; private set; }

        #endregion

        #region Class-specific Properties

        /// <summary>
        /// DetectedDeviceInformation is a value type here (it is wrapped in Nullable), so the
        /// result is a copy of the right entry's info, or null when no right entry is assigned.
        /// </summary>
        public DetectedDeviceInformation? RightDeviceInfo
        {
            get { return (RightInstrument == null) ? (DetectedDeviceInformation?)null : RightInstrument.DeviceInfo; }
        }

        public DetectedDeviceInformation? LeftDeviceInfo
        {
            get { return (LeftInstrument == null) ? (DetectedDeviceInformation?)null : LeftInstrument.DeviceInfo; }
        }

        #endregion

        #region CTOR

        /// <summary>
        /// Passes null for the session, string service and state machine; the design-mode branch of
        /// the main constructor does not read the session, while the runtime branch does.
        /// </summary>
        public ConnectionWirelessViewModel()
            : this(null, null, null)
        { }

        IntPtr HWND_BROADCAST = new IntPtr(0xffff);
        /// <summary>
        /// Asks Windows for the message ID registered under the LEGACY_RETURN name; every process
        /// registering the same name gets the same ID.
        /// </summary>
        uint L_RETURN = (uint)CyveZo.Fuse.Support.Win32.RegisterWindowMessage(LEGACY_RETURN);

        /// <summary>
        /// Commands are built before any field setup because ResetViewModel assigns instruments,
        /// whose change callbacks call ContinueCommand. The connected entries are saved last, after
        /// ResetViewModel has assigned them.
        /// </summary>
        public ConnectionWirelessViewModel(ISession session, IStringServiceManager stringService, StateMachine connectionStateMachine)
            : base(stringService, connectionStateMachine)
        {
            _Session = session;
            _StringServiceManager = stringService;

            InitializeCommands();

            if (IsInDesignMode)
                InitializeDesignFields();
            else
                InitializeRunTimeFields();

            // Skipped for a null session, so the designer path never saves entries.
            if (_Session != null)
                SaveTheConnectedHIFromSession();
        }

        /// <summary>
        /// Copies the entries ResetViewModel assigned to each side, but only for a side whose
        /// session product is present and connected.
        /// </summary>
        private void SaveTheConnectedHIFromSession()
        {
            if (_Session.ActiveProductLeft != null && _Session.ActiveProductLeft.IsConnected)
            {
                _SessionConnectedLeftHI = LeftInstrument;
            }

            if (_Session.ActiveProductRight != null && _Session.ActiveProductRight.IsConnected)
            {
                _SessionConnectedRightHI = RightInstrument;
            }
        }

        /// <summary>
        /// Loads the runtime string IDs, rebuilds the lists and assignment with _Initializing
        /// raised, and then reads the beep delay from the session.
        /// </summary>
        private void InitializeRunTimeFields()
        {
            AddStrings(typeof(RunTimeStringIDs));

            _Initializing = true;
            ResetViewModel();
            _Initializing = false;

            GetBeepDelayProperty();
        }

        /// <summary>
        /// Fills the designer view with one sample entry per PairedState value, so every pairing
        /// state can be shown without a session or device manager.
        /// </summary>
        private void InitializeDesignFields()
        {
            AddStrings(typeof(DesignTimeStringIDs));

            IsDiscovering = true;
            ShowSpinSearch = false;
            RefreshOnNoDiscoveredHi = false;
            DiscoveredInstruments = new ObservableCollection<DiscoveredInstrumentViewModel>();
            CommIsWireless = true;

            // Number of PairedState values; entry i gets PairedState i through the cast further
            // down, so the values are taken to run from zero without gaps.
            Int32 detectedDeviceStates = Enum.GetValues(typeof(PairedState)).Length;

            for (Int32 index = 0; index < detectedDeviceStates; index++)
            {
                var discoveredInstrument = new DiscoveredInstrumentViewModel();
                DetectedDeviceInformation detectedDeviceInformation = default(DetectedDeviceInformation);
                // Each sample label is a design-time string's text, a space and the loop index.
                detectedDeviceInformation.SerialNumber = DesignTimeStringIDs.SerialNumberShort.Item2.ToString() + " " + index;
                detectedDeviceInformation.NetworkPairedState = (PairedState)index;
                discoveredInstrument.DeviceInfo = detectedDeviceInformation;

                Product product = new Product();
                product.FamilyName = DesignTimeStringIDs.FamilyNameShort.Item2.ToString() + " " + index;
                product.ProductName = DesignTimeStringIDs.ProductNameShort.Item2.ToString() + " " + index;
                product.CORFIG = new HIStyle();
                product.CORFIG.Name = new ObjectName(-1, DesignTimeStringIDs.ConfigNameShort.Item2.ToString() + " " + index);
                discoveredInstrument.Product = product;


                discoveredInstrument.CanBeep = true;

                DiscoveredInstruments.Add(discoveredInstrument);
            }

            // Indexes 0 and 2 need at least three PairedState values to exist.
            RightInstrument = DiscoveredInstruments[0];
            SelectedInstrument = DiscoveredInstruments[2];
        }

        #endregion

        #region Init

        private void InitializeCommands()
        {
            RefreshCommand = new DelegateCommand(c => { ExecuteRefresh(); });
            BackCommand = new DelegateCommand(c => { ExecuteBack(); });
            ContinueCommand = new DelegateCommand(c => { ExecuteContinue(); }, c => { return CanContinue(); });
            BeepCommand = new DelegateCommand<DiscoveredInstrumentViewModel>(c => { ExecuteBeep(c); }, c => { return CanBeep(c); });
            AssignRightCommand = new DelegateCommand<DiscoveredInstrumentViewModel>(c => { AssignRightExecute(c); }, c => { return CanAssignRight(c); });
            AssignLeftCommand = new DelegateCommand<DiscoveredInstrumentViewModel>(c => { AssignLeftExecute(c); }, c => { return CanAssignLeft(c); });
            CloseDiscoveryInfoPopupCommand = new DelegateCommand<InfoPopup>(c => { ExecuteCloseDiscoveryInfoPopup(c); }, c => { return CanCloseDiscoveryInfoPopup(c); });
            SelectInstrumentCommand = new DelegateCommand<DiscoveredInstrumentViewModel>(c => { ExecuteSelectInstrument(c); });
            LinkPairedDevices = new DelegateCommand<DiscoveredInstrumentPairViewModel>(c => ExecuteLinkPairedDevices(c));
            ReturnToSmartFitCommand = new DelegateCommand(OnSmartFitRequested);
        }

        /// <summary>
        /// Clears both lists and the selection, then rebuilds the assignment from the session. It
        /// requires a non-null session and string service, since it reads both before any null
        /// check.
        /// </summary>
        internal void ResetViewModel()
        {
            DiscoveredInstruments = new ObservableCollection<DiscoveredInstrumentViewModel>();
            DiscoveredInstrumentPairs = new ObservableCollection<DiscoveredInstrumentPairViewModel>();
            RightInstrument = null;
            LeftInstrument = null;
            SelectedInstrument = null;
            // String equality is ordinal and case-sensitive, so any other ID, or the same ID in
            // another case, gives false.
            CommIsWireless = _Session.CommDevicePreference.Value.ID == "FittingDongle:0";
            HiToolTip = _StringServiceManager.GetString(RunTimeStringIDs.SelectDevice);
            LinkToolTip = _StringServiceManager.GetString(RunTimeStringIDs.UnpairDevices);


            // Without a state machine the session's connected products are not turned into
            // entries.
            if (StateMachine != null)
            {
                // Copies the device manager's detected devices once, so the two Exists checks
                // below use the same snapshot.
                List<DetectedDeviceInformation> deviceInfos = new List<DetectedDeviceInformation>(StateMachine.FrameworkController.DeviceManager.DetectedDevices);

                var activeProductRight = _Session.GetActiveProduct(EarSide.RIGHT_EAR);
                var activeProductLeft = _Session.GetActiveProduct(EarSide.LEFT_EAR);

                DetectedDeviceInformation? connectedRightInfo = _Session.GetDeviceInfoFromActiveProduct(EarSide.RIGHT_EAR);
                DetectedDeviceInformation? connectedLeftInfo = _Session.GetDeviceInfoFromActiveProduct(EarSide.LEFT_EAR);

                // An entry is built only for a side where the session reports device info for its
                // active product.
                if (connectedRightInfo != null)
                {
                    DiscoveredInstrumentViewModel rightHI = new DiscoveredInstrumentViewModel
                    {
                        DeviceInfo = connectedRightInfo.Value,
                        Product = activeProductRight.ProductStore,
                        CanBeep = false,
                        IsSelected = true,
                        IsRightSelected = true,
                        CanSelect = true,
                        IsSavedToSession = false
                    };
                    // The entry may beep only when the active product's serial number is among the
                    // currently detected devices.
                    if (deviceInfos.Exists(d => d.SerialNumber == activeProductRight.SerialNumber))
                    {
                        rightHI.CanBeep = true;
                    }

                    // The pairs collection was emptied a few lines above, so the partner search
                    // and SyncSelectedInstruments find nothing here and the call in effect sets
                    // RightInstrument.
                    AssignRight(rightHI);
                }

                if (connectedLeftInfo != null)
                {
                    DiscoveredInstrumentViewModel leftHI = new DiscoveredInstrumentViewModel
                    {
                        DeviceInfo = connectedLeftInfo.Value,
                        Product = activeProductLeft.ProductStore,
                        CanBeep = false,
                        IsSelected = true,
                        IsRightSelected = false,
                        CanSelect = true,
                        IsSavedToSession = false
                    };
                    if (deviceInfos.Exists(d => d.SerialNumber == activeProductLeft.SerialNumber))
                    {
                        leftHI.CanBeep = true;
                    }

                    AssignLeft(leftHI);
                }
            }
        }

        /// <summary>
        /// Stores both serials for DeviceManager_DeviceDetected; only entries added after this call
        /// are matched against them.
        /// </summary>
        public void SetPreselectedWirelessProducts(String leftSerialNumber, String rightSerialNumber)
        {
            _LeftPreSelectedSerialNumber = leftSerialNumber;
            _RightPreSelectedSerialNumber = rightSerialNumber;
        }

        #endregion

        #region Device Detection

        /// <summary>
        /// Starts a search without first stopping one that may be running; ExecuteRefresh is the
        /// path that stops before starting.
        /// </summary>
        internal void StartDeviceDetection()
        {
            DetectDevices();
        }

        #endregion

        #region Popup

        /// <summary>
        /// Returns false only for a null popup and true otherwise. As a side effect it closes the
        /// popup when both sides are assigned, a search runs, the mouse is over the popup or any
        /// instrument has been listed.
        /// </summary>
        private Boolean CanCloseDiscoveryInfoPopup(InfoPopup infoPopup)
        {
            if (infoPopup != null)
            {

                if ((RightInstrument != null
                     && LeftInstrument != null)
                    || IsDiscovering
                    || infoPopup.IsMouseOver
                    || DiscoveredInstruments.Count > 0)
                {
                    ExecuteCloseDiscoveryInfoPopup(infoPopup);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Close is called only for a displayed popup, so a closed one is left alone.
        /// </summary>
        private void ExecuteCloseDiscoveryInfoPopup(InfoPopup infoPopup)
        {
            if (infoPopup.IsDisplayed)
                infoPopup.Close();
        }

        #endregion

        #region Refresh

        /// <summary>
        /// When no pair holds an instrument, RefreshOnNoDiscoveredHi becomes true and
        /// StartSpinTimer returns at once; otherwise the spinner shows for 15 seconds. A new search
        /// starts only if none is running.
        /// </summary>
        private void ExecuteRefresh()
        {
            RefreshOnNoDiscoveredHi = DiscoveredInstrumentPairs.Count(p => p.InstrumentOne != null || p.InstrumentTwo != null) == 0;
            StartSpinTimer(SHOW_SPIN_DELAY);
           
            if (!IsDiscovering)
            {
                // Stopping first drops the old subscriptions and resets the flags before
                // DetectDevices subscribes again.
                StopDetectingDevices();
                ExecuteFind();
            }
        }

        private void ExecuteFind()
        {
            DetectDevices();
        }

        #endregion

        #region Continue

        /// <summary>
        /// Counts pairs holding at least one selected entry; one such pair is enough to continue,
        /// whichever side it is on.
        /// </summary>
        private Boolean CanContinue()
        {
            return DiscoveredInstrumentPairs.Count(p => (p.InstrumentOne != null && p.InstrumentOne.IsSelected) || (p.InstrumentTwo != null && p.InstrumentTwo.IsSelected)) > 0;
        }

        /// <summary>
        /// Detection is stopped before the state change so no detection event reaches this view
        /// model afterwards.
        /// </summary>
        private void ExecuteContinue()
        {
            StopDetectingDevices();

            

            // Restores the saved session entry when its side is still connected but the user left
            // it empty, so the next state still receives it.
            if (_Session.ActiveProductLeft != null && _Session.ActiveProductLeft.IsConnected && LeftInstrument == null)
            {
                LeftInstrument = _SessionConnectedLeftHI;
            }

            if (_Session.ActiveProductRight != null && _Session.ActiveProductRight.IsConnected && RightInstrument == null)
            {
                RightInstrument = _SessionConnectedRightHI;
            }

            // RightInstrument and LeftInstrument, as they stand here, are what the next state can
            // read from this view model.
            StateMachine.SetNextState(ConnectionStateEvents.WirelessDevicesSelected);
        }

        #endregion

        #region Back

        /// <summary>
        /// Stops detection and subscriptions before reporting Back to the state machine.
        /// </summary>
        private void ExecuteBack()
        {
            StopDetectingDevices();
            StateMachine.SetNextState(ConnectionStateEvents.Back);
        }

        #endregion

        #region Select/ReSelect Hearing Instrument

        /// <summary>
        /// Toggles an entry: a selected one is unassigned, and its partner too when the pair is
        /// linked; an unselected one is selected and assigned. Entries not found in any pair are
        /// ignored.
        /// </summary>
        private void ExecuteSelectInstrument(DiscoveredInstrumentViewModel discoveredInstrument)
        {
            if (discoveredInstrument != null)
            {
                DiscoveredInstrumentPairViewModel instrumentPair = GetInstrumentPair(discoveredInstrument);
                if (instrumentPair != null)
                {
                    if (discoveredInstrument.IsSelected)
                    {
                        UnAssignSelectedDevice(discoveredInstrument);

                        if (instrumentPair.IsLinked)
                        {
                            UnAssignedThePairedDevice(discoveredInstrument, instrumentPair);
                        }
                    }
                    else
                    {
                        SelectAndAssicalroVo(discoveredInstrument, instrumentPair);
                    }
                    // Both ear flags are recomputed after every toggle, because assigning one side
                    // can move or deselect entries on the other.
                    RightEarSideSelected = IsRightEarSelected();
                    LeftEarSideSelected = IsLeftEarSelected();
                }
            }
        }

        /// <summary>
        /// True when any selected entry that is saved to the session sits on the left in either
        /// slot of a pair, or when the session's left product is connected. Unsaved entries never
        /// make this true on their own.
        /// </summary>
        private bool IsLeftEarSelected()
        {
            return DiscoveredInstrumentPairs.Count(hi => hi.InstrumentOne != null && hi.InstrumentOne.IsSavedToSession && hi.InstrumentOne.IsSelected == true && hi.InstrumentOne.IsRightSelected.Value == false) +
                   DiscoveredInstrumentPairs.Count(hi => hi.InstrumentTwo != null && hi.InstrumentTwo.IsSavedToSession && hi.InstrumentTwo.IsSelected == true && hi.InstrumentTwo.IsRightSelected.Value == false) > 0
                   || (_Session.ActiveProductLeft != null && _Session.ActiveProductLeft.IsConnected);
        }

        /// <summary>
        /// Mirror of IsLeftEarSelected for the right side and the session's right product.
        /// </summary>
        private bool IsRightEarSelected()
        {
            return DiscoveredInstrumentPairs.Count(hi => hi.InstrumentOne != null && hi.InstrumentOne.IsSavedToSession && hi.InstrumentOne.IsSelected == true && hi.InstrumentOne.IsRightSelected.Value == true) +
                   DiscoveredInstrumentPairs.Count(hi => hi.InstrumentTwo != null && hi.InstrumentTwo.IsSavedToSession && hi.InstrumentTwo.IsSelected == true && hi.InstrumentTwo.IsRightSelected.Value == true) > 0
                   || (_Session.ActiveProductRight != null && _Session.ActiveProductRight.IsConnected);
        }

        /// <summary>
        /// For a linked pair the clicked entry and its partner are assigned together; otherwise
        /// only the clicked entry is assigned through SetUnPairedInstrument.
        /// </summary>
        private void SelectAndAssicalroVo(DiscoveredInstrumentViewModel discoveredInstrument, DiscoveredInstrumentPairViewModel instrumentPair)
        {
            if (discoveredInstrument == null || instrumentPair == null) return;

            if (instrumentPair.Paired && instrumentPair.IsLinked)
            {
                // The partner is whichever slot has a different serial number from the clicked
                // entry.
                SetPairedInstrument(discoveredInstrument, instrumentPair.InstrumentOne.DeviceInfo.SerialNumber == discoveredInstrument.DeviceInfo.SerialNumber ? instrumentPair.InstrumentTwo : instrumentPair.InstrumentOne);
            }
            else
            {
                // An unpaired pair holds its only entry in InstrumentOne, which is why it is the
                // default choice.
                DiscoveredInstrumentViewModel hi = instrumentPair.InstrumentOne;
                if (instrumentPair.Paired)
                {
                    hi = instrumentPair.InstrumentOne.DeviceInfo.SerialNumber == discoveredInstrument.DeviceInfo.SerialNumber ? instrumentPair.InstrumentOne : instrumentPair.InstrumentTwo;
                }
                SetUnPairedInstrument(hi);
            }
        }

        /// <summary>
        /// Returns the first pair with a slot whose serial number equals the entry's, or null for a
        /// null entry or no match.
        /// </summary>
        private DiscoveredInstrumentPairViewModel GetInstrumentPair(DiscoveredInstrumentViewModel discoveredInstrument)
        {
            return discoveredInstrument == null ? null : DiscoveredInstrumentPairs.FirstOrDefault(p =>
                                        ((p.InstrumentOne != null && p.InstrumentOne.DeviceInfo.SerialNumber == discoveredInstrument.DeviceInfo.SerialNumber) ||
                                     (p.InstrumentTwo != null && p.InstrumentTwo.DeviceInfo.SerialNumber == discoveredInstrument.DeviceInfo.SerialNumber)));
        }

        /// <summary>
        /// Finds the partner by mutual addresses: with entry A at address 10 whose other address is
        /// 20, a slot B at 20 whose other address is 10 matches. InstrumentOne is checked first and
        /// the method returns on its match.
        /// </summary>
        private void UnAssignedThePairedDevice(DiscoveredInstrumentViewModel discoveredInstrument, DiscoveredInstrumentPairViewModel hi)
        {
            if (hi.InstrumentOne != null)
            {
                if (hi.InstrumentOne.DeviceInfo.NetworkAddress == discoveredInstrument.DeviceInfo.OtherNetworkAddress)
                {
                    if (hi.InstrumentOne.DeviceInfo.OtherNetworkAddress == discoveredInstrument.DeviceInfo.NetworkAddress)
                    {
                        UnAssignSelectedDevice(hi.InstrumentOne);
                        return;
                    }
                }
            }

            if (hi.InstrumentTwo != null)
            {
                if (hi.InstrumentTwo.DeviceInfo.NetworkAddress == discoveredInstrument.DeviceInfo.OtherNetworkAddress)
                {
                    if (hi.InstrumentTwo.DeviceInfo.OtherNetworkAddress == discoveredInstrument.DeviceInfo.NetworkAddress)
                    {
                        UnAssignSelectedDevice(hi.InstrumentTwo);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the selection and, when the serial holds a side slot, clears that slot as well.
        /// The right slot is checked first, so at most one slot is cleared per call.
        /// </summary>
        private void UnAssignSelectedDevice(DiscoveredInstrumentViewModel discoveredInstrument)
        {
            discoveredInstrument.IsSelected = false;

            // The side choice is forgotten only for an entry with no preprogrammed side that is in
            // no pair; otherwise its side is kept for the next selection.
            if (discoveredInstrument.PreProgrammedSide == EarSide.NO_EARS && GetInstrumentPair(discoveredInstrument) == null)
            {
                discoveredInstrument.IsRightSelected = null;
            }

            if (RightInstrument != null &&
                RightInstrument.DeviceInfo.SerialNumber == discoveredInstrument.DeviceInfo.SerialNumber)
            {
                ExecuteUnassignRightInstrument();
            }
            else if (LeftInstrument != null &&
                     LeftInstrument.DeviceInfo.SerialNumber == discoveredInstrument.DeviceInfo.SerialNumber)
            {
                ExecuteUnassignLeftInstrument();
            }
        }

        /// <summary>
        /// Chooses a side for a single entry, respecting sides locked by connected session
        /// products. The entry stays unselected when neither side is free.
        /// </summary>
        private void SetUnPairedInstrument(DiscoveredInstrumentViewModel hi)
        {
            bool canDeviceBeSelected = true;

            if (hi.IsRightSelected == null)
            {
                // && binds tighter than ||, so this reads: a right entry is already selected, or
                // the session's right product exists and is connected.
                if (CountOfRightSelectedDevices() > 0 ||_Session.ActiveProductRight != null && _Session.ActiveProductRight.IsConnected )
                {
                    // The right side is taken, so the entry goes left unless the session's left
                    // product is connected too.
                    if (_Session.ActiveProductLeft == null || !_Session.ActiveProductLeft.IsConnected)
                    {
                        hi.IsRightSelected = false;
                        AssignLeft(hi);
                    }
                    else
                    {
                        canDeviceBeSelected = false;
                    }
                }
                else
                {
                    hi.IsRightSelected = true;
                    AssignRight(hi);
                }
            }
            else
            {
                // A right-preferring entry goes right only while the session's right product is
                // absent or disconnected. Example: right is preferred, the right product is
                // connected and the left one is not, so the next branch assigns it left.
                if (hi.IsRightSelected.Value && (_Session.ActiveProductRight == null || !_Session.ActiveProductRight.IsConnected))
                {
                    hi.IsRightSelected = true;
                    AssignRight(hi);
                }
                else if (_Session.ActiveProductLeft == null || !_Session.ActiveProductLeft.IsConnected)
                {
                    hi.IsRightSelected = false;
                    AssignLeft(hi);
                }
                else
                {
                    canDeviceBeSelected = false;
                }
            }

            // Selection follows the outcome: an entry that found no free side ends unselected.
            hi.IsSelected = canDeviceBeSelected;
        }

        /// <summary>
        /// The clicked entry keeps its side, with null treated as left, and the partner is forced
        /// to the opposite side.
        /// </summary>
        private void SetPairedInstrument(DiscoveredInstrumentViewModel discoveredInstrument, DiscoveredInstrumentViewModel hi)
        {
            if (discoveredInstrument.IsRightSelected != null && discoveredInstrument.IsRightSelected.Value)
            {
                discoveredInstrument.IsRightSelected = true;
                AssignRight(discoveredInstrument);
                discoveredInstrument.IsSelected = true;
                // false means the partner goes left, opposite to the clicked entry on the right.
                SelectPairedInstruments(hi, false);
            }
            else
            {
                discoveredInstrument.IsRightSelected = false;
                AssignLeft(discoveredInstrument);
                discoveredInstrument.IsSelected = true;
                SelectPairedInstruments(hi, true);
            }
        }

        /// <summary>
        /// Counts pairs, not entries: a pair with a selected right entry in both slots counts once.
        /// </summary>
        private Int32 CountOfRightSelectedDevices()
        {
            return DiscoveredInstrumentPairs.Count(
                p =>
                (p.InstrumentOne != null && p.InstrumentOne.IsSelected && p.InstrumentOne.IsRightSelected.Value) ||
                (p.InstrumentTwo != null && p.InstrumentTwo.IsSelected && p.InstrumentTwo.IsRightSelected.Value));
        }

        /// <summary>
        /// Counts entries, so a pair with both slots selected adds 2.
        /// </summary>
        private Int32 CountOfSelectedDevices()
        {
            return DiscoveredInstrumentPairs.Count(
                p =>
                (p.InstrumentOne != null && p.InstrumentOne.IsSelected)) + DiscoveredInstrumentPairs.Count(
                p =>
                (p.InstrumentTwo != null && p.InstrumentTwo.IsSelected));
        }

        /// <summary>
        /// Assigns the entry to the requested side and then marks it selected.
        /// </summary>
        private void SelectPairedInstruments(DiscoveredInstrumentViewModel hi, bool isRightSelected)
        {
            hi.IsRightSelected = isRightSelected;
            if (!isRightSelected)
            {
                AssignLeft(hi);
            }
            else
            {
                AssignRight(hi);
            }
            hi.IsSelected = true;
        }

        #endregion

        #region Link/Unlink paired Devices

        /// <summary>
        /// Toggles linking. Linking a paired pair with exactly one entry selected assigns that
        /// entry again, and the partner search in AssignLeft or AssignRight then selects the other
        /// entry for the opposite side.
        /// </summary>
        private void ExecuteLinkPairedDevices(DiscoveredInstrumentPairViewModel hi)
        {
            if (!hi.IsLinked)
            {
                hi.IsLinked = true;
                if (hi.Paired)
                {
                    if (hi.InstrumentOne.IsSelected || hi.InstrumentTwo.IsSelected)
                    {
                        if (hi.InstrumentOne.IsSelected && !hi.InstrumentTwo.IsSelected)
                        {
                            // Passes the unselected entry first: when it prefers right, the
                            // selected entry is assigned left, and the other way round.
                            LinkInstruments(hi.InstrumentTwo, hi.InstrumentOne);
                        }
                        else if (hi.InstrumentTwo.IsSelected && !hi.InstrumentOne.IsSelected)
                        {
                            LinkInstruments(hi.InstrumentOne, hi.InstrumentTwo);
                        }
                    }
                }
                else
                {
                    // Linking an unpaired pair deselects its single entry and recomputes its
                    // preferred side from its device info, without touching the side slots.
                    if (hi.InstrumentOne != null && hi.InstrumentOne.IsSelected)
                    {
                        hi.InstrumentOne.IsSelected = false;
                        hi.InstrumentOne.IsRightSelected = EvaluateIsRightSelected(hi.InstrumentOne.DeviceInfo);
                    }
                }

                // After linking, the tooltip offers unpairing; after unlinking, pairing.
                LinkToolTip = _StringServiceManager.GetString(RunTimeStringIDs.UnpairDevices);
            }
            else
            {
                hi.IsLinked = false;
                LinkToolTip = _StringServiceManager.GetString(RunTimeStringIDs.PairDevices);
            }
        }

        /// <summary>
        /// Runs the main fitting launcher when one has been registered and only logs a message when
        /// none has.
        /// </summary>
        private  void OnSmartFitRequested()
        {
            if (MainJALLERIXActions.LaunchMainFittingSoftware != null)
            {
                MainJALLERIXActions.LaunchMainFittingSoftware();
            }
            else
            {
                Logger.LogData("Unable to return to main JALLERIX. It has not been setup");
            }
        }
        /// <summary>
        /// Assigns hi_2 to the side opposite hi_1's preference; a null or false preference sends
        /// hi_2 right.
        /// </summary>
        private void LinkInstruments(DiscoveredInstrumentViewModel hi_1, DiscoveredInstrumentViewModel hi_2)
        {
            if (hi_1.IsRightSelected == true)
            {
                AssignLeft(hi_2);
            }
            else
            {
                AssignRight(hi_2);
            }
        }

        #endregion

        #region Beep

        /// <summary>
        /// A missing preference, or one that is not a PreferenceNumber, falls back to
        /// DEFAULT_BEEP_DELAY.
        /// </summary>
        private void GetBeepDelayProperty()
        {
            PreferenceNumber pref = _Session.FindPreference("BeepDelay") as PreferenceNumber;
            _BeepDelay = pref != null ? Convert.ToInt32(pref.Value) : DEFAULT_BEEP_DELAY;   
        }

        /// <summary>
        /// Beeping needs an entry, that entry's own CanBeep flag and a wireless link.
        /// </summary>
        private Boolean CanBeep(DiscoveredInstrumentViewModel discoveredInstrument)
        {
            return discoveredInstrument != null && discoveredInstrument.CanBeep &&  CommIsWireless; 
        }

        /// <summary>
        /// Shows the wait cursor while it runs, skips the beep for a device whose connected side
        /// has a connected session product, and re-queries the command afterwards.
        /// </summary>
        private void ExecuteBeep(DiscoveredInstrumentViewModel discoveredInstrument)
        {
            try
            {
                using (new OverrideCursor(Cursors.Wait))
                {
                    Boolean canDeviceBeSelected = true;
                    //Check if HI is already connected. If so, skip the  beep since it is connected
                    if(discoveredInstrument.DeviceInfo.ConnectedSide != null)
                    {
                        // ConnectedSide is read from the device info; the matching session product
                        // decides whether the device counts as already connected.
                        ActiveProduct activeProd = _Session.GetActiveProduct(discoveredInstrument.DeviceInfo.ConnectedSide.Value);
                        if(activeProd != null && activeProd.IsConnected)
                        {
                            canDeviceBeSelected = false;
                        }
                    }

                    if (canDeviceBeSelected)
                    {
                        StateMachine.FrameworkController.DeviceManager.Beep(discoveredInstrument.DeviceInfo);
                    }
                }

            }
            catch (Exception ex)
            {
                ex.ToString();
            }

            // Runs whether or not the beep succeeded or was skipped.
            BeepCommand.RaiseCanExecuteChanged();
        }
        #endregion

        #region Unassign Hearing Instrument

        /// <summary>
        /// Refreshes the dependent commands first, then empties the right slot, which also
        /// refreshes ContinueCommand through its change callback.
        /// </summary>
        private void ExecuteUnassignRightInstrument()
        {
            ExecuteUnassignInstrument(RightInstrument);
            RightInstrument = null;
        }

        /// <summary>
        /// Left counterpart of ExecuteUnassignRightInstrument.
        /// </summary>
        private void ExecuteUnassignLeftInstrument()
        {
            ExecuteUnassignInstrument(LeftInstrument);
            LeftInstrument = null;
        }

        /// <summary>
        /// Re-queries the continue, assign-left and popup commands.
        /// </summary>
        private void ExecuteUnassignInstrument(DiscoveredInstrumentViewModel discoveredInstrument)
        {
            ContinueCommand.RaiseCanExecuteChanged();
            AssignLeftCommand.RaiseCanExecuteChanged();
            CloseDiscoveryInfoPopupCommand.RaiseCanExecuteChanged();
        }

        #endregion

        #region Assign Hearing Instrument

        private Boolean CanAssignRight(DiscoveredInstrumentViewModel discoveredInstrument)
        {
            return CanAssignInstrument(discoveredInstrument, RightInstrument, EarSide.RIGHT_EAR);
        }

        private Boolean CanAssignLeft(DiscoveredInstrumentViewModel discoveredInstrument)
        {
            return CanAssignInstrument(discoveredInstrument, LeftInstrument, EarSide.LEFT_EAR);
        }

        /// <summary>
        /// Assigning needs an entry, a wireless link and a side whose session product is absent or
        /// disconnected; a connected session product locks its side.
        /// </summary>
        private Boolean CanAssignInstrument(DiscoveredInstrumentViewModel discoveredInstrument, DiscoveredInstrumentViewModel sideInstrument, EarSide side)
        {
            return discoveredInstrument != null
                   && CommIsWireless
                   && (_Session.GetActiveProduct(side) == null || !_Session.GetActiveProduct(side).IsConnected);
        }

        /// <summary>
        /// Marks an unselected entry selected and refreshes the ear flags before assigning it
        /// right.
        /// </summary>
        private void AssignRightExecute(DiscoveredInstrumentViewModel discoveredInstrument)
        {
            if (!discoveredInstrument.IsSelected)
            {
                discoveredInstrument.IsSelected = true;
                RightEarSideSelected = IsRightEarSelected();
                LeftEarSideSelected = IsLeftEarSelected();
            }

            AssignRight(discoveredInstrument);
        }

        /// <summary>
        /// Assigns the entry right. When both its addresses are set, its mutual partner in a linked
        /// pair is selected for the left. Conflicting selections are then dropped before
        /// RightInstrument is set.
        /// </summary>
        private void AssignRight(DiscoveredInstrumentViewModel discoveredInstrument)
        {
            discoveredInstrument.IsRightSelected = true;

            // A zero address on either side means no partner can be matched, so the search is
            // skipped.
            if (discoveredInstrument.DeviceInfo.NetworkAddress != NULL_NETWORK_ADDRESS)
            {
                if (discoveredInstrument.DeviceInfo.OtherNetworkAddress != NULL_NETWORK_ADDRESS)
                {
                    // Only linked pairs are searched, and an entry is never matched with itself
                    // because equal serial numbers are skipped.
                    foreach (DiscoveredInstrumentPairViewModel pair in DiscoveredInstrumentPairs)
                    {
                        if (pair.IsLinked)
                        {
                            if (pair.InstrumentOne != null && pair.InstrumentOne.DeviceInfo.SerialNumber != discoveredInstrument.DeviceInfo.SerialNumber)
                            {
                                if (pair.InstrumentOne.DeviceInfo.NetworkAddress == discoveredInstrument.DeviceInfo.OtherNetworkAddress)
                                {
                                    if (pair.InstrumentOne.DeviceInfo.OtherNetworkAddress == discoveredInstrument.DeviceInfo.NetworkAddress)
                                    {
                                        SetAndAssignRightDevice(pair.InstrumentOne);
                                        // break leaves the foreach entirely, so at most one
                                        // partner is assigned.
                                        break;
                                    }
                                }
                            }

                            if (pair.InstrumentTwo != null && pair.InstrumentTwo.DeviceInfo.SerialNumber != discoveredInstrument.DeviceInfo.SerialNumber)
                            {
                                if (pair.InstrumentTwo.DeviceInfo.NetworkAddress == discoveredInstrument.DeviceInfo.OtherNetworkAddress)
                                {
                                    if (pair.InstrumentTwo.DeviceInfo.OtherNetworkAddress == discoveredInstrument.DeviceInfo.NetworkAddress)
                                    {
                                        SetAndAssignRightDevice(pair.InstrumentTwo);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Sync runs before the slot is set so that a previous right entry is deselected while
            // it still holds RightInstrument, and unassigning it clears that slot before this
            // entry takes it.
            SyncSelectedInstruments(discoveredInstrument);
            AssignRightToConnectionFlow(discoveredInstrument);
        }

        /// <summary>
        /// Deselects other selected entries that conflict with the newly assigned one by executing
        /// SelectInstrumentCommand on them, which toggles each off through ExecuteSelectInstrument.
        /// </summary>
        private void SyncSelectedInstruments(DiscoveredInstrumentViewModel discoveredInstrument)
        {
            if (discoveredInstrument == null)
                return;

            var instrumentPair = GetInstrumentPair(discoveredInstrument);

            // When the entry's own pair is paired and linked, that pair takes both sides, so every
            // selected entry elsewhere conflicts.
            var isInstrumentPairAndSelectedLinked = false;
            if (instrumentPair != null && instrumentPair.Paired && instrumentPair.IsLinked)
            {
                isInstrumentPairAndSelectedLinked = true;
            }

            // Skips the entry's own pair unless that pair is paired but not linked; for a null
            // pair every pair is visited. The entry itself is excluded below by serial number.
            foreach (var pair in DiscoveredInstrumentPairs.Where(p => p != instrumentPair || instrumentPair.Paired && (!instrumentPair.Paired || !instrumentPair.IsLinked)))
            {
                if (pair.InstrumentOne != null && pair.InstrumentOne.IsSelected)
                {
                    if (pair.InstrumentOne.DeviceInfo.SerialNumber != discoveredInstrument.DeviceInfo.SerialNumber)
                    {
                        // An entry conflicts when it is on the same side, or in any case when the
                        // new entry's pair is linked. Example: A is selected right and B is
                        // assigned right, so A is toggled off.
                        if (isInstrumentPairAndSelectedLinked  || pair.InstrumentOne.IsRightSelected == discoveredInstrument.IsRightSelected)
                        {
                            SelectInstrumentCommand.Execute(pair.InstrumentOne);
                        }
                    }
                }

                if (pair.InstrumentTwo != null && pair.InstrumentTwo.IsSelected)
                {
                    if (pair.InstrumentTwo.DeviceInfo.SerialNumber != discoveredInstrument.DeviceInfo.SerialNumber)
                    {
                        if (isInstrumentPairAndSelectedLinked || pair.InstrumentTwo.IsRightSelected == discoveredInstrument.IsRightSelected)
                        {
                            SelectInstrumentCommand.Execute(pair.InstrumentTwo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Puts the partner of a right-assigned entry on the left and selects it.
        /// </summary>
        private void SetAndAssignRightDevice(DiscoveredInstrumentViewModel hi)
        {
            hi.IsRightSelected = false;
            hi.IsSelected = true;
            AssignLeftToConnectionFlow(hi);
        }

        /// <summary>
        /// Left counterpart of AssignRightExecute.
        /// </summary>
        private void AssignLeftExecute(DiscoveredInstrumentViewModel discoveredInstrument)
        {
            if (!discoveredInstrument.IsSelected)
            {
                discoveredInstrument.IsSelected = true;
                RightEarSideSelected = IsRightEarSelected();
                LeftEarSideSelected = IsLeftEarSelected();
            }

            AssignLeft(discoveredInstrument);
        }

        /// <summary>
        /// Mirror of AssignRight: the entry goes left and its mutual partner in a linked pair is
        /// selected for the right.
        /// </summary>
        private void AssignLeft(DiscoveredInstrumentViewModel discoveredInstrument)
        {
            discoveredInstrument.IsRightSelected = false;

            // Same zero-address rule as in AssignRight.
            if (discoveredInstrument.DeviceInfo.NetworkAddress != NULL_NETWORK_ADDRESS)
            {
                if (discoveredInstrument.DeviceInfo.OtherNetworkAddress != NULL_NETWORK_ADDRESS)
                {
                    foreach (DiscoveredInstrumentPairViewModel pair in DiscoveredInstrumentPairs)
                    {
                        if (pair.IsLinked)
                        {
                            if (pair.InstrumentOne != null && pair.InstrumentOne.DeviceInfo.SerialNumber != discoveredInstrument.DeviceInfo.SerialNumber)
                            {
                                if (pair.InstrumentOne.DeviceInfo.NetworkAddress == discoveredInstrument.DeviceInfo.OtherNetworkAddress)
                                {
                                    if (pair.InstrumentOne.DeviceInfo.OtherNetworkAddress == discoveredInstrument.DeviceInfo.NetworkAddress)
                                    {
                                        SetAndAssignLeftDevice(pair.InstrumentOne);
                                        // Leaves the foreach after the first partner found.
                                        break;
                                    }
                                }
                            }

                            if (pair.InstrumentTwo != null && pair.InstrumentTwo.DeviceInfo.SerialNumber != discoveredInstrument.DeviceInfo.SerialNumber)
                            {
                                if (pair.InstrumentTwo.DeviceInfo.NetworkAddress == discoveredInstrument.DeviceInfo.OtherNetworkAddress)
                                {
                                    if (pair.InstrumentTwo.DeviceInfo.OtherNetworkAddress == discoveredInstrument.DeviceInfo.NetworkAddress)
                                    {
                                        SetAndAssignLeftDevice(pair.InstrumentTwo);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Same ordering reason as in AssignRight: conflicting selections are cleared before
            // LeftInstrument is set.
            SyncSelectedInstruments(discoveredInstrument);
            AssignLeftToConnectionFlow(discoveredInstrument);
        }

        /// <summary>
        /// Puts the partner of a left-assigned entry on the right and selects it.
        /// </summary>
        private void SetAndAssignLeftDevice(DiscoveredInstrumentViewModel hi)
        {
            hi.IsRightSelected = true;
            hi.IsSelected = true;
            AssignRightToConnectionFlow(hi);
        }

        /// <summary>
        /// Moves an entry into the left slot, first removing it from the right slot if it was
        /// there, so one serial never holds both sides.
        /// </summary>
        private void AssignLeftToConnectionFlow(DiscoveredInstrumentViewModel discoveredInstrument)
        {

            if (RightInstrument != null && RightInstrument.DeviceInfo.SerialNumber == discoveredInstrument.DeviceInfo.SerialNumber)
            {
                RightInstrument = null;
            }

            LeftInstrument = discoveredInstrument;

            // Re-queried here as well as in the property callback, which does not fire when the
            // same entry is assigned again.
            ContinueCommand.RaiseCanExecuteChanged();
            AssignLeftCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Mirror of AssignLeftToConnectionFlow for the right slot.
        /// </summary>
        private void AssignRightToConnectionFlow(DiscoveredInstrumentViewModel discoveredInstrument)
        {
            if (LeftInstrument != null && LeftInstrument.DeviceInfo.SerialNumber == discoveredInstrument.DeviceInfo.SerialNumber)
            {
                LeftInstrument = null;
            }

            RightInstrument = discoveredInstrument;

            ContinueCommand.RaiseCanExecuteChanged();
            AssignRightCommand.RaiseCanExecuteChanged();
        }

        #endregion

        #region Device Detection

        /// <summary>
        /// Subscribes to detection events, then asks the device manager to search, passing the
        /// assigned devices that have a serial number and the session's connected side.
        /// </summary>
        private void DetectDevices()
        {
            AttachListeners();
            // The side comes from the session.
            EarSide connectedSide = _Session.GetConnectedSide();

            List<DetectedDeviceInformation> devicesToDetect = new List<DetectedDeviceInformation>();
            // Only assigned entries with a non-empty serial number are passed as devices to
            // detect; the list may be empty.
            if (RightDeviceInfo != null)
            {
                if (!string.IsNullOrEmpty(RightDeviceInfo.Value.SerialNumber))
                {
                    devicesToDetect.Add(RightDeviceInfo.Value);
                }
            }

            if (LeftDeviceInfo != null)
            {
                if (!string.IsNullOrEmpty(LeftDeviceInfo.Value.SerialNumber))
                {
                    devicesToDetect.Add(LeftDeviceInfo.Value);
                }
            }
            // IsDiscovering is raised after the call returns, so DetectAsync is expected to return
            // while the search continues in the background.
            StateMachine.FrameworkController.DeviceManager.DetectAsync(devicesToDetect, WIRELESS_DISC_TIME, connectedSide, true);
            IsDiscovering = true;
        }

        /// <summary>
        /// Drops the subscriptions, stops the search outside initialization, adds a placeholder
        /// pair when the list is empty and resets the search flags.
        /// </summary>
        private void StopDetectingDevices()
        {
            DetachListeners();
            if (!_Initializing)
            {
                StateMachine.FrameworkController.DeviceManager.StopDetect();
            }

            // The empty placeholder pair lets the list show a row for "nothing found";
            // DeviceManager_DeviceDetected removes it on the next product.
            if (DiscoveredInstrumentPairs.Count() == 0)
            {
                DiscoveredInstrumentPairs.Add(new DiscoveredInstrumentPairViewModel { InstrumentOne = null, InstrumentTwo = null });
            }

            IsDiscovering = false;
            ShowSpinSearch = false;
            // True only when no pair holds an instrument, the placeholder included.
            RefreshOnNoDiscoveredHi = DiscoveredInstrumentPairs.Count(p => p.InstrumentOne != null || p.InstrumentTwo != null) == 0;
        }

        /// <summary>
        /// Detaching first means repeated calls never subscribe a handler twice.
        /// </summary>
        private void AttachListeners()
        {
            DetachListeners();
            StateMachine.FrameworkController.DeviceManager.DeviceDetected += DeviceManager_DeviceDetected;
            StateMachine.FrameworkController.DeviceManager.DetectProcessCompleted += DeviceManager_DetectProcessCompleted;
        }

        /// <summary>
        /// Removing a handler that is not subscribed has no effect, so this is safe to call at any
        /// time.
        /// </summary>
        private void DetachListeners()
        {
            StateMachine.FrameworkController.DeviceManager.DeviceDetected -= DeviceManager_DeviceDetected;
            StateMachine.FrameworkController.DeviceManager.DetectProcessCompleted -= DeviceManager_DetectProcessCompleted;
        }

        /// <summary>
        /// Re-queries the commands whose state depends on the chosen entry, then asks WPF to
        /// re-query every command.
        /// </summary>
        private void UpdateInstrumentSpecificCommands()
        {
            AssignRightCommand.RaiseCanExecuteChanged();
            AssignLeftCommand.RaiseCanExecuteChanged();
            BeepCommand.RaiseCanExecuteChanged();
            CloseDiscoveryInfoPopupCommand.RaiseCanExecuteChanged();
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Handles one detected device: devices with no matching product are ignored, and a new
        /// serial number becomes an entry that is paired, listed and possibly preselected.
        /// </summary>
        private void DeviceManager_DeviceDetected(DetectedDeviceInformation deviceInfo)
        {
            Product product = Product.GetProductByDeviceName(deviceInfo, true);
            if (product != null)
            {
                // A product was found, so the empty-result state ends.
                RefreshOnNoDiscoveredHi = false;

                // Any placeholder pair is removed by clearing the whole collection, which only
                // ever holds the placeholder at that moment.
                if (DiscoveredInstrumentPairs.Count(d => d.InstrumentOne == null && d.InstrumentTwo == null) > 0)
                {
                    DiscoveredInstrumentPairs.Clear();
                }

                // A serial number already listed is ignored, so repeated detection events do not
                // duplicate entries.
                if (DiscoveredInstruments.Count(d => d.DeviceInfo.SerialNumber == deviceInfo.SerialNumber) == 0)
                {
                    DiscoveredInstrumentViewModel discoveredInstrument = InitializeInstrument(ref deviceInfo, product);

                    // Pairing runs before listing; it either fills a free slot in an existing pair
                    // or adds a new single pair.
                    TryToPairTheInstrument(discoveredInstrument);

                    if (!DiscoveredInstruments.Contains(discoveredInstrument))
                    {
                        DiscoveredInstruments.Add(discoveredInstrument);
                    }

                    UpdateInstrumentSpecificCommands();

                    //This for when the user started the program from a click once application and wants the HI or HIs finished programmed
                    if (deviceInfo.SerialNumber == _LeftPreSelectedSerialNumber)
                    {
                        // Selection runs before the assignment so the entry is toggled on through
                        // the normal path, after which AssignLeft fixes its side.
                        ExecuteSelectInstrument(discoveredInstrument);
                        AssignLeft(discoveredInstrument);
                    }
                    else if (deviceInfo.SerialNumber == _RightPreSelectedSerialNumber)
                    {
                        ExecuteSelectInstrument(discoveredInstrument);
                        AssignRight(discoveredInstrument);
                    }
                }
            }
            // Only the first listed entry starts a spin period; later detections do not restart
            // it. This check also runs for devices with no product.
            if (DiscoveredInstruments.Count == 1)
                StartSpinTimer(SHOW_SPIN_DELAY);
        }

        /// <summary>
        /// A found instrument's entry: it may beep once
        /// the beep delay has passed, its side comes from its binaural pairing, and it counts as
        /// the session's when the session's product on a side has its serial number.
        /// </summary>
        private DiscoveredInstrumentViewModel InitializeInstrument(ref DetectedDeviceInformation deviceInfo, Product product)
        {
            // A null result leaves the side undecided, and SetUnPairedInstrument picks one when
            // the entry is selected.
            bool? isRightSelected = EvaluateIsRightSelected(deviceInfo);
            string serialNumber = deviceInfo.SerialNumber;
            var instrument = new DiscoveredInstrumentViewModel
            {
                DeviceInfo = deviceInfo,
                Product = product,
                CanBeep = false,
                CanSelect = true,
                IsRightSelected = isRightSelected,
                IsSavedToSession = (_Session.ActiveProductRight != null && _Session.ActiveProductRight.SerialNumber == serialNumber) ||
                                   (_Session.ActiveProductLeft != null && _Session.ActiveProductLeft.SerialNumber == serialNumber)
            };
            instrument.StartBeepTimer(_BeepDelay);
            return instrument;
        }

        /// <summary>
        /// Null when the device is unassigned or carries neither a modification date nor a partner
        /// address; otherwise true only for a right-paired device while the session's right product
        /// is absent or disconnected. Example: Right state, partner address set and right product
        /// connected gives false.
        /// </summary>
        private bool? EvaluateIsRightSelected(DetectedDeviceInformation deviceInfo)
        {
            bool? result = null;

            if (deviceInfo.NetworkPairedState != PairedState.Unassigned && (deviceInfo.DateModified.DateTime != DateTime.MinValue || deviceInfo.OtherNetworkAddress != 0))
            {
                result = deviceInfo.NetworkPairedState == PairedState.Right &&
                         (_Session.ActiveProductRight == null || !_Session.ActiveProductRight.IsConnected);
            }
            return result;
        }

        /// <summary>
        /// Offers the entry to each pair with an empty slot; the first pair that accepts it ends
        /// the loop. If none accepts it, the entry starts a new unpaired, unlinked pair.
        /// </summary>
        private void TryToPairTheInstrument(DiscoveredInstrumentViewModel instrument)
        {
            var findAPair = true;
            foreach (var pair in DiscoveredInstrumentPairs)
            {
                if (pair.InstrumentOne == null || pair.InstrumentTwo == null)
                {
                    findAPair = FindAPair(instrument, pair);
                    if (!findAPair)
                        break;
                }
            }

            if (findAPair)
            {
                DiscoveredInstrumentPairs.Add(new DiscoveredInstrumentPairViewModel
                                              {
                                                  InstrumentOne = instrument,
                                                  InstrumentTwo = null,
                                                  Paired = false,
                                                  IsLinked = false
                                              });
            }

            // A new collection is assigned so bindings see the reorder; paired pairs come first,
            // and OrderByDescending is stable, so order within each group is kept.
            DiscoveredInstrumentPairs = new ObservableCollection<DiscoveredInstrumentPairViewModel>(DiscoveredInstrumentPairs.OrderByDescending(p => p.Paired).ToList());
        }

        /// <summary>
        /// Returns false when the new entry was placed into the pair, and true when it still needs
        /// a pair of its own. A match needs the existing entry to be pair-assigned and the two
        /// address pairs to point at each other.
        /// </summary>
        private static Boolean FindAPair(DiscoveredInstrumentViewModel newInstrument, DiscoveredInstrumentPairViewModel discoveredInstrumentPair)
        {
            Boolean findAPair = true;
            if (discoveredInstrumentPair.InstrumentOne.DeviceInfo.NetworkPairedState != PairedState.Unassigned && newInstrument != null)
            {
                if (discoveredInstrumentPair.InstrumentOne.DeviceInfo.NetworkAddress == newInstrument.DeviceInfo.OtherNetworkAddress)
                {
                    if (discoveredInstrumentPair.InstrumentOne.DeviceInfo.OtherNetworkAddress == newInstrument.DeviceInfo.NetworkAddress)
                    {
                        // A right-assigned existing entry moves to InstrumentTwo and the new entry
                        // takes InstrumentOne, so the right entry ends in InstrumentTwo.
                        if (discoveredInstrumentPair.InstrumentOne.DeviceInfo.NetworkPairedState == PairedState.Right)
                        {
                            discoveredInstrumentPair.InstrumentTwo = discoveredInstrumentPair.InstrumentOne;
                            discoveredInstrumentPair.InstrumentTwo.IsRightSelected = true;
                            discoveredInstrumentPair.InstrumentOne = newInstrument;
                        }
                        else if (discoveredInstrumentPair.InstrumentOne.DeviceInfo.NetworkPairedState == PairedState.Left)
                        {
                            // A left-assigned existing entry stays in InstrumentOne and the new
                            // entry fills InstrumentTwo, marked right.
                            discoveredInstrumentPair.InstrumentTwo = newInstrument;
                            discoveredInstrumentPair.InstrumentTwo.IsRightSelected = true;
                        }

                        // Matched pairs start linked, so the two entries are assigned together
                        // until the user unlinks them.
                        discoveredInstrumentPair.Paired = true;
                        discoveredInstrumentPair.IsLinked = true;
                        findAPair = false;
                    }
                }
            }
            return findAPair;
        }

        /// <summary>
        /// Drops the subscriptions on completion; the flags and placeholder are reset only if the
        /// search was not stopped before.
        /// </summary>
        private void DeviceManager_DetectProcessCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            DetachListeners();
            if (IsDiscovering)
            {
                IsDiscovering = false;
                ShowSpinSearch = false;
                RefreshOnNoDiscoveredHi = false;

                if (DiscoveredInstrumentPairs.Count() == 0)
                {
                    DiscoveredInstrumentPairs.Add(new DiscoveredInstrumentPairViewModel { InstrumentOne = null, InstrumentTwo = null });
                }
            }
        }

        /// <summary>
        /// Shows the spinner for spinTime seconds using a new one-shot timer on each call;
        /// overlapping calls run separate timers.
        /// </summary>
        private void StartSpinTimer(Int32 spinTime)
        {
            if (RefreshOnNoDiscoveredHi)
                return;

            DispatcherTimer dt = new DispatcherTimer();
            dt.Tick += OnSpinTimerExpired;
            // Arguments are days, hours, minutes and seconds, so spinTime is taken as seconds.
            dt.Interval = new TimeSpan(0, 0, 0, spinTime);
            dt.Start();
            ShowSpinSearch = true;
        }

        /// <summary>
        /// Unsubscribes and stops the timer that fired, which makes each timer one-shot, then hides
        /// the spinner and clears the empty-result flag.
        /// </summary>
        private void OnSpinTimerExpired(object sender, EventArgs e)
        {
            if (!(sender is DispatcherTimer dt))
                return;

            dt.Tick -= OnSpinTimerExpired;
            dt.Stop();
            ShowSpinSearch = false;
            RefreshOnNoDiscoveredHi = false;
        }

        #endregion

        #region Key Bindings

        /// <summary>
        /// Enter runs Continue and Escape runs Back; each call builds new bindings.
        /// </summary>
        public List<KeyBinding> GetKeyBindings()
        {
            return new List<KeyBinding> 
            {
                new KeyBinding(ContinueCommand, Key.Return, ModifierKeys.None),
                new KeyBinding(BackCommand, Key.Escape, ModifierKeys.None) 
            };
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Hides the base Dispose with new, so only calls made through this type detach the
        /// detection handlers before the base cleanup.
        /// </summary>
        public new void Dispose()
        {
            DetachListeners();
            base.Dispose();
        }

        #endregion

        #region String IDs

        /// <summary>
        /// String service IDs registered through AddStrings at runtime and looked up with GetString
        /// for the tooltips.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public static readonly String InstructionalTextInstruments = "7611";
            public static readonly String Find = "7612";
            public static readonly String FindInformation = "7613";
            public static readonly String Refresh = "8889";
            public static readonly String StopInformation = "7615";
            public static readonly String Continue = "7616";
            public static readonly String Back = "7617";
            public static readonly String Right = "7618";
            public static readonly String Left = "7619";
            public static readonly String RightInstrument = "7620";
            public static readonly String LeftInstrument = "7621";
            public static readonly String AssignTo = "7622";
            public static readonly String Unassign = "7623";
            public static readonly String Instrument = "7624";
            public static readonly String Family = "7625";
            public static readonly String Model = "7626";
            public static readonly String Beep = "7627";
            public static readonly String SerialNumber = "7628";
            public static readonly String SerialNumberColon = "7631";
            public static readonly String Assignment = "7629";
            public static readonly String FoundInstruments = "7630";
            public static readonly String SerialNumberShort = "7632";
            public static readonly String FamilyNameShort = "7633";
            public static readonly String ProductNameShort = "7634";
            public static readonly String ConfigNameShort = "7635";
            public static readonly String DiscoveredInstruments = "8886";
            public static readonly String InstrumentsDiscovered = "8887";
            public static readonly String Close = "8888";
            public static readonly String NoInstrumentsDiscovered = "8896";
            public static readonly String EnsureYourHearingAidsHaveBatteries = "8897";
            public static readonly String R = "5933";
            public static readonly String L = "5934";
            public static readonly String UnpairDevices = "8965";
            public static readonly String PairDevices = "8966";
            public static readonly String SelectDevice = "8967";
            public static readonly String FitLinx3D = "9790";
            public static readonly String FitLinx3DNotes = "9791";
        }

        /// <summary>
        /// Pairs of a name and the text shown in the designer; InitializeDesignFields uses the text
        /// of the short labels.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<String, ObjectName> InstructionalTextInstruments = new Tuple<String, ObjectName>("InstructionalTextInstruments", new ObjectName(-1, "Instrument must be in discovery mode before they can be found by the software. Place the instruments in discovery mode by opening and closing the battery door, with the battery inserted"));
            public static readonly Tuple<String, ObjectName> Find = new Tuple<String, ObjectName>("Find", new ObjectName(-1, "Find"));
            public static readonly Tuple<String, ObjectName> FindInformation = new Tuple<String, ObjectName>("FindInformation", new ObjectName(-1, "Find Instrument(s)"));
            public static readonly Tuple<String, ObjectName> Refresh = new Tuple<String, ObjectName>("Refresh", new ObjectName(-1, "Refresh"));
            public static readonly Tuple<String, ObjectName> StopInformation = new Tuple<String, ObjectName>("StopInformation", new ObjectName(-1, "Searching for hearing instrument(s)..."));
            public static readonly Tuple<String, ObjectName> Continue = new Tuple<String, ObjectName>("Continue", new ObjectName(-1, "Continue"));
            public static readonly Tuple<String, ObjectName> Back = new Tuple<String, ObjectName>("Back", new ObjectName(-1, "Back"));
            public static readonly Tuple<String, ObjectName> Right = new Tuple<String, ObjectName>("Right", new ObjectName(-1, "Right"));
            public static readonly Tuple<String, ObjectName> Left = new Tuple<String, ObjectName>("Left", new ObjectName(-1, "Left"));
            public static readonly Tuple<String, ObjectName> RightInstrument = new Tuple<String, ObjectName>("RightInstrument", new ObjectName(-1, "Right Instrument"));
            public static readonly Tuple<String, ObjectName> LeftInstrument = new Tuple<String, ObjectName>("LeftInstrument", new ObjectName(-1, "Left Instrument"));
            public static readonly Tuple<String, ObjectName> AssignTo = new Tuple<String, ObjectName>("AssignTo", new ObjectName(-1, "Assign To"));
            public static readonly Tuple<String, ObjectName> Unassign = new Tuple<String, ObjectName>("Unassign", new ObjectName(-1, "Unassign"));
            public static readonly Tuple<String, ObjectName> Instrument = new Tuple<String, ObjectName>("Instrument", new ObjectName(-1, "Instrument"));
            public static readonly Tuple<String, ObjectName> Family = new Tuple<String, ObjectName>("Family", new ObjectName(-1, "Family:"));
            public static readonly Tuple<String, ObjectName> Model = new Tuple<String, ObjectName>("Model", new ObjectName(-1, "Model:"));
            public static readonly Tuple<String, ObjectName> Beep = new Tuple<String, ObjectName>("Beep", new ObjectName(-1, "Beep"));
            public static readonly Tuple<String, ObjectName> SerialNumber = new Tuple<String, ObjectName>("SerialNumber", new ObjectName(-1, "Serial Number"));
            public static readonly Tuple<String, ObjectName> SerialNumberColon = new Tuple<String, ObjectName>("SerialNumberColon", new ObjectName(-1, "Serial Number:"));
            public static readonly Tuple<String, ObjectName> Assignment = new Tuple<String, ObjectName>("Assignment", new ObjectName(-1, "Assignment"));
            public static readonly Tuple<String, ObjectName> FoundInstruments = new Tuple<String, ObjectName>("FoundInstruments", new ObjectName(-1, "Found Instruments"));
            public static readonly Tuple<String, ObjectName> SerialNumberShort = new Tuple<String, ObjectName>("SerialNumberShort", new ObjectName(-1, "SN:"));
            public static readonly Tuple<String, ObjectName> FamilyNameShort = new Tuple<String, ObjectName>("FamilyNameShort", new ObjectName(-1, "FN:"));
            public static readonly Tuple<String, ObjectName> ProductNameShort = new Tuple<String, ObjectName>("ProductNameShort", new ObjectName(-1, "PN:"));
            public static readonly Tuple<String, ObjectName> ConfigNameShort = new Tuple<String, ObjectName>("ConfigNameShort", new ObjectName(-1, "CN:"));
            public static readonly Tuple<String, ObjectName> DiscoveredInstruments = new Tuple<String, ObjectName>("DiscoveredInstruments", new ObjectName(-1, "Discovered Instruments"));
            public static readonly Tuple<String, ObjectName> InstrumentsDiscovered = new Tuple<String, ObjectName>("InstrumentsDiscovered", new ObjectName(-1, "Instruments Discovered:"));
            public static readonly Tuple<String, ObjectName> Close = new Tuple<String, ObjectName>("Close", new ObjectName(-1, "Close"));
            public static readonly Tuple<String, ObjectName> R = new Tuple<String, ObjectName>("R", new ObjectName(-1, "R"));
            public static readonly Tuple<String, ObjectName> L = new Tuple<String, ObjectName>("L", new ObjectName(-1, "L"));
            public static readonly Tuple<String, ObjectName> UnpairDevices = new Tuple<String, ObjectName>("UnpairDevices", new ObjectName(-1, "Click to Unpair Devices"));
            public static readonly Tuple<String, ObjectName> PairDevices = new Tuple<String, ObjectName>("PairDevices", new ObjectName(-1, "Click to Pair Devices"));
            public static readonly Tuple<String, ObjectName> SelectDevice = new Tuple<String, ObjectName>("SelectDevice", new ObjectName(-1, "Click to Select Device"));
            public static readonly Tuple<String, ObjectName> FitLinx3D = new Tuple<String, ObjectName>("FitLinx3D", new ObjectName(-1, "Fit LINX 3D"));
            public static readonly Tuple<String, ObjectName> FitLinx3DNotes = new Tuple<String, ObjectName>("FitLinx3DNotes", new ObjectName(-1, "Talrelio cannot connect or fit LINX 3D products. Click 'Fit LINX 3D' if this is the device you wish to connect."));
        }

        #endregion
    }
}
