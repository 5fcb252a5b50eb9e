/*
 * Collects devices reported during detection for one ear side and lets the user step through them,
 * make one beep and confirm a choice. The owner calls StartDetecting, which records the opposite
 * side's serial number, then feeds each found device to AddDevice, which skips that serial number,
 * drops repeats and selects the first entry. StopDetectingDevices ends the pass and sets
 * InstrumentState from how many devices were found. The 1-based SelectedInstrumentPosition and
 * SelectedInstrument are always set together, and changing the selection clears IsConfirmed. In
 * design mode, placeholder entries replace the session and state-machine data.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.Library.StringService;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace CyveZo.Fuse.DeviceManager.UI.ViewModels
{
    public class ConnectionMonauralToBinauralViewModel : ConnectionBaseViewModel
    {
        #region Private Declarations
        /// <summary>
        /// Neither this constant nor the next is read anywhere in this class.
        /// </summary>
        private const int NULL_SERIAL_NUMBER = 0;
        private const int NULL_NETWORK_ADDRESS = 0;
        /// <summary>
        /// Used for the beep timer delay when the session has no BeepDelay preference of type
        /// PreferenceNumber.
        /// </summary>
        private const int DEFAULT_BEEP_DELAY = 5; //seconds
        /// <summary>
        /// Null when the designer constructor is used; only the run-time path reads it.
        /// </summary>
        private readonly ISession _Session;
        /// <summary>
        /// Read once at construction by GetBeepDelayProperty and passed to every beep timer started
        /// in AddDevice.
        /// </summary>
        private int _BeepDelay;
        /// <summary>
        /// Serial number of the device already tied to the opposite ear; AddDevice ignores any
        /// device with this serial number. It is reset at each StartDetecting call.
        /// </summary>
        private string _SerialNumberOtherSide;
        #endregion

        #region Constructors
        /// <summary>
        /// This constructor is only for the XAML DataDesigner
        /// </summary>
        public ConnectionMonauralToBinauralViewModel()
            : this(
                null,       // session
                null,       // strings
                null,       // state machine
                0,          // ear side
                null,       // search again command
                null)       // stop command
        {
        }

        /// <summary>
        /// The session has to be stored before the initializers run, because the run-time path
        /// reads the BeepDelay preference through it during construction.
        /// </summary>
        public ConnectionMonauralToBinauralViewModel(ISession session, IStringServiceManager stringService, StateMachine connectionStateMachine, EarSide side, DelegateCommand searchAgainCommand, DelegateCommand stopCommand)
            : base(stringService, connectionStateMachine)
        {
            _Session = session;
            EarSideVisible = side;
                  
            // Commands are built before the fields because their CanExecute delegates only read
            // the selection when WPF queries them, not now.
            InitializeCommands(searchAgainCommand, stopCommand);

            // IsInDesignMode comes from the base class; design mode never touches the null session
            // or state machine passed by the parameterless constructor.
            if (IsInDesignMode)
                this.InitializeDesignFields();
            else
                this.InitializeRunTimeFields();
        }

        private void InitializeRunTimeFields()
        {
            AddStrings(typeof(RunTimeStringIDs));
            // A new collection per instance is needed because the metadata default of a
            // DependencyProperty is one object shared by every instance that never sets its own.
            this.DiscoveredInstruments = new ObservableCollection<DiscoveredInstrumentViewModel>();
            this._SerialNumberOtherSide = string.Empty;
            // The property's registered default is true, and StartDetecting only runs when it is
            // false, so it must be cleared here.
            this.IsDiscovering = false;
            GetBeepDelayProperty();
        }

        private void InitializeDesignFields()
        {
            AddStrings(typeof(DesignTimeStringIDs));
            this.IsDiscovering = false;
            this.DiscoveredInstruments = new ObservableCollection<DiscoveredInstrumentViewModel>();

            // Builds one sample entry for each PairedState value by casting the loop counter. Its
            // serial, family, product and config texts combine the design-time string with the
            // counter.
            var numberOfEnums = Enum.GetValues(typeof(PairedState)).Length;
            for (var j = 0; j < numberOfEnums; j++)
            {
                var discoveredInstrumentViewModel = new DiscoveredInstrumentViewModel();
                discoveredInstrumentViewModel.DeviceInfo = new DetectedDeviceInformation()    
                { 
                    SerialNumber = $"{ConnectionMonauralToBinauralViewModel.DesignTimeStringIDs.SerialNumberShort.Item2} {j}", 
                    NetworkPairedState = (PairedState)(j) 
                };
                discoveredInstrumentViewModel.Product = new Product()
                {
                    FamilyName = $"{ConnectionMonauralToBinauralViewModel.DesignTimeStringIDs.FamilyNameShort.Item2} {j}",
                    ProductName = $"{ConnectionMonauralToBinauralViewModel.DesignTimeStringIDs.ProductNameShort.Item2} {j}",
                    CORFIG = new HIStyle { Name = new ObjectName(-1, $"{ConnectionMonauralToBinauralViewModel.DesignTimeStringIDs.ConfigNameShort.Item2} {j}") }
                };
                discoveredInstrumentViewModel.CanBeep = true;
                this.DiscoveredInstruments.Add(discoveredInstrumentViewModel);
            }

            // Selects the first sample: position 1 maps to index 0 through
            // SelectedInstrumentIndex.
            this.SelectedInstrumentPosition = 1;
            this.SelectedInstrument = this.DiscoveredInstruments[SelectedInstrumentPosition - 1];
        }

        private void InitializeCommands(DelegateCommand searchAgainCommand, DelegateCommand stopCommand)
        {
            // The beep, previous and next commands are owned here; search again and stop come from
            // the caller and may be null in design mode.
            this.BeepCommand = new DelegateCommand((c) => { ExecuteBeep(); }, (c) => { return CanBeep(); });
            this.SearchAgainCommand = searchAgainCommand;
            this.StopCommand = stopCommand;
            this.PreviousCommand = new DelegateCommand((c) => { ExecutePrevious(); }, (c) => { return CanPrevious(); });
            this.NextCommand = new DelegateCommand((c) => { ExecuteNext(); }, (c) => { return CanNext(); });
        }

        private bool CanBeep()
        {
            // A new device starts with CanBeep false in AddDevice, so beeping stays disabled for
            // it until something else sets the flag.
            return (SelectedInstrument != null && SelectedInstrument.CanBeep == true);
        }

        /// <summary>
        /// Before beeping, the aid's connected side is checked. If the active product on that side
        /// exists and is already connected, the beep is not sent. Any exception is swallowed, so a
        /// failed beep leaves the wizard step running.
        /// </summary>
        private void ExecuteBeep()
        {
            try
            {
                using (new OverrideCursor(Cursors.Wait))
                {
                    CommunicationStatusMessage result = CommunicationStatusMessage.Success;
                    // With no ConnectedSide value the session check is skipped and the beep goes
                    // straight to the device manager.
                    if (SelectedInstrument.DeviceInfo.ConnectedSide.HasValue)
                    {
                        var product = _Session.GetActiveProduct(SelectedInstrument.DeviceInfo.ConnectedSide.Value);
                        if (product != null && product.IsConnected)
                        {
                            // PortError is only used here as a marker to skip the beep for a side
                            // whose active product is already connected.
                            result = CommunicationStatusMessage.PortError;
                        }
                    }
                    if (result == CommunicationStatusMessage.Success)
                    {
                        result = StateMachine.FrameworkController.DeviceManager.Beep(SelectedInstrument.DeviceInfo);
                    }
                }
            }
            catch { }
            // Both requery calls run even after a swallowed exception, so the buttons re-evaluate
            // whatever the outcome.
            BeepCommand.RaiseCanExecuteChanged();
            CommandManager.InvalidateRequerySuggested();
        }

        private bool CanPrevious()
        {
            return DiscoveredInstruments != null && DiscoveredInstruments.Count > 0;
        }

        /// <summary>
        /// Moves backwards with wrap-around. With three instruments, position 1 goes to 3 (index
        /// 2), and position 3 goes to 2. Position 0, left by ChangeSelection, also wraps to the
        /// last entry.
        /// </summary>
        private void ExecutePrevious()
        {
            if (DiscoveredInstruments != null)
            {
                if (SelectedInstrumentPosition <= 1)
                {
                    SelectedInstrumentPosition = DiscoveredInstruments.Count;
                }
                else
                {
                    SelectedInstrumentPosition--;
                }

                SelectedInstrument = DiscoveredInstruments[SelectedInstrumentIndex];

                // Clearing IsConfirmed means a confirmation never carries over to a newly selected
                // instrument.
                if (IsConfirmed == true)
                    IsConfirmed = false;
            }
        }

        private bool CanNext()
        {
            return DiscoveredInstruments != null && DiscoveredInstruments.Count > 0;
        }

        /// <summary>
        /// Moves forwards with wrap-around. With three instruments, position 3 goes to 1 (index 0),
        /// and position 1 goes to 2.
        /// </summary>
        private void ExecuteNext()
        {
            if (DiscoveredInstruments != null)
            {
                // Using >= instead of == also sends an out-of-range position back to the first
                // entry.
                if (SelectedInstrumentPosition >= DiscoveredInstruments.Count)
                {
                    SelectedInstrumentPosition = 1;
                }
                else
                {
                    SelectedInstrumentPosition++;
                }

                SelectedInstrument = DiscoveredInstruments[SelectedInstrumentIndex];

                if (IsConfirmed == true)
                    IsConfirmed = false;
            }
        }

        private void GetBeepDelayProperty()
        {
            // The preference is optional; a missing entry, or one that is not a PreferenceNumber,
            // leaves the 5-second default.
            var beepDelay = _Session.FindPreference("BeepDelay") as PreferenceNumber;
            this._BeepDelay = (beepDelay != null) ? Convert.ToInt32(beepDelay.Value) : DEFAULT_BEEP_DELAY;
        }
        #endregion

        #region Dependency Properties
        public static readonly DependencyProperty InstrumentStateProperty =
           DependencyProperty.Register("InstrumentState",
                                       typeof(ConnectionProgressStates),
                                       typeof(ConnectionMonauralToBinauralViewModel),
                                       new PropertyMetadata(ConnectionProgressStates.Waiting));
        /// <summary>
        /// Waiting until detection starts; SetIsDiscovering switches it to Progress, then Good or
        /// Waiting.
        /// </summary>
        public ConnectionProgressStates InstrumentState
        {
            get { return (ConnectionProgressStates)GetValue(InstrumentStateProperty); }
            set { SetValue(InstrumentStateProperty, value); }
        }

        public static readonly DependencyProperty IsDiscoveringProperty =
            DependencyProperty.Register("IsDiscovering",
                                        typeof(bool), 
                                        typeof(ConnectionMonauralToBinauralViewModel), 
                                        new PropertyMetadata(true));
        public bool IsDiscovering
        {
            get { return (bool)GetValue(IsDiscoveringProperty); }
            set { SetValue(IsDiscoveringProperty, value); }
        }

        public static readonly DependencyProperty DiscoveredInstrumentsProperty =
            DependencyProperty.Register("DiscoveredInstruments",
                                        typeof(ObservableCollection<DiscoveredInstrumentViewModel>),
                                        typeof(ConnectionMonauralToBinauralViewModel),
                                        new PropertyMetadata(new ObservableCollection<DiscoveredInstrumentViewModel>()));
        /// <summary>
        /// Setting this replaces the whole collection; the position and selection are not reset by
        /// that alone.
        /// </summary>
        public ObservableCollection<DiscoveredInstrumentViewModel> DiscoveredInstruments
        {
            get { return (ObservableCollection<DiscoveredInstrumentViewModel>)GetValue(DiscoveredInstrumentsProperty); }
            set { SetValue(DiscoveredInstrumentsProperty, value); }
        }

        public static readonly DependencyProperty SelectedInstrumentProperty =
            DependencyProperty.Register("SelectedInstrument",
                                        typeof(DiscoveredInstrumentViewModel),
                                        typeof(ConnectionMonauralToBinauralViewModel),
                                        new PropertyMetadata(OnSelectedInstrumentChanged));
        /// <summary>
        /// Kept in step with SelectedInstrumentPosition by every method that changes either one;
        /// null means no selection, with position 0.
        /// </summary>
        public DiscoveredInstrumentViewModel SelectedInstrument
        {
            get { return (DiscoveredInstrumentViewModel)GetValue(SelectedInstrumentProperty); }
            set { SetValue(SelectedInstrumentProperty, value); }
        }

        /// <summary>
        /// Raises BackCommand's CanExecuteChanged only when the owning object is a
        /// ConnectionWarningViewModel and the new selection is non-null.
        /// </summary>
        private static void OnSelectedInstrumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d != null && d is ConnectionWarningViewModel && e.NewValue != null)
            {
                // always a good idea to check the value is not null before casting
                ((ConnectionWarningViewModel)d).BackCommand.RaiseCanExecuteChanged();
            }
        }

        public static readonly DependencyProperty SelectedInstrumentPositionProperty =
            DependencyProperty.Register("SelectedInstrumentPosition", typeof(int), typeof(ConnectionMonauralToBinauralViewModel));

        /// <summary>
        /// 1-based position shown to the user, such as "2 of 5"; 0 after ChangeSelection clears the
        /// selection.
        /// </summary>
        public int SelectedInstrumentPosition
        {
            get { return (int)GetValue(SelectedInstrumentPositionProperty); }
            set { SetValue(SelectedInstrumentPositionProperty, value); }
        }

        public static readonly DependencyProperty IsConfirmedProperty =
            DependencyProperty.Register("IsConfirmed", typeof(bool), typeof(ConnectionMonauralToBinauralViewModel));
        /// <summary>
        /// Reset to false whenever the selection moves, through previous, next or ChangeSelection.
        /// </summary>
        public bool IsConfirmed
        {
            get { return (bool)GetValue(IsConfirmedProperty); }
            set { SetValue(IsConfirmedProperty, value); }
        }
        #endregion

        #region Properties
        public DelegateCommand BeepCommand { get; private set; }
        public DelegateCommand SearchAgainCommand { get; private set; }
        public DelegateCommand StopCommand { get; private set; }
        public DelegateCommand PreviousCommand { get; private set; }
        public DelegateCommand NextCommand { get; private set; }
        public EarSide EarSideVisible { get; private set; }

        /// <summary>
        /// Converts the 1-based position to a collection index: position 1 gives index 0, and
        /// position 0 gives -1, which must not be used for indexing.
        /// </summary>
        public int SelectedInstrumentIndex { get { return this.SelectedInstrumentPosition - 1;  } }
        #endregion

        #region Default StringIDs
        /// <summary>
        /// String-service identifiers; the type itself is passed to AddStrings at run time.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public static readonly string RightInstrument = "3760";
            public static readonly string LeftInstrument = "3761";
            public static readonly string Beep = "7627";
            public static readonly string SearchAgain = "7797";
            public static readonly string Confirmed = "7798";
            public static readonly string Of = "7799";
            public static readonly string Stop = "3280";

            public static readonly string SerialNumberShort = "7632";
            public static readonly string FamilyNameShort = "7633";
            public static readonly string ProductNameShort = "7634";
            public static readonly string ConfigNameShort = "7635";
        }

        /// <summary>
        /// Each pair holds a key and an ObjectName with English text, so the designer can show
        /// labels without a string service.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> RightInstrument = new Tuple<string, ObjectName>("RightInstrument", new ObjectName(-1, "Right Instrument"));
            public static readonly Tuple<string, ObjectName> LeftInstrument = new Tuple<string, ObjectName>("LeftInstrument", new ObjectName(-1, "Left Instrument"));
            public static readonly Tuple<string, ObjectName> Beep = new Tuple<string, ObjectName>("Beep", new ObjectName(-1, "Beep"));
            public static readonly Tuple<string, ObjectName> SearchAgain = new Tuple<string, ObjectName>("SearchAgain", new ObjectName(-1, "Search Again"));
            public static readonly Tuple<string, ObjectName> Confirmed = new Tuple<string, ObjectName>("Confirmed", new ObjectName(-1, "Confirm using Beep or Serial Number"));
            public static readonly Tuple<string, ObjectName> Of = new Tuple<string, ObjectName>("Of", new ObjectName(-1, "of"));
            public static readonly Tuple<string, ObjectName> Stop = new Tuple<string, ObjectName>("Stop", new ObjectName(-1, "Stop"));

            public static readonly Tuple<string, ObjectName> SerialNumberShort = new Tuple<string, ObjectName>("SerialNumberShort", new ObjectName(-1, "SN:"));
            public static readonly Tuple<string, ObjectName> FamilyNameShort = new Tuple<string, ObjectName>("FamilyNameShort", new ObjectName(-1, "FN:"));
            public static readonly Tuple<string, ObjectName> ProductNameShort = new Tuple<string, ObjectName>("ProductNameShort", new ObjectName(-1, "PN:"));
            public static readonly Tuple<string, ObjectName> ConfigNameShort = new Tuple<string, ObjectName>("ConfigNameShort", new ObjectName(-1, "CN:"));
        }
        #endregion

        #region Methods
        #region Public members
        /// <summary>
        /// Only turns discovery off and sets the final state; devices already collected are kept.
        /// </summary>
        internal void StopDetectingDevices()
        {
            SetIsDiscovering(false);
        }

        /// <summary>
        /// Ignored while discovery is already running, so a repeated call does not reset the
        /// excluded serial number in the middle of a pass.
        /// </summary>
        internal void StartDetecting()
        {
            if (!IsDiscovering)
            {
                var otherSide = EarSideVisible.GetOppositeSide();
                // Cleared first so a serial number from an earlier pass cannot survive when
                // neither source returns one.
                this._SerialNumberOtherSide = string.Empty;
                var detectedDevice = StateMachine.GetDetectedDevice(otherSide);
                if (detectedDevice.HasValue)
                {
                    this._SerialNumberOtherSide = detectedDevice.Value.SerialNumber;
                }
                
                if(string.IsNullOrEmpty(this._SerialNumberOtherSide))
                {
                    // The state machine's detected device comes first; the session serial number
                    // for the opposite side is only the fallback when that is missing or empty.
                    this._SerialNumberOtherSide = _Session.GetSerialNumber(otherSide);
                }
                
                SetIsDiscovering(true);
            }
        }

        /// <summary>
        /// Returns the selected device's information, or null when nothing is selected.
        /// </summary>
        public DetectedDeviceInformation? GetSelectedDevice()
        {
            if (SelectedInstrument != null)
                return SelectedInstrument.DeviceInfo;
            return null;
        }

        internal void AddDevice(DetectedDeviceInformation deviceInfo)
        {
            // A device matching the opposite side's serial number is never listed. If that serial
            // number is empty, only devices with an empty serial number are skipped.
            if (deviceInfo.SerialNumber != _SerialNumberOtherSide)
            {
                if (DiscoveredInstruments == null)
                    DiscoveredInstruments = new ObservableCollection<DiscoveredInstrumentViewModel>();

                var product = Product.GetProductByDeviceName(deviceInfo, true);
                // A device is added only if Product.GetProductByDeviceName finds a product and no
                // entry with the same serial number exists yet, so a device reported twice appears
                // once.
                if (product != null && DiscoveredInstruments.Count(d => d.DeviceInfo.SerialNumber == deviceInfo.SerialNumber) == 0)
                {
                    var discoveredInstrumentViewModel = new DiscoveredInstrumentViewModel()
                    {
                        DeviceInfo = deviceInfo,
                        Product = product,
                        CanBeep = false
                    };
                    // Each new entry starts its own beep timer with the delay read at
                    // construction.
                    discoveredInstrumentViewModel.StartBeepTimer(_BeepDelay);
                    DiscoveredInstruments.Add(discoveredInstrumentViewModel);
                }

                // Runs even when nothing was added, so an earlier cleared selection is restored to
                // the first entry on the next report.
                if (DiscoveredInstruments.Count >= 1 && SelectedInstrument == null)
                {
                    SelectedInstrumentPosition = 1;
                    SelectedInstrument = DiscoveredInstruments[SelectedInstrumentIndex];
                }
                // Makes WPF requery the previous and next commands, which depend on the collection
                // count.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Called with true when the other side has taken an instrument: this side's confirmation
        /// is cleared and the selection moves away. Called with false, it only fills an empty
        /// selection.
        /// </summary>
        internal void ChangeSelection(bool otherSideConfirmed)
        {
            if (otherSideConfirmed)
            {
                if (IsConfirmed == true)
                    IsConfirmed = false;

                // With fewer than two instruments there is no other entry to move to, so the
                // selection is cleared to null and position 0.
                if (DiscoveredInstruments == null || DiscoveredInstruments.Count < 2)
                {
                    SelectedInstrument = null;
                    SelectedInstrumentPosition = 0;
                }
                else
                {
                    // With two or more, the selection advances by one, wrapping from the last
                    // entry to the first.
                    ExecuteNext();
                }
            }
            else
            {
                if (DiscoveredInstruments != null && DiscoveredInstruments.Count > 0 && SelectedInstrument == null)
                {
                    // The selection and position are set together so that position 1 matches index
                    // 0.
                    SelectedInstrument = DiscoveredInstruments[0];
                    SelectedInstrumentPosition = 1;
                }
            }
        }
        #endregion

        #region Private or Protected members
        /// <summary>
        /// Keeps InstrumentState in line with the discovery flag: Progress while running, and after
        /// stopping Good for two or more instruments, otherwise Waiting.
        /// </summary>
        private void SetIsDiscovering(bool isDiscovering)
        {
            IsDiscovering = isDiscovering;

            if (IsDiscovering)
            {
                InstrumentState = ConnectionProgressStates.Progress;
            }
            else
            {
                if (DiscoveredInstruments != null && DiscoveredInstruments.Count > 1)
                    InstrumentState = ConnectionProgressStates.Good;
                else
                    InstrumentState = ConnectionProgressStates.Waiting;
            }
        }
        #endregion

        #region IDisposable members
        /// <summary>
        /// Hands all cleanup to the base class.
        /// </summary>
        public void Dispose()
        {
            base.Dispose();
        }
        #endregion
        #endregion
    }
}
