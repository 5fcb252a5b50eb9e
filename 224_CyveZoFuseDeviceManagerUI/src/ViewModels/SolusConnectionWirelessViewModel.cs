/*
 * Runs a wireless instrument discovery screen. It asks the device manager to detect instruments
 * for a fixed time, lists newly found instruments whose product is known, and lets the user assign
 * at most one instrument to the right side and one to the left before continuing or going back
 * through the connection state machine. Construction creates the commands first, then fills
 * design-time samples or, at run time, loads strings, resets state and reads the beep delay
 * preference. ResetViewModel pre-assigns instruments already tied to the session's active
 * products. Detection events are subscribed when detection starts and removed on stop, completion
 * or Dispose, while property callbacks and command handlers re-raise CanExecuteChanged so buttons
 * follow the current selection and assignments.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.DeviceManager.UI.Models;
using CyveZo.Fuse.DeviceManager.UI.Common;
using System.Windows.Input;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine;
using System.Collections.Generic;
using CyveZo.Fuse.UI.CustomControls;
using CyveZo.Fuse.Domain;
using System.Windows;

namespace CyveZo.Fuse.DeviceManager.UI.ViewModels
{
    /// <summary>
    /// The view model class for <see cref="SolusConnectionWirelessView"/>.
    /// </summary>
    public class SolusConnectionWirelessViewModel : ConnectionBaseViewModel
    {
        #region Internal Classes

        /// <summary>
        /// Identifiers registered through AddStrings when the view model runs outside the designer;
        /// each field name matches a field of DesignTimeStringIDs, so views can bind to the same
        /// key in either mode.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public static readonly string InstructionalTextInstruments = "7611";
            public static readonly string Find = "7612";
            public static readonly string FindInformation = "7613";
            public static readonly string Stop = "7614";
            public static readonly string StopInformation = "7615";
            public static readonly string Continue = "7616";
            public static readonly string Back = "7617";
            public static readonly string Right = "7618";
            public static readonly string Left = "7619";
            public static readonly string RightInstrument = "7620";
            public static readonly string LeftInstrument = "7621";
            public static readonly string AssignTo = "7622";
            public static readonly string Unassign = "7623";
            public static readonly string Instrument = "7624";
            public static readonly string Family = "7625";
            public static readonly string Model = "7626";
            public static readonly string Beep = "7627";
            public static readonly string SerialNumber = "7628";
            public static readonly string SerialNumberColon = "7631";
            public static readonly string Assignment = "7629";
            public static readonly string FoundInstruments = "7630";
            public static readonly string SerialNumberShort = "7632";
            public static readonly string FamilyNameShort = "7633";
            public static readonly string ProductNameShort = "7634";
            public static readonly string ConfigNameShort = "7635";            
        }

        
        /// <summary>
        /// Literal text used in the designer in place of looked-up strings, keyed by the same names
        /// as RunTimeStringIDs; InitializeDesignFields also reads the short labels directly to
        /// build sample rows.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> InstructionalTextInstruments = new Tuple<string, ObjectName>("InstructionalTextInstruments", new ObjectName(-1, "Instrument must be in discovery mode before they can be found by the software. Place the instruments in discovery mode by opening and closing the battery door, with the battery inserted"));
            public static readonly Tuple<string, ObjectName> Find = new Tuple<string, ObjectName>("Find", new ObjectName(-1, "Find"));
            public static readonly Tuple<string, ObjectName> FindInformation = new Tuple<string, ObjectName>("FindInformation", new ObjectName(-1, "Find Instrument(s)"));
            public static readonly Tuple<string, ObjectName> Stop = new Tuple<string, ObjectName>("Stop", new ObjectName(-1, "Stop"));
            public static readonly Tuple<string, ObjectName> StopInformation = new Tuple<string, ObjectName>("StopInformation", new ObjectName(-1, "Searching for hearing instrument(s)..."));
            public static readonly Tuple<string, ObjectName> Continue = new Tuple<string, ObjectName>("Continue", new ObjectName(-1, "Continue"));
            public static readonly Tuple<string, ObjectName> Back = new Tuple<string, ObjectName>("Back", new ObjectName(-1, "Back"));
            public static readonly Tuple<string, ObjectName> Right = new Tuple<string, ObjectName>("Right", new ObjectName(-1, "Right"));
            public static readonly Tuple<string, ObjectName> Left = new Tuple<string, ObjectName>("Left", new ObjectName(-1, "Left"));
            public static readonly Tuple<string, ObjectName> RightInstrument = new Tuple<string, ObjectName>("RightInstrument", new ObjectName(-1, "Right Instrument"));
            public static readonly Tuple<string, ObjectName> LeftInstrument = new Tuple<string, ObjectName>("LeftInstrument", new ObjectName(-1, "Left Instrument"));
            public static readonly Tuple<string, ObjectName> AssignTo = new Tuple<string, ObjectName>("AssignTo", new ObjectName(-1, "Assign To"));
            public static readonly Tuple<string, ObjectName> Unassign = new Tuple<string, ObjectName>("Unassign", new ObjectName(-1, "Unassign"));
            public static readonly Tuple<string, ObjectName> Instrument = new Tuple<string, ObjectName>("Instrument", new ObjectName(-1, "Instrument"));
            public static readonly Tuple<string, ObjectName> Family = new Tuple<string, ObjectName>("Family", new ObjectName(-1, "Family:"));
            public static readonly Tuple<string, ObjectName> Model = new Tuple<string, ObjectName>("Model", new ObjectName(-1, "Model:"));
            public static readonly Tuple<string, ObjectName> Beep = new Tuple<string, ObjectName>("Beep", new ObjectName(-1, "Beep"));
            public static readonly Tuple<string, ObjectName> SerialNumber = new Tuple<string, ObjectName>("SerialNumber", new ObjectName(-1, "Serial Number"));
            public static readonly Tuple<string, ObjectName> SerialNumberColon = new Tuple<string, ObjectName>("SerialNumberColon", new ObjectName(-1, "Serial Number:"));
            public static readonly Tuple<string, ObjectName> Assignment = new Tuple<string, ObjectName>("Assignment", new ObjectName(-1, "Assignment"));
            public static readonly Tuple<string, ObjectName> FoundInstruments = new Tuple<string, ObjectName>("FoundInstruments", new ObjectName(-1, "Found Instruments"));
            public static readonly Tuple<string, ObjectName> SerialNumberShort = new Tuple<string, ObjectName>("SerialNumberShort", new ObjectName(-1, "SN:"));
            public static readonly Tuple<string, ObjectName> FamilyNameShort = new Tuple<string, ObjectName>("FamilyNameShort", new ObjectName(-1, "FN:"));
            public static readonly Tuple<string, ObjectName> ProductNameShort = new Tuple<string, ObjectName>("ProductNameShort", new ObjectName(-1, "PN:"));
            public static readonly Tuple<string, ObjectName> ConfigNameShort = new Tuple<string, ObjectName>("ConfigNameShort", new ObjectName(-1, "CN:"));
        }
        
        #endregion


        #region Fields

        private const int NULL_SERIAL_NUMBER = 0;

        private const int NULL_NETWORK_ADDRESS = 0;

        /// <summary>
        /// Fallback for _BeepDelay when the session has no numeric BeepDelay preference.
        /// </summary>
        private const int DEFAULT_BEEP_DELAY = 5; // seconds

        /// <summary>
        /// Detection duration passed to DetectAsync; when it runs out, DetectProcessCompleted
        /// clears IsDiscovering.
        /// </summary>
        private const int WIRELESS_DISC_TIME = 120; // seconds

        /// <summary>
        /// Supplies the comm device preference, active products per ear, the connected side and
        /// preferences; it is null only on the parameterless design path.
        /// </summary>
        private readonly ISession _Session;

        /// <summary>
        /// Delay handed to each newly detected instrument's StartBeepTimer, taken from the
        /// BeepDelay preference or DEFAULT_BEEP_DELAY.
        /// </summary>
        private int _BeepDelay;

        /// <summary>
        /// True only while InitializeRunTimeFields runs ResetViewModel, so a StopDetectingDevices
        /// triggered by both sides being pre-assigned skips calling StopDetect on the device
        /// manager.
        /// </summary>
        private bool _Initializing;

        #endregion


        #region Properties

        /// <summary>
        /// True while detection runs; DetectDevices sets it and stop or completion clears it, and
        /// ExecuteFindStop reads it to decide whether the shared button finds or stops.
        /// </summary>
        public bool IsDiscovering
        {
            get { return (bool)GetValue(IsDiscoveringProperty); }
            set { SetValue(IsDiscoveringProperty, value); }
        }
        public static readonly DependencyProperty IsDiscoveringProperty =
            DependencyProperty.Register("IsDiscovering", typeof(bool),
                typeof(SolusConnectionWirelessViewModel));


        /// <summary>
        /// Instruments found and not currently assigned to a side; assigning removes an entry and
        /// unassigning adds it back, and ResetViewModel replaces the whole collection.
        /// </summary>
        public ObservableCollection<DiscoveredInstrument> DiscoveredInstruments
        {
            get { return (ObservableCollection<DiscoveredInstrument>)GetValue(DiscoveredInstrumentsProperty); }
            set { SetValue(DiscoveredInstrumentsProperty, value); }
        }
        public static readonly DependencyProperty DiscoveredInstrumentsProperty =
            DependencyProperty.Register("DiscoveredInstruments", typeof(ObservableCollection<DiscoveredInstrument>),
                typeof(SolusConnectionWirelessViewModel));


        public DiscoveredInstrument SelectedInstrument
        {
            get { return (DiscoveredInstrument)GetValue(SelectedInstrumentProperty); }
            set { SetValue(SelectedInstrumentProperty, value); }
        }
        public static readonly DependencyProperty SelectedInstrumentProperty =
            DependencyProperty.Register("SelectedInstrument", typeof(DiscoveredInstrument),
                typeof(SolusConnectionWirelessViewModel), new PropertyMetadata(OnSelectedInstrumentChanged));
        /// <summary>
        /// A new selection changes what Assign, Beep and the popup command allow, so all of them
        /// are re-queried.
        /// </summary>
        private static void OnSelectedInstrumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d != null && d is SolusConnectionWirelessViewModel)
            {
                ((SolusConnectionWirelessViewModel)d).UpdateInstrumentSpecificCommands();
            }
        }


        /// <summary>
        /// Instrument assigned to the right ear, or null; assigning it also removes it from
        /// DiscoveredInstruments.
        /// </summary>
        public DiscoveredInstrument RightInstrument
        {
            get { return (DiscoveredInstrument)GetValue(RightInstrumentProperty); }
            set { SetValue(RightInstrumentProperty, value); }
        }
        public static readonly DependencyProperty RightInstrumentProperty =
            DependencyProperty.Register("RightInstrument", typeof(DiscoveredInstrument),
                typeof(SolusConnectionWirelessViewModel), new PropertyMetadata(OnRightInstrumentChanged));
        /// <summary>
        /// Continue is enabled while either side holds an instrument, so both it and right-side
        /// unassign depend on this value.
        /// </summary>
        private static void OnRightInstrumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d != null && d is SolusConnectionWirelessViewModel)
            {
                SolusConnectionWirelessViewModel viewModel = (SolusConnectionWirelessViewModel)d;
                viewModel.UnassignRightCommand.RaiseCanExecuteChanged();
                viewModel.ContinueCommand.RaiseCanExecuteChanged();
            }
        }


        /// <summary>
        /// Instrument assigned to the left ear, or null; mirrors RightInstrument.
        /// </summary>
        public DiscoveredInstrument LeftInstrument
        {
            get { return (DiscoveredInstrument)GetValue(LeftInstrumentProperty); }
            set { SetValue(LeftInstrumentProperty, value); }
        }
        public static readonly DependencyProperty LeftInstrumentProperty =
            DependencyProperty.Register("LeftInstrument", typeof(DiscoveredInstrument),
                typeof(SolusConnectionWirelessViewModel), new PropertyMetadata(OnLeftInstrumentChanged));
        /// <summary>
        /// Same re-query as the right side, for the left-side unassign command and Continue.
        /// </summary>
        private static void OnLeftInstrumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d != null && d is SolusConnectionWirelessViewModel)
            {
                SolusConnectionWirelessViewModel viewModel = (SolusConnectionWirelessViewModel)d;
                viewModel.UnassignLeftCommand.RaiseCanExecuteChanged();
                viewModel.ContinueCommand.RaiseCanExecuteChanged();
            }
        }


        /// <summary>
        /// Set by ResetViewModel from the session's comm device preference; Beep, Assign and
        /// Unassign all return false while it is false.
        /// </summary>
        public bool CommIsWireless
        {
            get { return (bool)GetValue(CommIsWirelessProperty); }
            set { SetValue(CommIsWirelessProperty, value); }
        }
        public static readonly DependencyProperty CommIsWirelessProperty =
            DependencyProperty.Register("CommIsWireless", typeof(bool),
                typeof(SolusConnectionWirelessViewModel),
                new FrameworkPropertyMetadata(false));


        #region DelegateCommands
        
		
		/// <summary>
		/// One button both starts and stops detection, chosen by IsDiscovering.
		/// </summary>
		public DelegateCommand FindStopCommand { get; private set; }
		public DelegateCommand BackCommand { get; private set; }
		public DelegateCommand ContinueCommand { get; private set; }
		public DelegateCommand UnassignRightCommand { get; private set; }
		public DelegateCommand UnassignLeftCommand { get; private set; }
		/// <summary>
		/// These three take the instrument of the row they are invoked from as the command
		/// parameter.
		/// </summary>
		public DelegateCommand<DiscoveredInstrument> BeepCommand { get; private set; }
		public DelegateCommand<DiscoveredInstrument> AssignRightCommand { get; private set; }
		public DelegateCommand<DiscoveredInstrument> AssignLeftCommand { get; private set; }
		/// <summary>
		/// Takes the popup itself as parameter so the command can close it.
		/// </summary>
		public DelegateCommand<InfoPopup> CloseDiscoveryInfoPopupCommand { get; private set; }
        
        #endregion


        /// <summary>
        /// Null while no right instrument is assigned; DetectDevices uses it and LeftDeviceInfo to
        /// decide whether earlier detections may be cleared.
        /// </summary>
        public DetectedDeviceInformation? RightDeviceInfo
        {
            get
            {
                if (RightInstrument == null)
                    return null;
                return RightInstrument.DeviceInfo;
            }
        }

        public DetectedDeviceInformation? LeftDeviceInfo
        {
            get
            {
                if (LeftInstrument == null)
                    return null;
                return LeftInstrument.DeviceInfo;
            }
        }

        #endregion


        #region Constructors and Destructors

        /// <summary>
        /// Chains to the main constructor with null dependencies, leaving IsInDesignMode to choose
        /// the design-time setup.
        /// </summary>
        public SolusConnectionWirelessViewModel()
            : this(null, null, null)
        {
        }


        /// <summary>
        /// Passed to DetectAsync as its last argument; ResetViewModel sets it true, and it becomes
        /// false once any side is assigned, through UpdateIsDiscoveringBasedOnInstrumentSelection
        /// or DetectDevices.
        /// </summary>
        private bool _ClearDevices = true;

        /// <summary>
        /// Commands must exist before either initializer runs, because the assignments and property
        /// callbacks during setup call RaiseCanExecuteChanged on them.
        /// </summary>
        public SolusConnectionWirelessViewModel(ISession session, IStringServiceManager stringService, StateMachine connectionStateMachine)
            : base(stringService, connectionStateMachine)
        {
            _Session = session;

            InitializeCommands();
            if (IsInDesignMode)
                InitializeDesignFields();
            else
                InitializeRunTimeFields();
        }

        private void InitializeRunTimeFields()
        {
            // Strings are registered before ResetViewModel so bound text is available once state
            // is built.
            AddStrings(typeof(RunTimeStringIDs));
            // The flag brackets only the reset, where pre-assignment of both sides can call
            // StopDetectingDevices before any detection was started.
            _Initializing = true;
            ResetViewModel();
            _Initializing = false;

            // The beep delay is read after the reset; instruments pre-assigned there are built
            // directly and never get StartBeepTimer.
            GetBeepDelayProperty();
        }
        private void InitializeDesignFields()
        {
            AddStrings(typeof(DesignTimeStringIDs));
            IsDiscovering = true;
            DiscoveredInstruments = new ObservableCollection<DiscoveredInstrument>();
            CommIsWireless = true;

            // One sample row per PairedState value; casting the index i gives each row the paired
            // state numbered i.
            int total = Enum.GetValues(typeof(PairedState)).Length;
            for (int i = 0; i < total; i++)
            {
                DiscoveredInstrument instrument = new DiscoveredInstrument();
                DetectedDeviceInformation detectedDeviceInformation = new DetectedDeviceInformation();
                // Sample text is the short label plus the index, for example the short serial
                // label followed by " 2" for the third row.
                detectedDeviceInformation.SerialNumber = DesignTimeStringIDs.SerialNumberShort.Item2 + " " + i;
                detectedDeviceInformation.NetworkPairedState = (PairedState)i;
                instrument.DeviceInfo = detectedDeviceInformation;

                DomainSupport.Product product = new DomainSupport.Product();
                product.FamilyName = DesignTimeStringIDs.FamilyNameShort.Item2 + " " + i;
                product.ProductName = DesignTimeStringIDs.ProductNameShort.Item2 + " " + i;
                product.CORFIG = new HIStyle();
                product.CORFIG.Name = new ObjectName(-1, DesignTimeStringIDs.ConfigNameShort.Item2 + " " + i);
                instrument.Product = product;

                instrument.CanBeep = true;
                DiscoveredInstruments.Add(instrument);
            }

            // Shows one assigned side and one selected row in the designer; indexes 0 and 2 need
            // at least three PairedState values.
            RightInstrument = DiscoveredInstruments[0];
            SelectedInstrument = DiscoveredInstruments[2];
        }
        
        #endregion


        #region Methods

        /// <summary>
        /// Binds each command to its Execute and CanExecute methods; FindStop and Back get no
        /// CanExecute delegate.
        /// </summary>
        private void InitializeCommands()
        {
            FindStopCommand = new DelegateCommand(c => ExecuteFindStop());
            BackCommand = new DelegateCommand(c => ExecuteBack());
            ContinueCommand = new DelegateCommand(c => ExecuteContinue(), c => CanContinue());
            UnassignRightCommand = new DelegateCommand(c => ExecuteUnassignRightInstrument(), c => CanUnassignRightInstrument());
            UnassignLeftCommand = new DelegateCommand(c => ExecuteUnassignLeftInstrument(), c => CanUnassignLeftInstrument());
            BeepCommand = new DelegateCommand<DiscoveredInstrument>(c => ExecuteBeep(c), c => CanBeep(c));
            AssignRightCommand = new DelegateCommand<DiscoveredInstrument>(c => AssignRightExecute(c), c => CanAssignRight(c));
            AssignLeftCommand = new DelegateCommand<DiscoveredInstrument>(c => AssignLeftExecute(c), c => CanAssignLeft(c));
            CloseDiscoveryInfoPopupCommand = new DelegateCommand<InfoPopup>(c => ExecuteCloseDiscoveryInfoPopup(c), c => CanCloseDiscoveryInfoPopup(c));
        }
        
        /// <summary>
        /// Rebuilds all screen state from the session: an empty found list, no assignments, the
        /// wireless flag, and any instruments already tied to active products.
        /// </summary>
        internal void ResetViewModel()
        {
            DiscoveredInstruments = new ObservableCollection<DiscoveredInstrument>();
            RightInstrument = null;
            LeftInstrument = null;
            SelectedInstrument = null;
            // CommIsWireless is true only when the preferred comm device ID equals this exact
            // literal.
            CommIsWireless = (_Session.CommDevicePreference.Value.ID == "FittingDongle:0");

            // Starts as true, but each pre-assignment below sets it false again through
            // UpdateIsDiscoveringBasedOnInstrumentSelection, so a session with an active right
            // product starts its next detection with false.
            _ClearDevices = true;
            if (StateMachine != null)
            {
                // Copies the device manager's current detections into a list so Exists can be used
                // for the serial checks below.
                List<DetectedDeviceInformation> detectedDevices = new List<DetectedDeviceInformation>(StateMachine.FrameworkController.DeviceManager.DetectedDevices);
                ActiveProduct apRight = this._Session.GetActiveProduct(EarSide.RIGHT_EAR);
                ActiveProduct apLeft = this._Session.GetActiveProduct(EarSide.LEFT_EAR);
                DetectedDeviceInformation? rightDeviceInfo = this._Session.GetDeviceInfoFromActiveProduct(EarSide.RIGHT_EAR);
                DetectedDeviceInformation? leftDeviceInfo = this._Session.GetDeviceInfoFromActiveProduct(EarSide.LEFT_EAR);

                // A side is pre-assigned only when the session reports device info for it; the
                // instrument can beep only if its serial number is among the current detections.
                if (rightDeviceInfo != null)
                {
                    DiscoveredInstrument instrument = new DiscoveredInstrument
                    {
                        DeviceInfo = rightDeviceInfo.Value,
                        Product = apRight.ProductStore,
                        CanBeep = false
                    };
                    if (detectedDevices.Exists(d => d.SerialNumber == apRight.SerialNumber))
                        instrument.CanBeep = true;
                    // AssignRightExecute finds nothing to remove from the new empty list, but
                    // still raises the command updates and may stop detection if both sides end up
                    // assigned.
                    AssignRightExecute(instrument);
                }
                if (leftDeviceInfo != null)
                {
                    DiscoveredInstrument instrument = new DiscoveredInstrument
                    {
                        DeviceInfo = leftDeviceInfo.Value,
                        Product = apLeft.ProductStore,
                        CanBeep = false
                    };
                    if (detectedDevices.Exists(d => d.SerialNumber == apLeft.SerialNumber))
                        instrument.CanBeep = true;
                    AssignLeftExecute(instrument);
                }
            }
        }

        /// <summary>
        /// Entry point for starting discovery from outside the view model, following the same path
        /// as the Find button.
        /// </summary>
        internal void StartDeviceDetection()
        {
            DetectDevices();
        }
        
        /// <summary>
        /// Besides answering, this closes the popup when both sides are assigned, detection is
        /// running, the mouse is over it, or any instrument is listed; it returns true for any
        /// non-null popup.
        /// </summary>
        private bool CanCloseDiscoveryInfoPopup(InfoPopup infoPopup)
        {
            if (infoPopup != null)
            {
                if ((RightInstrument != null && LeftInstrument != null) ||
                    (IsDiscovering || infoPopup.IsMouseOver || DiscoveredInstruments.Count > 0))
                    ExecuteCloseDiscoveryInfoPopup(infoPopup);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Closes the popup only if it is displayed, so repeated calls do nothing once it is gone.
        /// </summary>
        private void ExecuteCloseDiscoveryInfoPopup(InfoPopup infoPopup)
        {
            if (infoPopup.IsDisplayed)
                infoPopup.Close();
        }

        /// <summary>
        /// The same button stops a running detection and starts one otherwise.
        /// </summary>
        private void ExecuteFindStop()
        {
            if (IsDiscovering)
                ExecuteStop();
            else
                ExecuteFind();
        }
        private void ExecuteFind()
        {
            DetectDevices();
        }
        private void ExecuteStop()
        {
            StopDetectingDevices();
        }

        /// <summary>
        /// Continue needs at least one side; a single assigned ear is enough.
        /// </summary>
        private bool CanContinue()
        {
            return (RightInstrument != null || LeftInstrument != null);
        }
        /// <summary>
        /// Detection is stopped and its listeners detached before moving on, so detection events
        /// stop reaching this view model once the state machine changes screens.
        /// </summary>
        private void ExecuteContinue()
        {
            StopDetectingDevices();
            StateMachine.SetNextState(ConnectionStateEvents.WirelessDevicesSelected);
        }
        /// <summary>
        /// Leaves the same way as Continue but signals the Back event.
        /// </summary>
        private void ExecuteBack()
        {
            StopDetectingDevices();
            StateMachine.SetNextState(ConnectionStateEvents.Back);
        }

        /// <summary>
        /// Uses the BeepDelay preference only if it exists and is a PreferenceNumber; any other
        /// case leaves DEFAULT_BEEP_DELAY.
        /// </summary>
        private void GetBeepDelayProperty()
        {
            PreferenceNumber preferenceNumber = _Session.FindPreference("BeepDelay") as PreferenceNumber;
            _BeepDelay = (preferenceNumber != null ? Convert.ToInt32(preferenceNumber.Value) : DEFAULT_BEEP_DELAY);
        }

        /// <summary>
        /// Beep needs a row, the row's own CanBeep flag and a wireless comm device.
        /// </summary>
        private bool CanBeep(DiscoveredInstrument discoveredInstrument)
        {
            return (discoveredInstrument != null && discoveredInstrument.CanBeep == true && CommIsWireless);
        }
        private void ExecuteBeep(DiscoveredInstrument discoveredInstrument)
        {
            try
            {
                // The wait cursor lasts only for the using block and is restored when it is
                // disposed, even if the beep throws.
                using (new OverrideCursor(Cursors.Wait))
                {
                    // Success stands for "no error so far". If the instrument's side has an
                    // active product that is already connected, the status is set to not
                    // responding and no beep is sent.
                    CommunicationStatusMessage msg = CommunicationStatusMessage.Success;
                    // ConnectedSide is null when the instrument is not associated with an ear, and
                    // then the active-product check is skipped.
                    if (discoveredInstrument.DeviceInfo.ConnectedSide != null)
                    {
                        ActiveProduct ap = _Session.GetActiveProduct(discoveredInstrument.DeviceInfo.ConnectedSide.Value);
                        if (ap != null && ap.IsConnected)
                            msg = CommunicationStatusMessage.DeviceNotConnected;
                    }
                    if (msg == CommunicationStatusMessage.Success)
                        msg = StateMachine.FrameworkController.DeviceManager.Beep(discoveredInstrument.DeviceInfo);
                }
            }
            catch { }
            // Re-queried after every attempt, including one whose exception was caught.
            BeepCommand.RaiseCanExecuteChanged();
        }

        private bool CanUnassignRightInstrument()
        {
            return CanUnassignInstrument(RightInstrument);
        }

        private bool CanUnassignLeftInstrument()
        {
            return CanUnassignInstrument(LeftInstrument);
        }

        /// <summary>
        /// Unassign needs an instrument on that side and a wireless comm device.
        /// </summary>
        private bool CanUnassignInstrument(DiscoveredInstrument sideInstrument)
        {
            return (sideInstrument != null && CommIsWireless);
        }

        /// <summary>
        /// The instrument is returned to the found list before the side is cleared, so it reappears
        /// as assignable.
        /// </summary>
        private void ExecuteUnassignRightInstrument()
        {
            ExecuteUnassignInstrument(RightInstrument);
            RightInstrument = null;
            AssignRightCommand.RaiseCanExecuteChanged();
        }

        private void ExecuteUnassignLeftInstrument()
        {
            ExecuteUnassignInstrument(LeftInstrument);
            LeftInstrument = null;
            AssignLeftCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// The Contains check keeps a single entry; an instrument pre-assigned by ResetViewModel
        /// was never listed, so unassigning it adds it for the first time.
        /// </summary>
        private void ExecuteUnassignInstrument(DiscoveredInstrument discoveredInstrument)
        {
            if (!DiscoveredInstruments.Contains(discoveredInstrument))
                DiscoveredInstruments.Add(discoveredInstrument);
           
            ContinueCommand.RaiseCanExecuteChanged();
            UnassignLeftCommand.RaiseCanExecuteChanged();
            AssignLeftCommand.RaiseCanExecuteChanged();
            CloseDiscoveryInfoPopupCommand.RaiseCanExecuteChanged();
        }

        private bool CanAssignRight(DiscoveredInstrument discoveredInstrument)
        {
            return CanAssignInstrument(discoveredInstrument, RightInstrument);
        }

        private bool CanAssignLeft(DiscoveredInstrument discoveredInstrument)
        {
            return CanAssignInstrument(discoveredInstrument, LeftInstrument);
        }

        /// <summary>
        /// A side accepts a new instrument only while it is empty and the comm device is wireless,
        /// so a side must be unassigned before it can be reassigned.
        /// </summary>
        private bool CanAssignInstrument(DiscoveredInstrument discoveredInstrument, DiscoveredInstrument sideInstrument)
        {
            return (discoveredInstrument != null && sideInstrument == null && CommIsWireless);
        }
        
        /// <summary>
        /// Setting the property first fires OnRightInstrumentChanged, then the instrument leaves
        /// the found list so it cannot be assigned to both sides.
        /// </summary>
        private void AssignRightExecute(DiscoveredInstrument discoveredInstrument)
        {
            RightInstrument = discoveredInstrument;
            AssignInstrumentExecute(discoveredInstrument, LeftInstrument);
            ContinueCommand.RaiseCanExecuteChanged();
            AssignRightCommand.RaiseCanExecuteChanged();
            UnassignRightCommand.RaiseCanExecuteChanged();
            // Runs last so detection stops only after both sides and their commands are up to
            // date.
            UpdateIsDiscoveringBasedOnInstrumentSelection();
        }

        /// <summary>
        /// Same sequence as the right side, also re-querying the popup command.
        /// </summary>
        private void AssignLeftExecute(DiscoveredInstrument discoveredInstrument)
        {
            LeftInstrument = discoveredInstrument;
            AssignInstrumentExecute(discoveredInstrument, RightInstrument);
            ContinueCommand.RaiseCanExecuteChanged();
            AssignLeftCommand.RaiseCanExecuteChanged();
            UnassignLeftCommand.RaiseCanExecuteChanged();
            CloseDiscoveryInfoPopupCommand.RaiseCanExecuteChanged();
            UpdateIsDiscoveringBasedOnInstrumentSelection();
        }

        /// <summary>
        /// Removing an instrument that is not in the list leaves the collection unchanged.
        /// </summary>
        private void AssignInstrumentExecute(DiscoveredInstrument discoveredInstrument, DiscoveredInstrument otherInstrument)
        {
            DiscoveredInstruments.Remove(discoveredInstrument);
        }

        /// <summary>
        /// Listeners are attached before DetectAsync so no early detection event is missed.
        /// </summary>
        private void DetectDevices()
        {
            AttachListeners();
            // The session's connected side is passed to DetectAsync as the side argument.
            CyveZo.Fuse.Common.EarSide allOrNone = _Session.GetConnectedSide();
            // Once either side holds an instrument, this and later detections are asked not to
            // clear earlier detections.
            if (RightDeviceInfo != null || LeftDeviceInfo != null)
                _ClearDevices = false;
            StateMachine.FrameworkController.DeviceManager.DetectAsync(null, WIRELESS_DISC_TIME, allOrNone, _ClearDevices);
            IsDiscovering = true;
        }

        /// <summary>
        /// Listeners are removed in every case, but StopDetect is skipped while initializing;
        /// IsDiscovering is cleared either way.
        /// </summary>
        private void StopDetectingDevices()
        {
            DetachListeners();
            if (!_Initializing)
                StateMachine.FrameworkController.DeviceManager.StopDetect();
            IsDiscovering = false;
        }

        /// <summary>
        /// Detaching first keeps at most one subscription per event when Find is pressed again.
        /// </summary>
        private void AttachListeners()
        {
            DetachListeners();
            StateMachine.FrameworkController.DeviceManager.DeviceDetected += new DeviceDetectedHandler(DeviceManager_DeviceDetected);
            StateMachine.FrameworkController.DeviceManager.DetectProcessCompleted += new FuseWorkerCompletedEventHandler(DeviceManager_DetectProcessCompleted);
        }

        /// <summary>
        /// Removal works with new delegate instances because delegate equality compares target and
        /// method.
        /// </summary>
        private void DetachListeners()
        {
            StateMachine.FrameworkController.DeviceManager.DeviceDetected -= new DeviceDetectedHandler(DeviceManager_DeviceDetected);
            StateMachine.FrameworkController.DeviceManager.DetectProcessCompleted -= new FuseWorkerCompletedEventHandler(DeviceManager_DetectProcessCompleted);
        }

        /// <summary>
        /// Besides the explicit raises, InvalidateRequerySuggested makes WPF re-query CanExecute
        /// for commands that listen to CommandManager.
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
        /// Any assignment marks detections as worth keeping; once both ears are filled there is
        /// nothing left to find, so detection stops.
        /// </summary>
        private void UpdateIsDiscoveringBasedOnInstrumentSelection()
        {
            _ClearDevices = false;
            if (RightInstrument != null && LeftInstrument != null)
                StopDetectingDevices();
        }
        
        /// <summary>
        /// Adds a detected instrument only if its product is known and its serial number is neither
        /// listed nor assigned; for example, a detection with the serial of the assigned right
        /// instrument is ignored.
        /// </summary>
        private void DeviceManager_DeviceDetected(DetectedDeviceInformation deviceInfo)
        {
            Product product = Product.GetProductByDeviceName(deviceInfo, true);
            if (product != null && DiscoveredInstruments.Count(d => d.DeviceInfo.SerialNumber == deviceInfo.SerialNumber) == 0)
            {
                bool isNewInstrument = true;
                // The paired state may be shown when the session reads on connect or the product
                // is custom.
                bool readDis = _Session.ReadOnConnect || product.IsCustom;
                if (RightInstrument!=null)
                {
                    if(RightInstrument.DeviceInfo.SerialNumber == deviceInfo.SerialNumber)
                    {
                        isNewInstrument = false;
                    }
                }
                if (LeftInstrument != null)
                {
                    if (LeftInstrument.DeviceInfo.SerialNumber == deviceInfo.SerialNumber)
                    {
                        isNewInstrument = false;
                    }
                }
                if (isNewInstrument)
                {
                    // New rows start with CanBeep false, and StartBeepTimer receives the
                    // configured delay.
                    DiscoveredInstrument newDevice = new DiscoveredInstrument
                    {
                        DeviceInfo = deviceInfo,
                        Product = product,
                        CanBeep = false,
                        CanShowPairedState = readDis
                    };
                    newDevice.StartBeepTimer(_BeepDelay);
                    if (!DiscoveredInstruments.Contains(newDevice))
                        DiscoveredInstruments.Add(newDevice);
                    // A new row can make Assign and Beep enabled for the current selection, so
                    // those commands are re-queried.
                    UpdateInstrumentSpecificCommands();
                }
            }
        }

        /// <summary>
        /// At the end of the detection window the listeners are removed; IsDiscovering is cleared
        /// only if a stop has not already done so.
        /// </summary>
        private void DeviceManager_DetectProcessCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            DetachListeners();
            if (IsDiscovering)
                IsDiscovering = false;
        }

        /// <summary>
        /// Returns the key bindings for this view model
        /// </summary>
        public List<KeyBinding> GetKeyBindings()
        {
            // Enter triggers Continue and Escape triggers Back on this screen.
            List<KeyBinding> keyBindings = new List<KeyBinding>();
            keyBindings.Add(new KeyBinding(ContinueCommand, Key.Return, ModifierKeys.None));
            keyBindings.Add(new KeyBinding(BackCommand, Key.Escape, ModifierKeys.None));
            return keyBindings;
        }


        /// <summary>
        /// Hides rather than overrides the base Dispose, so listeners are detached only when
        /// Dispose is called through this type before the base cleanup.
        /// </summary>
        public new void Dispose()
        {
            DetachListeners();
            base.Dispose();
        }
        #endregion
    }
}
