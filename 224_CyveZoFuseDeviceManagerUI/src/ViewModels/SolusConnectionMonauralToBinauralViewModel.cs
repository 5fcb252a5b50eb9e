/*
 * Drives a view in which the user picks, from devices found by a search, the instrument for one
 * ear side, after another side is already known. The view-model manager calls StartDetecting, then
 * AddDevice for each detected device, then StopDetectingDevices, and reads the choice back through
 * GetSelectedDevice. Devices whose serial number matches the opposite side are kept out of the
 * list. Previous and Next move a 1-based SelectedInstrumentPosition around the list with
 * wrap-around and clear IsConfirmed on every move. ChangeSelection keeps both sides from holding
 * the same pick once the other side confirms.
 */
namespace CyveZo.Fuse.DeviceManager.UI.ViewModels
{
    using Common;
	using ConnectionStateMachine;
	using Domain.Interfaces;
	using DomainSupport;
	using Library.StringService;
	using Models;
	using CyveZo.Fuse.Common;
	using System;
	using System.Collections.ObjectModel;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using System.Windows;
	using System.Windows.Input;
	using CyveZo.Fuse.UI.Support;
	using CyveZo.Fuse.UI.CustomControls;

	public class SolusConnectionMonauralToBinauralViewModel : ConnectionBaseViewModel
	{
        #region [R0.0] DependencyProperties

        /// <summary>
        /// Progress state shown for the instrument; SetIsDiscovering derives it from IsDiscovering
        /// and the list size, starting at Waiting.
        /// </summary>
        public static readonly DependencyProperty InstrumentStateProperty = DependencyProperty.Register("InstrumentState", typeof(ConnectionProgressStates), typeof(SolusConnectionMonauralToBinauralViewModel), new PropertyMetadata(ConnectionProgressStates.Waiting));
        public ConnectionProgressStates InstrumentState
        {
            get { return (ConnectionProgressStates)GetValue(InstrumentStateProperty); }
            set { SetValue(InstrumentStateProperty, value); }
        }

        public static readonly DependencyProperty IsDiscoveringProperty = DependencyProperty.Register("IsDiscovering", typeof(bool), typeof(SolusConnectionMonauralToBinauralViewModel), new PropertyMetadata(true));
        public bool IsDiscovering
        {
            get { return (bool)GetValue(IsDiscoveringProperty); }
            set { SetValue(IsDiscoveringProperty, value); }
        }

        /// <summary>
        /// The metadata default is a single collection object for every instance, so both
        /// initializers and AddDevice assign their own collection before adding to it.
        /// </summary>
        public static readonly DependencyProperty DiscoveredInstrumentsProperty = DependencyProperty.Register("DiscoveredInstruments", typeof(ObservableCollection<DiscoveredInstrument>), typeof(SolusConnectionMonauralToBinauralViewModel), new PropertyMetadata(new ObservableCollection<DiscoveredInstrument>()));
        
		[SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", MessageId = "CyveZo.Fuse.DeviceManager.UI.Models.DiscoveredInstrument", Justification = "We want a distinct object here.")]
        public ObservableCollection<DiscoveredInstrument> DiscoveredInstruments
        {
            get { return (ObservableCollection<DiscoveredInstrument>)GetValue(DiscoveredInstrumentsProperty); }
            set { SetValue(DiscoveredInstrumentsProperty, value); }
        }

        public static readonly DependencyProperty SelectedInstrumentProperty = DependencyProperty.Register("SelectedInstrument", typeof(DiscoveredInstrument), typeof(SolusConnectionMonauralToBinauralViewModel), new PropertyMetadata(OnSelectedInstrumentChanged));
        public DiscoveredInstrument SelectedInstrument
        {
            get { return (DiscoveredInstrument)GetValue(SelectedInstrumentProperty); }
            set { SetValue(SelectedInstrumentProperty, value); }
        }

		/// <summary>
		/// Acts only when d is a ConnectionWarningViewModel and the new value is non-null; it then
		/// requeries BackCommand so its enabled state follows the new selection.
		/// </summary>
		private static void OnSelectedInstrumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if ((d != null) && (d is ConnectionWarningViewModel))
			{
				// Switch when SelectedInstrument is set because the BackCommand is dependent on Selected Instrument.
				if (e.NewValue != null)
				{
					ConnectionWarningViewModel viewModel = (ConnectionWarningViewModel)d;
					viewModel.BackCommand.RaiseCanExecuteChanged();
				}
			}
		}

        /// <summary>
        /// 1-based position of SelectedInstrument within DiscoveredInstruments; 0 means nothing is
        /// selected, as set by ChangeSelection.
        /// </summary>
        public static readonly DependencyProperty SelectedInstrumentPositionProperty = DependencyProperty.Register("SelectedInstrumentPosition", typeof(int), typeof(SolusConnectionMonauralToBinauralViewModel));
        public int SelectedInstrumentPosition
        {
            get { return (int)GetValue(SelectedInstrumentPositionProperty); }
            set { SetValue(SelectedInstrumentPositionProperty, value); }
        }

        /// <summary>
        /// Cleared by ExecutePrevious, ExecuteNext and ChangeSelection whenever the selection
        /// moves, so a confirmation never carries over to another instrument.
        /// </summary>
        public static readonly DependencyProperty IsConfirmedProperty = DependencyProperty.Register("IsConfirmed", typeof(bool), typeof(SolusConnectionMonauralToBinauralViewModel));
        public bool IsConfirmed
        {
            get { return (bool)GetValue(IsConfirmedProperty); }
            set { SetValue(IsConfirmedProperty, value); }
        }

        #endregion

        #region [R0.1] Commands and Properties

        public DelegateCommand BeepCommand { get; private set; }
        public DelegateCommand SearchAgainCommand { get; private set; }
        public DelegateCommand StopCommand { get; private set; }
        
        public DelegateCommand PreviousCommand { get; private set; }
        public DelegateCommand NextCommand { get; private set; }
        
        /// <summary>
        /// The ear side this view chooses for; StartDetecting looks up the opposite side from it.
        /// </summary>
        public EarSide EarSideVisible { get; private set; }
        /// <summary>
        /// Converts the 1-based position to a list index, e.g. position 3 gives index 2; position 0
        /// gives -1.
        /// </summary>
        public int SelectedInstrumentIndex
        {
            get { return SelectedInstrumentPosition - 1; }
        }

        #endregion

        #region [R0.3] Privates

        private readonly ISession _Session = null;

        private const int NULL_SERIAL_NUMBER = 0;
        private const int NULL_NETWORK_ADDRESS = 0;
        private const int DEFAULT_BEEP_DELAY = 5;
        
        /// <summary>
        /// Delay handed to StartBeepTimer for each newly added instrument; read once from
        /// preferences at run time.
        /// </summary>
        int _BeepDelay;

		/// <summary>
		/// Serial number of the device already known for the opposite side; AddDevice rejects
		/// devices with this serial so one device can't be chosen for both ears.
		/// </summary>
		string _SerialNumberOtherSide;

        #endregion

        #region [R0.0] Constructors

        /// <summary>
        /// Create an instance of SolusConnectionMonauralToBinauralViewModel ready to be a designer DataContext
        /// </summary>
        public SolusConnectionMonauralToBinauralViewModel()
			: this(null, null, null, 0, null, null)
        {
        }

        /// <summary>
        /// Create an instance of SolusConnectionMonauralToBinauralViewModel
        /// </summary>
        public SolusConnectionMonauralToBinauralViewModel(ISession session, IStringServiceManager stringService, StateMachine connectionStateMachine, EarSide side, DelegateCommand searchAgainCommand, DelegateCommand stopCommand)
			: base(stringService, connectionStateMachine)
        {
            // Stored before the initializers run, because InitializeRunTimeFields reads the beep
            // delay preference from the session.
            _Session = session;
            EarSideVisible = side;

            // Commands are built before either initializer, so they exist even for the designer
            // instance.
            InitializeCommands(searchAgainCommand, stopCommand);

            if (IsInDesignMode)
            {
                InitializeDesignFields();
            }
            else
            {
                InitializeRunTimeFields();
            }
        }

        #endregion

        #region [R0.1] Initializers

        /// <summary>
        /// Starts with an empty list, no other-side serial and discovery off; StartDetecting fills
        /// in the serial later.
        /// </summary>
        void InitializeRunTimeFields()
        {
            AddStrings(typeof(RunTimeStringIDs));

			DiscoveredInstruments = new ObservableCollection<DiscoveredInstrument>();

			_SerialNumberOtherSide = string.Empty;

            IsDiscovering = false;

            GetBeepDelayProperty();
        }

        void InitializeDesignFields()
        {
            AddStrings(typeof(DesignTimeStringIDs));

            IsDiscovering = false;

            DiscoveredInstruments = new ObservableCollection<DiscoveredInstrument>();

            // Adds one sample instrument per PairedState value; counter is cast straight to
            // PairedState, so sample n gets enum value n.
            for (int counter = 0; counter < Enum.GetValues(typeof(PairedState)).Length; ++counter)
            {
                DiscoveredInstrument discoveredInstrument = new DiscoveredInstrument();
                
				DetectedDeviceInformation deviceInfo = new DetectedDeviceInformation();
                deviceInfo.SerialNumber = string.Concat(DesignTimeStringIDs.SerialNumberShort.Item2, " ", counter);
                deviceInfo.NetworkPairedState = (PairedState)counter;
                discoveredInstrument.DeviceInfo = deviceInfo;
                
                Product instrument = new Product();
                instrument.FamilyName = string.Concat(DesignTimeStringIDs.FamilyNameShort.Item2, " ", counter);
                instrument.ProductName = string.Concat(DesignTimeStringIDs.ProductNameShort.Item2, " ", counter);
                instrument.CORFIG = new HIStyle();
                instrument.CORFIG.Name = new ObjectName(-1L, string.Concat(DesignTimeStringIDs.ConfigNameShort.Item2, " ", counter));

                discoveredInstrument.Product = instrument;
                discoveredInstrument.CanBeep = true;

                DiscoveredInstruments.Add(discoveredInstrument);
            }

            // Selects the first sample so the designer shows a filled-in selection.
            SelectedInstrumentPosition = 1;
            SelectedInstrument = DiscoveredInstruments[SelectedInstrumentPosition - 1];
        }

        void InitializeCommands(DelegateCommand searchAgainCommand, DelegateCommand stopCommand)
        {
            // Beep is view-model local; SearchAgain and Stop are passed in by the creator and
            // shared as given.
            BeepCommand = new DelegateCommand(c => ExecuteBeep(), c => CanBeep());
            SearchAgainCommand = searchAgainCommand;
            StopCommand = stopCommand;
            
            PreviousCommand = new DelegateCommand(c => ExecutePrevious(), c => CanPrevious());
            NextCommand = new DelegateCommand(c => ExecuteNext(), c => CanNext());
		}

		#endregion

		#region [R0.2] Commands

		/// <summary>
		/// Beep stays disabled until the instrument's CanBeep is true; AddDevice creates items with
		/// it false and starts their beep timer.
		/// </summary>
		bool CanBeep()
		{
			return SelectedInstrument != null && SelectedInstrument.CanBeep;
		}

		void ExecuteBeep()
		{
			try
			{
				using (new OverrideCursor(Cursors.Wait))
				{
					CommunicationStatusMessage status = CommunicationStatusMessage.Success;

					// If the device reports a side that already has a connected active product,
					// status is set to a non-Success value and the Beep call below is skipped.
					if (SelectedInstrument.DeviceInfo.ConnectedSide != null)
					{
						IActiveProduct activeProduct = _Session.GetActiveProduct((EarSide)SelectedInstrument.DeviceInfo.ConnectedSide);
						if ((activeProduct != null) && (activeProduct.IsConnected == true))
						{
							status = CommunicationStatusMessage.DeviceNotConnected;
						}
					}

					//Prevent exec if IAP is already connected for side
					if (status == CommunicationStatusMessage.Success)
					{
						status = StateMachine.FrameworkController.DeviceManager.Beep(SelectedInstrument.DeviceInfo);
					}
				}
			}
			catch
			{
			}

			// Runs after the try block whether the beep ran, was skipped or threw, so the command
			// states are refreshed in every case.
			BeepCommand.RaiseCanExecuteChanged();
			CommandManager.InvalidateRequerySuggested();
		}

		/// <summary>
		/// Previous and Next are enabled as soon as the list holds at least one instrument.
		/// </summary>
		bool CanPrevious()
		{
			return (DiscoveredInstruments != null && DiscoveredInstruments.Count > 0);
		}

		void ExecutePrevious()
		{
			if (DiscoveredInstruments != null)
			{
				// Wraps from the first entry to the last: with 3 instruments, position 1 becomes 3
				// and index 2 is selected.
				if (SelectedInstrumentPosition <= 1) // Loop selection
				{
					SelectedInstrumentPosition = DiscoveredInstruments.Count;
				}
				else
				{
					SelectedInstrumentPosition--;
				}

				// SelectedInstrument is always reset from the new position so the two stay in
				// step.
				SelectedInstrument = DiscoveredInstruments[SelectedInstrumentIndex];

				if (IsConfirmed)
				{
					IsConfirmed = false;
				}
			}
		}

		bool CanNext()
		{
			return (DiscoveredInstruments != null && DiscoveredInstruments.Count > 0);
		}

		void ExecuteNext()
		{
			if (DiscoveredInstruments != null)
			{
				// Wraps from the last entry to the first: with 3 instruments, position 3 becomes
				// 1; a position of 0 simply advances to 1.
				if (SelectedInstrumentPosition >= DiscoveredInstruments.Count) // Loop selection
				{
					SelectedInstrumentPosition = 1;
				}
				else
				{
					SelectedInstrumentPosition++;
				}

				SelectedInstrument = DiscoveredInstruments[SelectedInstrumentIndex];

				if (IsConfirmed)
				{
					IsConfirmed = false;
				}
			}
		}

        #endregion

		#region [R0.3] Privates

		/// <summary>
		/// Uses the session preference named BeepDelay when it is a PreferenceNumber, otherwise
		/// DEFAULT_BEEP_DELAY (5).
		/// </summary>
		void GetBeepDelayProperty()
        {
            PreferenceNumber beepDelayPreference = _Session.FindPreference("BeepDelay") as PreferenceNumber;
			_BeepDelay = (beepDelayPreference != null) ? Convert.ToInt32(beepDelayPreference.Value) : DEFAULT_BEEP_DELAY;
		}

        void SetIsDiscovering(bool isDiscovering)
		{
			IsDiscovering = isDiscovering;

			// While discovering, the state is Progress regardless of how many instruments have
			// been found.
			if (IsDiscovering)
			{
				InstrumentState = ConnectionProgressStates.Progress;
			}
			else
			{
				// After discovery, Good needs more than one instrument: one found instrument gives
				// Waiting, two give Good.
				if ((DiscoveredInstruments != null) && (DiscoveredInstruments.Count > 1))
				{
					InstrumentState = ConnectionProgressStates.Good;
				}
				else
				{
					InstrumentState = ConnectionProgressStates.Waiting;
				}
			}
		}

		#endregion

		#region [R0.4] Public Interface Exposed To ViewModelManager

		internal void StopDetectingDevices()
		{
			SetIsDiscovering(false);
		}

		internal void StartDetecting()
		{
			// Ignored while a search is already running, so the other-side serial is not looked up
			// again mid-search.
			if (IsDiscovering == false)
			{
				EarSide otherSide = EarSideExtensions.GetOppositeSide(EarSideVisible);

				// Get device information for device on the other side
				_SerialNumberOtherSide = string.Empty;
				// The state machine's detected device is checked first; the value is a nullable
				// struct, hence the cast to read SerialNumber.
				DetectedDeviceInformation? otherSideDevice = StateMachine.GetDetectedDevice(otherSide);
				if (otherSideDevice != null)
				{
					_SerialNumberOtherSide = ((DetectedDeviceInformation)otherSideDevice).SerialNumber;
				}
				// Maybe we already connected and the other side is already in an active session.
				if (string.IsNullOrEmpty(_SerialNumberOtherSide))
				{
					// Falls back to the serial the session holds for the other side when the state
					// machine has none.
					_SerialNumberOtherSide = _Session.GetSerialNumber(otherSide);
				}

				SetIsDiscovering(true);
			}
		}

		/// <summary>
		/// Returns null when nothing is selected, e.g. after ChangeSelection cleared the selection.
		/// </summary>
		public DetectedDeviceInformation? GetSelectedDevice()
		{
            if (SelectedInstrument != null)
            {
                return SelectedInstrument.DeviceInfo;
            }

			return null;
		}

		internal void AddDevice(DetectedDeviceInformation deviceInfo)
        {
			// Devices matching the other side's serial are ignored entirely, including the
			// auto-select and requery steps below.
			if (deviceInfo.SerialNumber != _SerialNumberOtherSide) // Prevent duplicates
			{
                if (DiscoveredInstruments == null)
                {
					DiscoveredInstruments = new ObservableCollection<DiscoveredInstrument>();
                }

                // A device with no matching product, or whose serial is already listed, is not
                // added; repeated reports of one device therefore leave one entry.
                Product instrument = Product.GetProductByDeviceName(deviceInfo, true);
                if (instrument != null && DiscoveredInstruments.Count(d => d.DeviceInfo.SerialNumber == deviceInfo.SerialNumber) == 0)
                {
                    DiscoveredInstrument item = new DiscoveredInstrument { DeviceInfo = deviceInfo, Product = instrument, CanBeep = false };
                    item.StartBeepTimer(_BeepDelay);
                    DiscoveredInstruments.Add(item);
                }

                // The first instrument to arrive is selected automatically; later ones leave an
                // existing selection alone.
                if (DiscoveredInstruments.Count >= 1 && SelectedInstrument == null)
                {
                    SelectedInstrumentPosition = 1;
                    SelectedInstrument = DiscoveredInstruments[SelectedInstrumentIndex];
                }

                // Asks WPF to requery command states so Previous, Next and Beep see the new list.
                CommandManager.InvalidateRequerySuggested();
            }
		}

		internal void ChangeSelection(bool otherSideConfirmed)
		{
			// The other side just confirmed, so this side must give up any confirmation and move
			// off its current pick.
			if (otherSideConfirmed)
			{
				if (IsConfirmed)
				{
					IsConfirmed = false;
				}

				// We only want one option selected on one side
				// when user selects other side, selection is changed
				// SelectedInstrument and SelectedInstrumentPosition may be null if deviceInfo comes from serial number
				if (DiscoveredInstruments == null || DiscoveredInstruments.Count < 2)
				{
					SelectedInstrument = null;
					SelectedInstrumentPosition = 0;
				}
				else
				{
					// With two or more, selection advances one place, wrapping at the end;
					// ExecuteNext also clears IsConfirmed.
					ExecuteNext();
				}
			}
			else
			{
				// SelectedInstrument and SelectedInstrumentPosition may be null if deviceInfo comes from serial number
				if (DiscoveredInstruments != null && DiscoveredInstruments.Count > 0 && SelectedInstrument == null)
				{
					SelectedInstrument = DiscoveredInstruments[0];
					SelectedInstrumentPosition = 1;
				}
			}
		}

		#endregion

		#region [R0.n] Misc

		/// <summary>
		/// Declared with new, so it hides the base member and runs only when called through this
		/// type; it adds nothing beyond base.Dispose.
		/// </summary>
		public new void Dispose()
		{
			base.Dispose();
		}

		#region [R0.n.1] Static Strings for run-time

		/// <summary>
		/// Passed as a type to AddStrings at run time; DesignTimeStringIDs lists the same names
		/// with fixed text for the designer.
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

		#endregion

        #region [R0.n.2] Static Strings for design-time

        /// <summary>
        /// Each Tuple pairs a field name with an ObjectName of id -1L and literal text;
        /// InitializeDesignFields uses Item2 to label the sample instruments.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public readonly static Tuple<string, ObjectName> RightInstrument = new Tuple<string, ObjectName>("RightInstrument", new ObjectName(-1L, "Right Instrument"));
            public readonly static Tuple<string, ObjectName> LeftInstrument = new Tuple<string, ObjectName>("LeftInstrument", new ObjectName(-1L, "Left Instrument"));
            public readonly static Tuple<string, ObjectName> Beep = new Tuple<string, ObjectName>("Beep", new ObjectName(-1L, "Beep"));
            public readonly static Tuple<string, ObjectName> SearchAgain = new Tuple<string, ObjectName>("SearchAgain", new ObjectName(-1L, "Search Again"));
            public readonly static Tuple<string, ObjectName> Confirmed = new Tuple<string, ObjectName>("Confirmed", new ObjectName(-1L, "Confirm using Beep or Serial Number"));
            public readonly static Tuple<string, ObjectName> Of = new Tuple<string, ObjectName>("Of", new ObjectName(-1L, "of"));
            public readonly static Tuple<string, ObjectName> Stop = new Tuple<string, ObjectName>("Stop", new ObjectName(-1L, "Stop"));

            public readonly static Tuple<string, ObjectName> SerialNumberShort = new Tuple<string, ObjectName>("SerialNumberShort", new ObjectName(-1L, "SN:"));
            public readonly static Tuple<string, ObjectName> FamilyNameShort = new Tuple<string, ObjectName>("FamilyNameShort", new ObjectName(-1L, "FN:"));
            public readonly static Tuple<string, ObjectName> ProductNameShort = new Tuple<string, ObjectName>("ProductNameShort", new ObjectName(-1L, "PN:"));
            public readonly static Tuple<string, ObjectName> ConfigNameShort = new Tuple<string, ObjectName>("ConfigNameShort", new ObjectName(-1L, "CN:"));
        }

		#endregion

		#endregion
    }
}
