/*
 * Runs the hearing-instrument connection window as a WPF view model, while a connection state
 * machine decides which step comes next. Dependency properties hold each ear's product, detected
 * device and progress row, plus one child view model for each decision screen. The state machine
 * calls the internal Prepare*, DetectDevices, ConnectChannels, CreateTempProducts, ReadInfoSpace
 * and Reconfigure methods to open a screen or start an asynchronous device or framework operation.
 * Each operation subscribes a completion handler that unsubscribes itself, then reports success or
 * Failed back through SetNextState. When Continue is pressed, ExecuteContinue picks the first open
 * decision screen in a fixed order, turns its selection into a ConnectionStateEvents value, clears
 * that screen and hands the event to the state machine. Progress icons for both ears come from
 * _ProgressStage and the session's already-connected side.
 */
namespace CyveZo.Fuse.DeviceManager.UI.ViewModels
{
    using CyveZo.Fuse.Charting;
    using CyveZo.Fuse.Common;
    using CyveZo.Fuse.Config;
    using CyveZo.Fuse.DeviceAccessLayer;
    using CyveZo.Fuse.DeviceManager.UI.Common;
    using CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine;
    using CyveZo.Fuse.DeviceManager.UI.Models;
    using CyveZo.Fuse.Domain;
    using CyveZo.Fuse.Domain.Interfaces;
    using CyveZo.Fuse.DomainFeatures;
    using CyveZo.Fuse.DomainSupport;
    using CyveZo.Fuse.FrameWorkController.Interfaces;
    using CyveZo.Fuse.Hosts;
    using CyveZo.Fuse.Library.StringService;
    using CyveZo.Fuse.Support;
    using CyveZo.Fuse.UI.Popups.ViewModels;
    using CyveZo.Fuse.UI.Support;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// The base class supplies StringService, StateMachine, IsInDesignMode, AddStrings and
    /// CloseWindow, which are used throughout. Calling GetValue and SetValue with
    /// DependencyProperty keys means every property below is stored in WPF's property system, so
    /// writes are seen by bindings without any explicit change notification. Most screen state is a
    /// nullable child view model: a screen is open exactly while its property is non-null.
    /// </summary>
    public class ConnectionViewModel : ConnectionBaseViewModel
    {
        /// <summary>
        /// Label keys for the run-time path, passed as a type to AddStrings by
        /// InitializeRunTimeFields. The field names are the same as those in DesignTimeStringIDs,
        /// so the run-time and design-time paths hand AddStrings the same set of label names. The
        /// values are IDs for the string service and are used only as keys.
        /// </summary>
        public static class RunTimeStringIDs
        {
            public static readonly string LeftInstrument = "3761";
            public static readonly string RightInstrument = "3760";
            public static readonly string Back = "7617";
            public static readonly string Continue = "4135";
            public static readonly string Accessories = "3758";
            public static readonly string Stop = "3280";
            public static readonly string FittingData = "7784";
            public static readonly string Audiogram = "2148";
            public static readonly string SN = "7632";
            public static readonly string AddInstrument = "7802";
            public static readonly string StopSearch = "8671";
            public static readonly string OpenCloseBatteryDoor = "8731";
            public static readonly string FitLinx3D = "9790";
            public static readonly string FitLinx3DNotes = "9791";
        }

        /// <summary>
        /// Design-surface counterpart of RunTimeStringIDs. Each entry pairs the label name with an
        /// ObjectName built from -1 and literal English text. InitializeDesignFields passes this
        /// type to AddStrings only when IsInDesignMode is true, so a designer gets readable text
        /// without needing a string service or session.
        /// </summary>
        public static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> LeftInstrument = new Tuple<string, ObjectName>("LeftInstrument", new ObjectName(-1, "Left Instrument"));
            public static readonly Tuple<string, ObjectName> RightInstrument = new Tuple<string, ObjectName>("RightInstrument", new ObjectName(-1, "Right Instrument"));
            public static readonly Tuple<string, ObjectName> Back = new Tuple<string, ObjectName>("Back", new ObjectName(-1, "Back"));
            public static readonly Tuple<string, ObjectName> Continue = new Tuple<string, ObjectName>("Continue", new ObjectName(-1, "Continue"));
            public static readonly Tuple<string, ObjectName> Accessories = new Tuple<string, ObjectName>("Accessories", new ObjectName(-1, "Accessories"));
            public static readonly Tuple<string, ObjectName> Stop = new Tuple<string, ObjectName>("Stop", new ObjectName(-1, "Stop"));
            public static readonly Tuple<string, ObjectName> FittingData = new Tuple<string, ObjectName>("FittingData", new ObjectName(-1, "Fitting Data"));
            public static readonly Tuple<string, ObjectName> Audiogram = new Tuple<string, ObjectName>("Audiogram", new ObjectName(-1, "Audiogram"));
            public static readonly Tuple<string, ObjectName> SN = new Tuple<string, ObjectName>("SN", new ObjectName(-1, "SN: "));
            public static readonly Tuple<string, ObjectName> AddInstrument = new Tuple<string, ObjectName>("AddInstrument", new ObjectName(-1, "Add Instrument"));
            public static readonly Tuple<string, ObjectName> StopSearch = new Tuple<string, ObjectName>("StopSearch", new ObjectName(-1, "Stop Search"));
            public static readonly Tuple<string, ObjectName> OpenCloseBatteryDoor = new Tuple<string, ObjectName>("OpenCloseBatteryDoor", new ObjectName(-1, "Please Open/Close Battery Door to place the instrument in discovery mode."));
            public static readonly Tuple<string, ObjectName> FitLinx3D = new Tuple<string, ObjectName>("FitLinx3D", new ObjectName(-1, "Fit LINX 3D"));
            public static readonly Tuple<string, ObjectName> FitLinx3DNotes = new Tuple<string, ObjectName>("FitLinx3DNotes", new ObjectName(-1, "Talrelio cannot connect or fit LINX 3D products. Click 'Fit LINX 3D' if this is the device you wish to connect."));
        }

        private const string SpecIEC0 = "IEC118_0";
        private const double MaxMPOdBSPL = 132;
        /// <summary>
        /// Timeout passed to DetectAsync only when the communication device preference is the
        /// fitting dongle. On every other path DetectDevices leaves the timeout null.
        /// </summary>
        private const int WIRELESS_DISC_TIME = 30;
        /// <summary>
        /// The session is shared with every child view model created here and is read by the
        /// progress setters. The parameterless constructor passes null, and InitializeRunTimeFields
        /// already reaches the session through SetProgresState, so outside design mode a real
        /// session must be supplied.
        /// </summary>
        private readonly ISession _Session;
        /// <summary>
        /// Backing flag for ContinueCommand, which AccessoriesCommand's predicate also reads.
        /// UpdateCanContinue normally sets it and re-queries both commands. While the
        /// monaural-to-binaural manager is open, CanContinue overwrites it from that manager on
        /// every query.
        /// </summary>
        private bool _IsContinueEnabled;
        /// <summary>
        /// Read only by CanBack. Change it through UpdateCanBack so that BackCommand raises
        /// CanExecuteChanged and the button updates.
        /// </summary>
        private bool _IsBackEnabled;
        /// <summary>
        /// During dongle detection this counts the expected devices already accounted for.
        /// DetectDevices resets it to 0 and pre-counts requested sides that are already connected;
        /// AddDetectedDevice adds one when a reported serial number matches a side that is not yet
        /// connected.
        /// </summary>
        private int _NumDevicesFound;
        /// <summary>
        /// Set by AddDetectedDevice once _NumDevicesFound reaches the number of known devices, at
        /// which point detection is stopped early. DetectDevices clears it at the start of each
        /// run.
        /// </summary>
        private bool _WirelessDevicesFound;
        /// <summary>
        /// Chooses which progress row SetProgresState drives with the requested state: 0 is device
        /// detection, 1 is connect channels, 2 is audiogram and 3 is fitting data, and any other
        /// value marks all four rows Good. It starts at 0 and changes only through
        /// SetProgressStage.
        /// </summary>
        private int _ProgressStage;
        /// <summary>
        /// None of these Register calls passes metadata, so reference-typed and nullable properties
        /// start as null and bool properties start as false. The Is* helpers and the null checks in
        /// the Clear* methods depend on these null defaults.
        /// </summary>
        public static readonly DependencyProperty ConnectionWarningViewModelProperty = DependencyProperty.Register("ConnectionWarningViewModel", typeof(ConnectionWarningViewModel), typeof(ConnectionViewModel));
        public static readonly DependencyProperty ConnectionMonauralToBinauralManagerViewModelProperty = DependencyProperty.Register("ConnectionMonauralToBinauralManagerViewModel", typeof(ConnectionMonauralToBinauralManagerViewModel), typeof(ConnectionViewModel));
        /// <summary>
        /// The shared progress view model is created by PrepareProgress. ClearProgressData keeps it
        /// while it reports IsDoingMultipleSteps, so it can outlive ClearViewModels.
        /// </summary>
        public static readonly DependencyProperty ProgressViewModelProperty = DependencyProperty.Register("ProgressViewModel", typeof(ProgressViewModel), typeof(ConnectionViewModel));
        public static readonly DependencyProperty ConnectionFittingDataCorruptedViewModelProperty = DependencyProperty.Register("ConnectionFittingDataCorruptedViewModel", typeof(ConnectionFittingDataCorruptedViewModel), typeof(ConnectionViewModel));
        public static readonly DependencyProperty ConnectionNotFoundViewModelProperty = DependencyProperty.Register("ConnectionNotFoundViewModel", typeof(ConnectionNotFoundViewModel), typeof(ConnectionViewModel));
        public static readonly DependencyProperty ConnectionAudiogramMismatchManagerViewModelProperty = DependencyProperty.Register("ConnectionAudiogramMismatchManagerViewModel", typeof(ConnectionAudiogramMismatchManagerViewModel), typeof(ConnectionViewModel));
        /// <summary>
        /// This property is registered under the use-connected name but typed as
        /// ConnectionFittingDataMismatchViewModel. PrepareUseConnected reuses that view model with
        /// a different set of choices (Database, InitialFit and optionally Instrument), and
        /// HandleUseConnected maps those choices to state events.
        /// </summary>
        public static readonly DependencyProperty ConnectionUseConnectedViewModelProperty = DependencyProperty.Register("ConnectionUseConnectedViewModel", typeof(ConnectionFittingDataMismatchViewModel), typeof(ConnectionViewModel));
        public static readonly DependencyProperty RightConnectionFittingDataMismatchViewModelProperty = DependencyProperty.Register("RightConnectionFittingDataMismatchViewModel", typeof(ConnectionFittingDataMismatchViewModel), typeof(ConnectionViewModel));
        public static readonly DependencyProperty LeftConnectionFittingDataMismatchViewModelProperty = DependencyProperty.Register("LeftConnectionFittingDataMismatchViewModel", typeof(ConnectionFittingDataMismatchViewModel), typeof(ConnectionViewModel));
        public static readonly DependencyProperty RightConnectionReconfigureViewModelProperty = DependencyProperty.Register("RightConnectionReconfigureViewModel", typeof(ConnectionReconfigureViewModel), typeof(ConnectionViewModel));
        public static readonly DependencyProperty LeftConnectionReconfigureViewModelProperty = DependencyProperty.Register("LeftConnectionReconfigureViewModel", typeof(ConnectionReconfigureViewModel), typeof(ConnectionViewModel));
        public static readonly DependencyProperty ConnectionDeviceUpdateViewModelProperty = DependencyProperty.Register("ConnectionDeviceUpdateViewModel", typeof(ConnectionDeviceUpdateViewModel), typeof(ConnectionViewModel));
        public static readonly DependencyProperty ConnectionClientDataMismatchViewModelProperty = DependencyProperty.Register("ConnectionClientDataMismatchViewModel", typeof(ConnectionClientDataMismatchViewModel), typeof(ConnectionViewModel));
        public static readonly DependencyProperty RightProductProperty = DependencyProperty.Register("RightProduct", typeof(Product), typeof(ConnectionViewModel));
        public static readonly DependencyProperty LeftProductProperty = DependencyProperty.Register("LeftProduct", typeof(Product), typeof(ConnectionViewModel));
        /// <summary>
        /// Both device properties are nullable structs. Null means no device is known for that ear,
        /// which the progress setters show as Waiting when setWaitStateNoDevice is passed, and
        /// which makes SetProductsFromDetected clear that ear's product.
        /// </summary>
        public static readonly DependencyProperty RightDeviceProperty = DependencyProperty.Register("RightDevice", typeof(DetectedDeviceInformation?), typeof(ConnectionViewModel));
        public static readonly DependencyProperty LeftDeviceProperty = DependencyProperty.Register("LeftDevice", typeof(DetectedDeviceInformation?), typeof(ConnectionViewModel));
        public static readonly DependencyProperty RightConnectionProgressProperty = DependencyProperty.Register("RightConnectionProgress", typeof(ConnectionProgress), typeof(ConnectionViewModel));
        public static readonly DependencyProperty LeftConnectionProgressProperty = DependencyProperty.Register("LeftConnectionProgress", typeof(ConnectionProgress), typeof(ConnectionViewModel));
        /// <summary>
        /// ExecuteAddInstrument reads this as the ear to add. PrepareMonauralToBinaural sets it to
        /// the side opposite the connected one, and ClearMonauralToBinaural plus the
        /// normal-detection fallbacks reset it to NO_EARS.
        /// </summary>
        public static readonly DependencyProperty MonauralToBinauralVisibleProperty = DependencyProperty.Register("MonauralToBinauralVisible", typeof(EarSide), typeof(ConnectionViewModel));
        public static readonly DependencyProperty IsAccessoriesVisibleProperty = DependencyProperty.Register("IsAccessoriesVisible", typeof(bool), typeof(ConnectionViewModel));
        /// <summary>
        /// PrepareAudiogramMissing reads this to withhold the in-situ option on both ears. Nothing
        /// in this class sets it.
        /// </summary>
        public static readonly DependencyProperty IsInExpressModeProperty = DependencyProperty.Register("IsInExpressMode", typeof(bool), typeof(ConnectionViewModel));
        public static readonly DependencyProperty PhysicalPropertiesViewModelProperty = DependencyProperty.Register("PhysicalPropertiesViewModel", typeof(PhysicalPropertiesViewModel), typeof(ConnectionViewModel));
        public static readonly DependencyProperty RightFittingRangeProperty = DependencyProperty.Register("RightFittingRange", typeof(PointCollection), typeof(ConnectionViewModel));
        public static readonly DependencyProperty LeftFittingRangeProperty = DependencyProperty.Register("LeftFittingRange", typeof(PointCollection), typeof(ConnectionViewModel));
        public static readonly DependencyProperty LeftACCurveProperty = DependencyProperty.Register("LeftACCurve", typeof(SeriesPoints), typeof(ConnectionViewModel));
        public static readonly DependencyProperty RightACCurveProperty = DependencyProperty.Register("RightACCurve", typeof(SeriesPoints), typeof(ConnectionViewModel));
        public static readonly DependencyProperty IsDetectingWirelessDevicesProperty = DependencyProperty.Register("IsDetectingWirelessDevices", typeof(bool), typeof(ConnectionViewModel));
        public static readonly DependencyProperty IsDeviceDetectionFailedProperty = DependencyProperty.Register("IsDeviceDetectionFailed", typeof(bool), typeof(ConnectionViewModel));
        /// <summary>
        /// InitializeCommands creates every command once, in the constructor. The private setters
        /// keep bindings pointing at the same instances for the life of the view model.
        /// </summary>
        public DelegateCommand BackCommand { get; private set; }

        public DelegateCommand<Window> ContinueCommand { get; private set; }

        public DelegateCommand<ConnectionWindowResults> AccessoriesCommand { get; private set; }

        public DelegateCommand AddInstrumentCommand { get; private set; }

        public DelegateCommand ShowFittingRangeCommand { get; private set; }

        public DelegateCommand ShowProductImagesCommand { get; private set; }

        public DelegateCommand StopSearchCommand { get; private set; }

        public DelegateCommand ReturnToSmartFitCommand { get; private set; }

        /// <summary>
        /// Each Is* helper below only tests whether a decision screen's view model exists. Each
        /// Handle* method clears its screen before it moves the state machine on, which is what
        /// lets ExecuteContinue route the next Continue press correctly.
        /// </summary>
        private bool IsReconfiguring
        {
            get
            {
                return this.RightConnectionReconfigureViewModel != null || this.LeftConnectionReconfigureViewModel != null;
            }
        }

        private bool IsDeviceUpdating
        {
            get
            {
                return this.ConnectionDeviceUpdateViewModel != null;
            }
        }

        private bool IsDeviceMissing
        {
            get
            {
                return this.ConnectionNotFoundViewModel != null;
            }
        }

        private bool IsAudiogramProblem
        {
            get
            {
                return this.ConnectionAudiogramMismatchManagerViewModel != null;
            }
        }

        private bool IsFittingDataCorrupted
        {
            get
            {
                return this.ConnectionFittingDataCorruptedViewModel != null;
            }
        }

        private bool IsUseConnected
        {
            get
            {
                return this.ConnectionUseConnectedViewModel != null;
            }
        }

        private bool IsMonauralToBinaural
        {
            get
            {
                return this.ConnectionMonauralToBinauralManagerViewModel != null;
            }
        }

        /// <summary>
        /// One side is enough: a mismatch screen on either ear sends Continue to
        /// HandleFittingDateProblem, which copes with the other side being null.
        /// </summary>
        private bool IsFittingDateProblem
        {
            get
            {
                return this.RightConnectionFittingDataMismatchViewModel != null || this.LeftConnectionFittingDataMismatchViewModel != null;
            }
        }

        private bool IsClientDataMismatch
        {
            get
            {
                return this.ConnectionClientDataMismatchViewModel != null;
            }
        }

        // this variable holds the side that is requested for detection
        private EarSide _DetectSide = EarSide.BOTH_EARS; 
        private IntPtr HWND_BROADCAST = new IntPtr(0xffff);
        uint L_RETURN = (uint)Win32.RegisterWindowMessage(LEGACY_RETURN);
        private const string LEGACY_RETURN = "LEGACY_RETURN";
        /// <summary>
        /// This is the right-ear target product from the reconfigure screen.
        /// HandleReconfigurtionSelection fills it, then nulls it when no change is needed.
        /// Reconfigure passes it to the progress view model, and InitializeUiStates clears it.
        /// </summary>
        public Product RightReconfigureProduct
        {
            get;
            set;
        }


        public Product LeftReconfigureProduct
        {
            get;
            set;
        }


        /// <summary>
        /// HandleFittingDateProblem rebuilds this from NO_EARS on each pass, adding every ear for
        /// which the user chose the Instrument data.
        /// </summary>
        public EarSide IsReadNeededSide
        {
            get;
            set;
        }

        public bool IsInitialFitRequested
        {
            get;
            set;
        }


        public ConnectionWarningViewModel ConnectionWarningViewModel
        {
            get
            {
                return this.GetValue(ConnectionWarningViewModelProperty) as ConnectionWarningViewModel;
            }

            set
            {
                this.SetValue(ConnectionWarningViewModelProperty, value);
            }
        }

        public ConnectionMonauralToBinauralManagerViewModel ConnectionMonauralToBinauralManagerViewModel
        {
            get
            {
                return this.GetValue(ConnectionMonauralToBinauralManagerViewModelProperty) as ConnectionMonauralToBinauralManagerViewModel;
            }

            set
            {
                this.SetValue(ConnectionMonauralToBinauralManagerViewModelProperty, value);
            }
        }

        public ProgressViewModel ProgressViewModel
        {
            get
            {
                return this.GetValue(ProgressViewModelProperty) as ProgressViewModel;
            }

            set
            {
                this.SetValue(ProgressViewModelProperty, value);
            }
        }

        public ConnectionFittingDataCorruptedViewModel ConnectionFittingDataCorruptedViewModel
        {
            get
            {
                return this.GetValue(ConnectionFittingDataCorruptedViewModelProperty) as ConnectionFittingDataCorruptedViewModel;
            }

            set
            {
                this.SetValue(ConnectionFittingDataCorruptedViewModelProperty, value);
            }
        }

        public ConnectionNotFoundViewModel ConnectionNotFoundViewModel
        {
            get
            {
                return this.GetValue(ConnectionNotFoundViewModelProperty) as ConnectionNotFoundViewModel;
            }

            set
            {
                this.SetValue(ConnectionNotFoundViewModelProperty, value);
            }
        }

        public ConnectionAudiogramMismatchManagerViewModel ConnectionAudiogramMismatchManagerViewModel
        {
            get
            {
                return this.GetValue(ConnectionAudiogramMismatchManagerViewModelProperty) as ConnectionAudiogramMismatchManagerViewModel;
            }

            set
            {
                this.SetValue(ConnectionAudiogramMismatchManagerViewModelProperty, value);
            }
        }

        public ConnectionFittingDataMismatchViewModel ConnectionUseConnectedViewModel
        {
            get
            {
                return this.GetValue(ConnectionUseConnectedViewModelProperty) as ConnectionFittingDataMismatchViewModel;
            }

            set
            {
                this.SetValue(ConnectionUseConnectedViewModelProperty, value);
            }
        }

        public ConnectionFittingDataMismatchViewModel RightConnectionFittingDataMismatchViewModel
        {
            get
            {
                return this.GetValue(RightConnectionFittingDataMismatchViewModelProperty) as ConnectionFittingDataMismatchViewModel;
            }

            set
            {
                this.SetValue(RightConnectionFittingDataMismatchViewModelProperty, value);
            }
        }

        public ConnectionFittingDataMismatchViewModel LeftConnectionFittingDataMismatchViewModel
        {
            get
            {
                return this.GetValue(LeftConnectionFittingDataMismatchViewModelProperty) as ConnectionFittingDataMismatchViewModel;
            }

            set
            {
                this.SetValue(LeftConnectionFittingDataMismatchViewModelProperty, value);
            }
        }

        public ConnectionReconfigureViewModel RightConnectionReconfigureViewModel
        {
            get
            {
                return this.GetValue(RightConnectionReconfigureViewModelProperty) as ConnectionReconfigureViewModel;
            }

            set
            {
                this.SetValue(RightConnectionReconfigureViewModelProperty, value);
            }
        }

        public ConnectionReconfigureViewModel LeftConnectionReconfigureViewModel
        {
            get
            {
                return this.GetValue(LeftConnectionReconfigureViewModelProperty) as ConnectionReconfigureViewModel;
            }

            set
            {
                this.SetValue(LeftConnectionReconfigureViewModelProperty, value);
            }
        }

        public ConnectionDeviceUpdateViewModel ConnectionDeviceUpdateViewModel
        {
            get
            {
                return this.GetValue(ConnectionDeviceUpdateViewModelProperty) as ConnectionDeviceUpdateViewModel;
            }

            set
            {
                this.SetValue(ConnectionDeviceUpdateViewModelProperty, value);
            }
        }

        public ConnectionClientDataMismatchViewModel ConnectionClientDataMismatchViewModel
        {
            get
            {
                return this.GetValue(ConnectionClientDataMismatchViewModelProperty) as ConnectionClientDataMismatchViewModel;
            }

            set
            {
                this.SetValue(ConnectionClientDataMismatchViewModelProperty, value);
            }
        }

        public Product RightProduct
        {
            get
            {
                return this.GetValue(RightProductProperty) as Product;
            }

            set
            {
                this.SetValue(RightProductProperty, value);
            }
        }

        public Product LeftProduct
        {
            get
            {
                return this.GetValue(LeftProductProperty) as Product;
            }

            set
            {
                this.SetValue(LeftProductProperty, value);
            }
        }

        public DetectedDeviceInformation? RightDevice
        {
            get
            {
                return this.GetValue(RightDeviceProperty) as DetectedDeviceInformation?;
            }

            set
            {
                this.SetValue(RightDeviceProperty, value);
            }
        }

        public DetectedDeviceInformation? LeftDevice
        {
            get
            {
                return this.GetValue(LeftDeviceProperty) as DetectedDeviceInformation?;
            }

            set
            {
                this.SetValue(LeftDeviceProperty, value);
            }
        }

        public ConnectionProgress RightConnectionProgress
        {
            get
            {
                return this.GetValue(RightConnectionProgressProperty) as ConnectionProgress;
            }

            set
            {
                this.SetValue(RightConnectionProgressProperty, value);
            }
        }

        public ConnectionProgress LeftConnectionProgress
        {
            get
            {
                return this.GetValue(LeftConnectionProgressProperty) as ConnectionProgress;
            }

            set
            {
                this.SetValue(LeftConnectionProgressProperty, value);
            }
        }

        /// <summary>
        /// Reads the add-side target; see the field registration for who sets it.
        /// </summary>
        public EarSide MonauralToBinauralVisible
        {
            get
            {
                // The as/?? pair turns a missing or non-EarSide stored value into NO_EARS instead
                // of throwing on unboxing.
                return this.GetValue(MonauralToBinauralVisibleProperty) as EarSide? ?? EarSide.NO_EARS;
            }

            set
            {
                this.SetValue(MonauralToBinauralVisibleProperty, value);
            }
        }

        public bool IsAccessoriesVisible
        {
            get
            {
                // The direct cast works because the bool property defaults to false rather than
                // null.
                return (bool)this.GetValue(IsAccessoriesVisibleProperty);
            }

            set
            {
                this.SetValue(IsAccessoriesVisibleProperty, value);
            }
        }

        public bool IsInExpressMode
        {
            get
            {
                return (bool)this.GetValue(IsInExpressModeProperty);
            }

            set
            {
                this.SetValue(IsInExpressModeProperty, value);
            }
        }

        public PhysicalPropertiesViewModel PhysicalPropertiesViewModel
        {
            get
            {
                return this.GetValue(PhysicalPropertiesViewModelProperty) as PhysicalPropertiesViewModel;
            }

            set
            {
                this.SetValue(PhysicalPropertiesViewModelProperty, value);
            }
        }


        public PointCollection RightFittingRange
        {
            get
            {
                return (PointCollection)GetValue(RightFittingRangeProperty);
            }
            set
            {
                SetValue(RightFittingRangeProperty, value);
            }
        }


        public PointCollection LeftFittingRange
        {
            get
            {
                return (PointCollection)GetValue(LeftFittingRangeProperty);
            }
            set
            {
                SetValue(LeftFittingRangeProperty, value);
            }
        }


        public SeriesPoints LeftACCurve
        {
            get
            {
                return (SeriesPoints)GetValue(LeftACCurveProperty);
            }
            set
            {
                SetValue(LeftACCurveProperty, value);
            }
        }


        public SeriesPoints RightACCurve
        {
            get
            {
                return (SeriesPoints)GetValue(RightACCurveProperty);
            }
            set
            {
                SetValue(RightACCurveProperty, value);
            }
        }

        /// <summary>
        /// Only the detection code writes this. DetectDevices sets it to true on the dongle path
        /// and DeviceDetectionCompleted resets it. CanStopSearch reads it to enable Stop Search.
        /// </summary>
        public bool IsDetectingWirelessDevices
        {
            get { return (bool)GetValue(IsDetectingWirelessDevicesProperty); }
            private set { SetValue(IsDetectingWirelessDevicesProperty, value); }
        }

        /// <summary>
        /// SetFailedDeviceDetectionState sets this to true. ClearViewModels and ExecuteContinue
        /// reset it to false.
        /// </summary>
        public bool IsDeviceDetectionFailed
        {
            get { return (bool)GetValue(IsDeviceDetectionFailedProperty); }
            set { SetValue(IsDeviceDetectionFailedProperty, value); }
        }

        /// <summary>
        /// Parameterless form for designers and XAML instantiation. It passes three nulls, so only
        /// the design-mode branch of the main constructor can finish without a session.
        /// </summary>
        public ConnectionViewModel()
            : this(null, null, null)
        {
        }

        /// <summary>
        /// The base class receives the string service and state machine before anything else runs.
        /// _Session is assigned before the initializers because SetProgresState, reached from
        /// InitializeRunTimeFields, reads it. Commands are built before either initializer, so
        /// design-time and run-time instances both expose non-null commands.
        /// </summary>
        public ConnectionViewModel(ISession session, IStringServiceManager stringService, StateMachine connectionStateMachine)
            : base(stringService, connectionStateMachine)
        {
            this._Session = session;
            this.InitializeCommands();
            if (this.IsInDesignMode)
            {
                this.InitializeDesignFields();
            }
            else
            {
                this.InitializeRunTimeFields();
            }
        }

        /// <summary>
        /// Delegates entirely to the session on every call; nothing is cached here.
        /// </summary>
        public bool IsNewProduct()
        {
            return this._Session.CanLoadFromHost();
        }

        /// <summary>
        /// Both progress objects must exist before InitializeUiStates, because SetProgresState
        /// writes directly into their state properties and would fail on null.
        /// </summary>
        private void InitializeRunTimeFields()
        {
            this.AddStrings(typeof(RunTimeStringIDs));
            this.RightConnectionProgress = new ConnectionProgress();
            this.LeftConnectionProgress = new ConnectionProgress();
            this.InitializeUiStates(ConnectionProgressStates.Waiting);
        }

        /// <summary>
        /// Builds a fixed sample for the designer: the right ear is Waiting on every row, the left
        /// ear is Good on every row, two sample products are set and a DBSPL warning with an
        /// Information icon is shown, so the window renders filled in without a session or state
        /// machine.
        /// </summary>
        private void InitializeDesignFields()
        {
            this.AddStrings(typeof(DesignTimeStringIDs));
            this.RightConnectionProgress = new ConnectionProgress();
            this.LeftConnectionProgress = new ConnectionProgress();
            this.RightConnectionProgress.InstrumentState = ConnectionProgressStates.Waiting;
            this.LeftConnectionProgress.InstrumentState = ConnectionProgressStates.Good;
            this.RightConnectionProgress.InstrumentInfoState = ConnectionProgressStates.Waiting;
            this.LeftConnectionProgress.InstrumentInfoState = ConnectionProgressStates.Good;
            this.RightConnectionProgress.FittingDataState = ConnectionProgressStates.Waiting;
            this.LeftConnectionProgress.FittingDataState = ConnectionProgressStates.Good;
            this.RightConnectionProgress.AudiogramState = ConnectionProgressStates.Waiting;
            this.LeftConnectionProgress.AudiogramState = ConnectionProgressStates.Good;

            this.RightProduct = new Product();
            this.RightProduct.ProductName = "PRODUCT NAME";
            this.RightProduct.CORFIG = new HIStyle();
            this.RightProduct.CORFIG.Name = new ObjectName(-1, "NAME");
            this.RightProduct.MainPicturePath = "C:\\Fuse2.6_Talrelio3.6\\DFuse_pvob\\Talrelio3.1Comp\\Src\\Images\\MainPictures\\80-DVI_ANT.jpg";

            this.LeftProduct = new Product();
            this.LeftProduct.IsWireless = false;
            this.LeftProduct.MainPicturePath = "C:\\Fuse2.6_Talrelio3.6\\DFuse_pvob\\Talrelio3.1Comp\\Src\\Images\\MainPictures\\AL_10A_Closed_HP.jpg";

            this.ConnectionWarningViewModel = new ConnectionWarningViewModel();
            this.ConnectionWarningViewModel.RightProductPicturePath = RightProduct.MainPicturePath;
            this.ConnectionWarningViewModel.LeftProductPicturePath = LeftProduct.MainPicturePath;
            this.ConnectionWarningViewModel.WarningState = WarningStates.DBSPL;
            this.ConnectionWarningViewModel.WarningIconState = ConnectionProgressStates.Information;
        }

        /// <summary>
        /// Return is also bound to Continue here. AddInstrument and ReturnToSmartFit get no
        /// predicate, so they stay enabled. The fitting-range and product-image commands always
        /// report that they can execute. Stop Search follows IsDetectingWirelessDevices.
        /// </summary>
        private void InitializeCommands()
        {
            this.BackCommand = new DelegateCommand((c) => this.ExecuteBack(), (c) => this.CanBack(), new KeyGesture(Key.ImeNonConvert));
            this.ContinueCommand = new DelegateCommand<Window>((c) => this.ExecuteContinue(c), (c) => this.CanContinue(c), new KeyGesture(Key.Return));
            this.AccessoriesCommand = new DelegateCommand<ConnectionWindowResults>((c) => this.ExecuteAccessories(c), (c) => this.CanAccessories(c));
            this.AddInstrumentCommand = new DelegateCommand((c) => this.ExecuteAddInstrument());
            this.ShowFittingRangeCommand = new DelegateCommand(this.OnShowFittingRange, this.CanShowFittingRange);
            this.ShowProductImagesCommand = new DelegateCommand(this.OnShowProductImages, this.CanShowProductImages);
            this.StopSearchCommand = new DelegateCommand((c) => this.StopSearch(), (c) => this.CanStopSearch());
            this.ReturnToSmartFitCommand = new DelegateCommand(this.OnSmartFitRequested);
        }


        /// <summary>
        /// Returns the window to a fresh state. The progress rows for the current stage get
        /// connectionState, which defaults to Waiting. Every decision view model is cleared, and
        /// any pending reconfigure targets are dropped. The constructor and ExecuteBack both call
        /// it.
        /// </summary>
        private void InitializeUiStates(ConnectionProgressStates connectionState = ConnectionProgressStates.Waiting)
        {
            // Initialize Ui

            SetProgresState(connectionState);

            this.ClearViewModels();
            this.RightReconfigureProduct = null;
            this.LeftReconfigureProduct = null;
        }

        /// <summary>
        /// Closes every decision screen. Each Clear* method nulls its property, and most of them
        /// dispose the old view model first. ClearProgressData keeps a progress view model that is
        /// still doing multiple steps. The failure flag is reset last so a new attempt starts
        /// clean.
        /// </summary>
        public void ClearViewModels()
        {
            this.ClearAudiogramData();
            this.ClearDeviceNotFoundData();
            this.ClearDeviceUpdateData();
            this.ClearFittingData();
            this.ClearFittingDataCorrupted();
            this.ClearMonauralToBinaural();
            this.ClearProgressData();
            this.ClearReconfigureData();
            this.ClearPhysicalPropertiesData();
            this.ClearUseConnected();
            this.ClearClientDataMismatch();
            this.IsDeviceDetectionFailed = false;
        }

        /// <summary>
        /// Goes beyond ClearViewModels by forgetting both products and both devices. RemoveSide
        /// then marks the current stage Good.
        /// </summary>
        public void Reset()
        {
            this.ClearViewModels();
            this.RemoveSide(EarSide.BOTH_EARS);
        }

        private bool CanBack()
        {
            return this._IsBackEnabled;
        }

        /// <summary>
        /// The UI is reset before the Back event is raised, so the state the machine enters next
        /// does not find stale decision screens or reconfigure targets.
        /// </summary>
        private void ExecuteBack()
        {
            this.InitializeUiStates();
            
            this.StateMachine.SetNextState(ConnectionStateEvents.Back);
        }

        /// <summary>
        /// While the monaural-to-binaural manager is open, its own CanContinue replaces the stored
        /// flag on every query, and Accessories is re-queried because its predicate reads the same
        /// flag. A null window parameter always disables Continue, whatever the flag says.
        /// </summary>
        private bool CanContinue(Window window)
        {
            if (this.IsMonauralToBinaural)
            {
                this._IsContinueEnabled = this.ConnectionMonauralToBinauralManagerViewModel.CanContinue;
                this.AccessoriesCommand.RaiseCanExecuteChanged();
            }

            return window != null && this._IsContinueEnabled;
        }

        /// <summary>
        /// Back is disabled first so it cannot be pressed while the next state runs. The branches
        /// are tested in a fixed priority, so if two screens were open at once, only the first one
        /// in this order would be handled on this press. With no screen open, Continue is a plain
        /// step forward.
        /// </summary>
        private void ExecuteContinue(Window window)
        {
            this.UpdateCanBack(false);
            this.IsDeviceDetectionFailed = false;
            if (this.IsDeviceMissing)
            {
                this.HandleDeviceMissingSelection();
            }
            else if (this.IsReconfiguring)
            {
                this.HandleReconfigurtionSelection();
            }
            else if (this.IsDeviceUpdating)
            {
                this.HandleDeviceUpdateSelection();
            }
            else if (this.IsFittingDataCorrupted)
            {
                this.HandleFittingDataCorrupted();
            }
            else if (this.IsAudiogramProblem)
            {
                this.HandleAudiogramProblem();
            }
            else if (this.IsUseConnected)
            {
                this.HandleUseConnected();
            }
            else if (this.IsMonauralToBinaural)
            {
                this.HandleIsMonauralToBinaural();
            }
            else if (this.IsFittingDateProblem)
            {
                this.HandleFittingDateProblem();
            }
            else if (this.IsClientDataMismatch)
            {
                this.HandleClientDataMismatch();
            }
            else
            {
                this.StateMachine.SetNextState(ConnectionStateEvents.Continue);
            }
        }

        /// <summary>
        /// UseInstrument means the client data should come from the instrument, so the event is
        /// ReadDevice; any other choice keeps the existing data and continues. The choice is read
        /// before ClearClientDataMismatch disposes the view model.
        /// </summary>
        private void HandleClientDataMismatch()
        {
            ConnectionStateEvents nextState = ConnectionStateEvents.Continue;
            if (this.ConnectionClientDataMismatchViewModel.ClientDataMismatchType == ClientDataMismatchTypes.UseInstrument)
            {
                nextState = ConnectionStateEvents.ReadDevice;
            }

            this.ClearClientDataMismatch();
            this.StateMachine.SetNextState(nextState);
        }

        /// <summary>
        /// Turns the per-ear choices into two sets of sides: ears set to Instrument go into
        /// IsReadNeededSide, and ears set to Database go into the state machine's
        /// DateMismatchUseSessionSide. Example: right set to Instrument and left to Database gives
        /// RIGHT_EAR and LEFT_EAR. Both sets start at NO_EARS, so earlier passes leave nothing
        /// behind.
        /// </summary>
        private void HandleFittingDateProblem()
        {
            this.IsReadNeededSide = EarSide.NO_EARS;
            this.StateMachine.DateMismatchUseSessionSide = EarSide.NO_EARS;
            if (this.RightConnectionFittingDataMismatchViewModel != null)
            {
                if (this.RightConnectionFittingDataMismatchViewModel.FittingDataMismatchState == FittingDataMismatchStates.Instrument)
                {
                    this.IsReadNeededSide = this.IsReadNeededSide.GetCombinedSide(EarSide.RIGHT_EAR);
                }
                else if (this.RightConnectionFittingDataMismatchViewModel.FittingDataMismatchState == FittingDataMismatchStates.Database)
                {
                    this.StateMachine.DateMismatchUseSessionSide = this.StateMachine.DateMismatchUseSessionSide.GetCombinedSide(EarSide.RIGHT_EAR);
                }
            }

            if (this.LeftConnectionFittingDataMismatchViewModel != null)
            {
                if (this.LeftConnectionFittingDataMismatchViewModel.FittingDataMismatchState == FittingDataMismatchStates.Instrument)
                {
                    this.IsReadNeededSide = this.IsReadNeededSide.GetCombinedSide(EarSide.LEFT_EAR);
                }
                else if (this.LeftConnectionFittingDataMismatchViewModel.FittingDataMismatchState == FittingDataMismatchStates.Database)
                {
                    this.StateMachine.DateMismatchUseSessionSide = this.StateMachine.DateMismatchUseSessionSide.GetCombinedSide(EarSide.LEFT_EAR);
                }
            }

            this.ClearFittingData();
            this.StateMachine.SetNextState(ConnectionStateEvents.Continue);
        }

        /// <summary>
        /// Detection is stopped before the selection is read so the chosen devices stay fixed. Only
        /// ears that are both visible and confirmed overwrite LeftDevice or RightDevice; other ears
        /// keep their earlier device. Products are rebuilt from the devices before DevicesDetected
        /// fires, and the manager must be read before ClearMonauralToBinaural disposes it.
        /// </summary>
        private void HandleIsMonauralToBinaural()
        {
            this.ConnectionMonauralToBinauralManagerViewModel.StopDetectingDevices();
            EarSide earSideVisible = this.ConnectionMonauralToBinauralManagerViewModel.EarSideVisible;
            if (earSideVisible.ContainsSide(EarSide.LEFT_EAR) && this.ConnectionMonauralToBinauralManagerViewModel.LeftConnectionMonauralToBinauralViewModel.IsConfirmed)
            {
                this.LeftDevice = this.ConnectionMonauralToBinauralManagerViewModel.GetSelectedDevice(EarSide.LEFT_EAR);
            }

            if (earSideVisible.ContainsSide(EarSide.RIGHT_EAR) && this.ConnectionMonauralToBinauralManagerViewModel.RightConnectionMonauralToBinauralViewModel.IsConfirmed)
            {
                this.RightDevice = this.ConnectionMonauralToBinauralManagerViewModel.GetSelectedDevice(EarSide.RIGHT_EAR);
            }

            this.ClearMonauralToBinaural();
            this.SetProductsFromDetected(EarSide.BOTH_EARS);
            this.StateMachine.SetNextState(ConnectionStateEvents.DevicesDetected);
        }

        /// <summary>
        /// Maps the chosen data source to an event: Database gives SynchronizeTempToInstrument,
        /// InitialFit gives InitialFit, Instrument gives ReadDevice, and anything else gives
        /// Failed. For InitialFit, compare mode is turned off in a monaural session, but in a
        /// binaural session only when the screen covered both ears; a one-ear initial fit in a
        /// binaural session leaves IsCompModeSelected as it was.
        /// </summary>
        private void HandleUseConnected()
        {
            ConnectionStateEvents nextState = ConnectionStateEvents.Failed;
            if (this.ConnectionUseConnectedViewModel.FittingDataMismatchState == FittingDataMismatchStates.Database)
            {
                nextState = ConnectionStateEvents.SynchronizeTempToInstrument;
            }
            else if (this.ConnectionUseConnectedViewModel.FittingDataMismatchState == FittingDataMismatchStates.InitialFit)
            {
                if (this._Session.IsBinaural)
                {
                    if (this.ConnectionUseConnectedViewModel.EarSideVisible == EarSide.BOTH_EARS)
                    {
                        this._Session.IsCompModeSelected = false;
                    }
                }
                else
                {
                    this._Session.IsCompModeSelected = false;
                }

                nextState = ConnectionStateEvents.InitialFit;
            }
            else if (this.ConnectionUseConnectedViewModel.FittingDataMismatchState == FittingDataMismatchStates.Instrument)
            {
                nextState = ConnectionStateEvents.ReadDevice;
            }

            this.ClearUseConnected();
            this.StateMachine.SetNextState(nextState);
        }

        /// <summary>
        /// Copy, and Database with a transfer side, both sync the temp data to the instrument.
        /// Database with no transfer side (NO_EARS) uses the session data as it is. Default starts
        /// an initial fit, Reset starts a factory reset, and any state not listed yields Failed.
        /// </summary>
        private void HandleFittingDataCorrupted()
        {
            ConnectionStateEvents nextState = ConnectionStateEvents.Failed;
            switch (this.ConnectionFittingDataCorruptedViewModel.FittingDataCorruptedState)
            {
                case FittingDataCorruptedStates.Copy:
                    nextState = ConnectionStateEvents.SynchronizeTempToInstrument;
                    break;
                case FittingDataCorruptedStates.Database:
                    if (this.ConnectionFittingDataCorruptedViewModel.TransferFromSideForSessionChoice == EarSide.NO_EARS)
                    {
                        nextState = ConnectionStateEvents.UseSession;
                    }
                    else
                    {
                        nextState = ConnectionStateEvents.SynchronizeTempToInstrument;
                    }

                    break;
                case FittingDataCorruptedStates.Default:
                    nextState = ConnectionStateEvents.InitialFit;
                    break;
                case FittingDataCorruptedStates.Reset:
                    nextState = ConnectionStateEvents.StartResetToFactory;
                    break;
            }

            this.ClearFittingDataCorrupted();
            this.StateMachine.SetNextState(nextState);
        }

        /// <summary>
        /// Retry becomes a wireless device replacement when the missing device has no valid serial
        /// number and IsWireless is not false, because such a device cannot be found by serial.
        /// Otherwise it is a plain Retry. Remove turns the session monaural, and any state not
        /// listed yields Failed.
        /// </summary>
        private void HandleDeviceMissingSelection()
        {
            ConnectionStateEvents nextState = ConnectionStateEvents.Failed;
            switch (this.ConnectionNotFoundViewModel.NotConnectedState)
            {
                case NotConnectedStates.Retry:
                    // The test is written as != false rather than == true, so any IsWireless value
                    // other than false takes the replacement path.
                    if (this.ConnectionNotFoundViewModel.HasValidSerialNumber == false && this.ConnectionNotFoundViewModel.IsWireless != false)
                    {
                        nextState = ConnectionStateEvents.ReplaceDeviceWirelessConnection;
                    }
                    else
                    {
                        nextState = ConnectionStateEvents.Retry;
                    }

                    break;
                case NotConnectedStates.Remove:
                    nextState = ConnectionStateEvents.BinauralToMonauralSession;
                    break;
                case NotConnectedStates.Replace:
                    nextState = ConnectionStateEvents.ReplaceDeviceWirelessConnection;
                    break;
                case NotConnectedStates.Simulate:
                    nextState = ConnectionStateEvents.SimulateMissingDevice;
                    break;
                case NotConnectedStates.UseConnected:
                    nextState = ConnectionStateEvents.UseConnected;
                    break;
            }

            this.ClearDeviceNotFoundData();
            this.StateMachine.SetNextState(nextState);
        }

        /// <summary>
        /// First it captures the original and target product for each ear that has a reconfigure
        /// screen, then drops targets that would change nothing, and finally decides whether any
        /// ear still needs reconfiguring. An ear without a screen keeps whatever target it already
        /// held. ClearReconfigureData runs only after all the products have been read from the
        /// screens.
        /// </summary>
        private void HandleReconfigurtionSelection()
        {
            ConnectionStateEvents nextState = ConnectionStateEvents.ReconfigurationNotNeeded;
            if (this.RightConnectionReconfigureViewModel != null)
            {
                this.RightProduct = this.GetOriginalReconfigureProduct(EarSide.RIGHT_EAR);
                this.RightReconfigureProduct = this.GetReconfigureProduct(EarSide.RIGHT_EAR);
            }

            if (this.LeftConnectionReconfigureViewModel != null)
            {
                this.LeftProduct = this.GetOriginalReconfigureProduct(EarSide.LEFT_EAR);
                this.LeftReconfigureProduct = this.GetReconfigureProduct(EarSide.LEFT_EAR);
            }

            // A target with the same product ID as the original is dropped when the ear has no
            // activated product, or when the active product already has that ID. Example: original
            // 10, target 10, right not activated gives RightReconfigureProduct = null.
            if (this.RightReconfigureProduct != null && this.RightReconfigureProduct.ProductID == this.RightProduct.ProductID)
            {
                if (!this._Session.RightProductActivated || this._Session.ActiveProductRight.ProductStore.ProductID == this.RightReconfigureProduct.ProductID)
                {
                    this.RightReconfigureProduct = null;
                }
            }

            if (this.LeftReconfigureProduct != null && this.LeftReconfigureProduct.ProductID == this.LeftProduct.ProductID)
            {
                if (!this._Session.LeftProductActivated || this._Session.ActiveProductLeft.ProductStore.ProductID == this.LeftReconfigureProduct.ProductID)
                {
                    this.LeftReconfigureProduct = null;
                }
            }

            // Determine if there are sides to reconfigure
            if (this.StateMachine.IsReconfigurationMode)
            {
                // In reconfiguration mode an ear counts only if its remaining target differs from
                // the original. Outside that mode, any remaining target is enough. When neither
                // applies, the default ReconfigurationNotNeeded is sent.
                if ((this.RightReconfigureProduct != null && this.RightReconfigureProduct.ProductID != this.RightProduct.ProductID) ||
                    (this.LeftReconfigureProduct != null && this.LeftReconfigureProduct.ProductID != this.LeftProduct.ProductID))
                {
                    nextState = ConnectionStateEvents.ReconfigurationNeeded;
                }
            }
            else
            {
                if (this.RightReconfigureProduct != null || this.LeftReconfigureProduct != null)
                {
                    nextState = ConnectionStateEvents.ReconfigurationNeeded;
                }
            }

            this.ClearReconfigureData();
            this.StateMachine.SetNextState(nextState);
        }

        /// <summary>
        /// The more-information panel is closed before the choice is read. IsUpgrade sends
        /// DeviceUpdateNeeded; otherwise the update is skipped with IgnoreDeviceUpdate, which
        /// PerformIgnoreDeviceUpdate later carries out.
        /// </summary>
        private void HandleDeviceUpdateSelection()
        {
            this.ConnectionDeviceUpdateViewModel.CloseMoreInformation();
            ConnectionStateEvents nextState = ConnectionStateEvents.IgnoreDeviceUpdate;
            if (this.ConnectionDeviceUpdateViewModel.IsUpgrade)
            {
                nextState = ConnectionStateEvents.DeviceUpdateNeeded;
            }

            this.ClearDeviceUpdateData();
            this.StateMachine.SetNextState(nextState);
        }

        /// <summary>
        /// RecalculateGainSide is reset first, so only the mismatch branch can set it; after the
        /// no-audiogram branch it stays NO_EARS. The manager is cleared only after the helper has
        /// read from it.
        /// </summary>
        private void HandleAudiogramProblem()
        {
            this.StateMachine.RecalculateGainSide = EarSide.NO_EARS;
            ConnectionStateEvents nextState;
            if (this.ConnectionAudiogramMismatchManagerViewModel.GetIsNoAudiogramState())
            {
                nextState = this.HandleNoAudiogram();
            }
            else
            {
                nextState = this.HandleAudiogramMismatch();
            }

            this.ClearAudiogramData();
            this.StateMachine.SetNextState(nextState);
        }

        /// <summary>
        /// Writes the per-side choices from the manager into the state machine as sets of sides:
        /// which ears use the device audiogram and which ears need their gain recalculated. The
        /// flow then continues.
        /// </summary>
        private ConnectionStateEvents HandleAudiogramMismatch()
        {
            this.StateMachine.UseDeviceAudiogramSide = this.ConnectionAudiogramMismatchManagerViewModel.GetIsDeviceAudiogramSide();
            this.StateMachine.RecalculateGainSide = this.ConnectionAudiogramMismatchManagerViewModel.GetRecalculateSide();
            return ConnectionStateEvents.Continue;
        }

        /// <summary>
        /// Continue0dB maps to ExitFittingSoftware and MeasureInsitu maps to Insitu. Any other
        /// no-audiogram state falls through to Failed.
        /// </summary>
        private ConnectionStateEvents HandleNoAudiogram()
        {
            ConnectionStateEvents nextState = ConnectionStateEvents.Failed;
            NoAudiogramStates noAudiogramState = this.ConnectionAudiogramMismatchManagerViewModel.GetNoAudiogramState();
            switch (noAudiogramState)
            {
                case NoAudiogramStates.Continue0dB:
                    nextState = ConnectionStateEvents.ExitFittingSoftware;
                    break;
                case NoAudiogramStates.MeasureInsitu:
                    nextState = ConnectionStateEvents.Insitu;
                    break;
            }

            return nextState;
        }

        /// <summary>
        /// Accessories needs three things: Continue enabled, at least one active product in the
        /// session, and not the mixed case where one ear is connected and the other is simulated.
        /// The command parameter is not consulted here.
        /// </summary>
        private bool CanAccessories(ConnectionWindowResults connectionWindowResults)
        {
            if (this._IsContinueEnabled)
            {
                if ((this._Session.ActiveProductRight != null || this._Session.ActiveProductLeft != null) && !this._Session.IsOneSideConnectedOneSideSimulated(EarSide.BOTH_EARS))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Ends the window with the bound result value instead of sending an event to the state
        /// machine.
        /// </summary>
        private void ExecuteAccessories(ConnectionWindowResults connectionWindowResults)
        {
            this.CloseWindow(connectionWindowResults);
        }

        /// <summary>
        /// Both commands are re-queried because Accessories' predicate also reads
        /// _IsContinueEnabled.
        /// </summary>
        private void UpdateCanContinue(bool isEnabled)
        {
            this._IsContinueEnabled = isEnabled;
            this.ContinueCommand.RaiseCanExecuteChanged();
            this.AccessoriesCommand.RaiseCanExecuteChanged();
        }

        private void UpdateCanBack(bool isEnabled)
        {
            this._IsBackEnabled = isEnabled;
            this.BackCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// On the dongle path, when the target ear has no active product yet, this opens the
        /// monaural-to-binaural manager for that ear, starts wireless detection and enables Back so
        /// the search can be left. If that ear already has a product, or another communication
        /// device is in use, the add-side target is cleared and the state machine detects normally.
        /// </summary>
        private void ExecuteAddInstrument()
        {
            EarSide earSide = this.MonauralToBinauralVisible;
            if (this._Session.CommDevicePreference.Value.ID == "FittingDongle:0")
            {
                if (this._Session.GetActiveProduct(earSide) == null)
                {
                    this.UpdateCanBack(true);
                    this.ConnectionMonauralToBinauralManagerViewModel = new ConnectionMonauralToBinauralManagerViewModel(this._Session, this.StringService, this.StateMachine, earSide);
                    this.ConnectionMonauralToBinauralManagerViewModel.StartDetecting();
                }
                else
                {
                    this.MonauralToBinauralVisible = EarSide.NO_EARS;
                    this.StateMachine.SetNextState(ConnectionStateEvents.DetectNormally);
                }
            }
            else
            {
                this.MonauralToBinauralVisible = EarSide.NO_EARS;
                this.StateMachine.SetNextState(ConnectionStateEvents.DetectNormally);
            }
        }

        /// <summary>
        /// Switches every open reconfigure screen to its fitting-range view. OnShowProductImages
        /// switches them back by setting the same flag to false.
        /// </summary>
        private void OnShowFittingRange(object param)
        {
            if (this.LeftConnectionReconfigureViewModel != null)
            {
                this.LeftConnectionReconfigureViewModel.ShowFittingRange = true;
            }

            if (this.RightConnectionReconfigureViewModel != null)
            {
                this.RightConnectionReconfigureViewModel.ShowFittingRange = true;
            }
        }

        private void OnShowProductImages(object param)
        {
            if (this.LeftConnectionReconfigureViewModel != null)
            {
                this.LeftConnectionReconfigureViewModel.ShowFittingRange = false;
            }

            if (this.RightConnectionReconfigureViewModel != null)
            {
                this.RightConnectionReconfigureViewModel.ShowFittingRange = false;
            }
        }

        private bool CanShowFittingRange(object param)
        {
            return true;
        }

        private bool CanShowProductImages(object param)
        {
            return true;
        }

        private bool CanStopSearch()
        {
            return this.IsDetectingWirelessDevices;
        }

        /// <summary>
        /// Only asks the device manager to stop detecting; this method does not touch any state of
        /// its own.
        /// </summary>
        private void StopSearch()
        {
            this.StateMachine.FrameworkController.DeviceManager.StopDetect();
        }

        /// <summary>
        /// The launch delegate is static and may be unset. In that case the request is only logged
        /// and the window stays as it is.
        /// </summary>
        private void OnSmartFitRequested()
        {
            if (MainJALLERIXActions.LaunchMainFittingSoftware != null)
                MainJALLERIXActions.LaunchMainFittingSoftware();
            else
                Logger.LogData("Unable to return to main JALLERIX. It has not been setup");
        }

        /// <summary>
        /// When no screen is open, only the null assignment has any effect.
        /// </summary>
        private void ClearUseConnected()
        {
            if (this.ConnectionUseConnectedViewModel != null)
            {
                this.ConnectionUseConnectedViewModel.Dispose();
            }

            this.ConnectionUseConnectedViewModel = null;
        }

        private void ClearClientDataMismatch()
        {
            if (this.ConnectionClientDataMismatchViewModel != null)
            {
                this.ConnectionClientDataMismatchViewModel.Dispose();
                this.ConnectionClientDataMismatchViewModel = null;
            }
        }

        /// <summary>
        /// A progress view model that reports IsDoingMultipleSteps is kept alive, so a multi-step
        /// run survives ClearViewModels and PrepareProgress. When it is cleared, the DBSPL warning
        /// shown alongside it is removed as well.
        /// </summary>
        internal void ClearProgressData()
        {
            if (this.ProgressViewModel != null && !this.ProgressViewModel.IsDoingMultipleSteps)
            {
                this.ClearConnection132DBWarning();
                this.ProgressViewModel.Dispose();
                this.ProgressViewModel = null;
            }
        }

        /// <summary>
        /// Asks the manager to clear its audiogram data before it is disposed and detached.
        /// </summary>
        internal void ClearAudiogramData()
        {
            if (this.ConnectionAudiogramMismatchManagerViewModel != null)
            {
                this.ConnectionAudiogramMismatchManagerViewModel.ClearAudiogramData();
                this.ConnectionAudiogramMismatchManagerViewModel.Dispose();
                this.ConnectionAudiogramMismatchManagerViewModel = null;
            }
        }

        internal void ClearReconfigureData()
        {
            if (this.RightConnectionReconfigureViewModel != null)
            {
                this.RightConnectionReconfigureViewModel.Dispose();
            }

            if (this.LeftConnectionReconfigureViewModel != null)
            {
                this.LeftConnectionReconfigureViewModel.Dispose();
            }

            this.RightConnectionReconfigureViewModel = null;
            this.LeftConnectionReconfigureViewModel = null;
        }

        internal void ClearDeviceUpdateData()
        {
            if (this.ConnectionDeviceUpdateViewModel != null)
            {
                this.ConnectionDeviceUpdateViewModel.Dispose();
            }

            this.ConnectionDeviceUpdateViewModel = null;
        }

        internal void ClearPhysicalPropertiesData()
        {
            if (this.PhysicalPropertiesViewModel != null)
            {
                this.PhysicalPropertiesViewModel.Dispose();
            }

            this.PhysicalPropertiesViewModel = null;
        }

        /// <summary>
        /// PrepareUseConnected also calls this, so opening the use-connected screen closes any
        /// per-ear date mismatch screens.
        /// </summary>
        internal void ClearFittingData()
        {
            if (this.RightConnectionFittingDataMismatchViewModel != null)
            {
                this.RightConnectionFittingDataMismatchViewModel.Dispose();
            }

            if (this.LeftConnectionFittingDataMismatchViewModel != null)
            {
                this.LeftConnectionFittingDataMismatchViewModel.Dispose();
            }

            this.RightConnectionFittingDataMismatchViewModel = null;
            this.LeftConnectionFittingDataMismatchViewModel = null;
        }

        internal void ClearDeviceNotFoundData()
        {
            if (this.ConnectionNotFoundViewModel != null)
            {
                this.ConnectionNotFoundViewModel.Dispose();
            }

            this.ConnectionNotFoundViewModel = null;
        }

        private void ClearFittingDataCorrupted()
        {
            this.ConnectionFittingDataCorruptedViewModel = null;
        }

        /// <summary>
        /// The add-side target is reset even when no manager exists, so ExecuteAddInstrument and
        /// CanContinue no longer see a pending add.
        /// </summary>
        private void ClearMonauralToBinaural()
        {
            this.MonauralToBinauralVisible = EarSide.NO_EARS;
            if (this.ConnectionMonauralToBinauralManagerViewModel != null)
            {
                this.ConnectionMonauralToBinauralManagerViewModel.Dispose();
                this.ConnectionMonauralToBinauralManagerViewModel = null;
            }
        }

        /// <summary>
        /// Starts a progress run. It clears a finished progress view model, marks the current stage
        /// Good when setState is true, creates a new ProgressViewModel only if none survived (one
        /// that is still doing multiple steps is reused), and locks Continue and Back. With
        /// setState false the progress icons are left untouched.
        /// </summary>
        internal void PrepareProgress(bool setState = true)
        {
            this.ClearProgressData();
            if (setState)
            {
                this.SetProgresState(ConnectionProgressStates.Good);
            }

            if (this.ProgressViewModel == null)
            {
                this.ProgressViewModel = new ProgressViewModel(this._Session, this.StringService, this.StateMachine);
                // The step count is computed only for a newly created view model; a reused
                // multi-step one keeps its existing total.
                this.SetTotalProcessProgressCount();
            }

            this.UpdateCanContinue(false);
            this.UpdateCanBack(false);
        }

        /// <summary>
        /// Counts the steps the progress view will report. In InitialFit, each detected ear without
        /// an active product adds 1, and a Connect initial window adds 2. Connecting hearing
        /// instruments adds 1, and each ear that needs a device read adds 1. Example: InitialFit
        /// with both devices detected, no active products, Connect initial state and no reads gives
        /// 1+1+2 = 4.
        /// </summary>
        private void SetTotalProcessProgressCount()
        {
            if (this.ProgressViewModel != null)
            {
                int totalCount = 0;
                bool isConnectingToSessionDevice = false;
                if (this.StateMachine.ConnectionState == ConnectionStates.InitialFit)
                {
                    if (this.StateMachine.RightDevice != null && this._Session.ActiveProductRight == null)
                    {
                        totalCount++;
                    }

                    if (this.StateMachine.LeftDevice != null && this._Session.ActiveProductLeft == null)
                    {
                        totalCount++;
                    }

                    if (this.StateMachine.InitialState == ConnectionWindowState.Connect)
                    {
                        totalCount += 2;
                    }
                }

                if (this.StateMachine.ConnectionState == ConnectionStates.ConnectHearingInstruments)
                {
                    isConnectingToSessionDevice = true;
                    totalCount++;
                }

                if (this.StateMachine.ReadDeviceNeededSide.ContainsSide(EarSide.RIGHT_EAR))
                {
                    totalCount++;
                }

                if (this.StateMachine.ReadDeviceNeededSide.ContainsSide(EarSide.LEFT_EAR))
                {
                    totalCount++;
                }

                this.ProgressViewModel.TotalProcessCount = totalCount;

                // && binds tighter than ||. The warning check therefore runs when connecting
                // session devices, or when there are no active products outside simulation mode.
                // Otherwise it runs only for a monaural-to-binaural session or when an existing
                // active product is not Active.
                if (isConnectingToSessionDevice || this._Session.HasNoActiveProducts() && !this.StateMachine.IsSimulationMode)
                {
                    this.CheckAndShow132dbWarning();
                }
                else
                {
                    if (this._Session.IsMonauralToBinaural() ||
                       (this._Session.ActiveProductLeft != null && this._Session.ActiveProductLeft.State != ActiveProductState.Active) ||
                       (this._Session.ActiveProductRight != null && this._Session.ActiveProductRight.State != ActiveProductState.Active))
                    {
                        this.CheckAndShow132dbWarning();
                    }
                }

            }
        }

        /// <summary>
        /// Locks both buttons until a later step calls UpdateCanContinue and UpdateCanBack again.
        /// </summary>
        internal void PrepareReentry()
        {
            this.UpdateCanContinue(false);
            this.UpdateCanBack(false);
        }

        /// <summary>
        /// Returns a new list on every call, with Return bound to Continue and Escape bound to
        /// Back, so callers can attach it to their own InputBindings.
        /// </summary>
        public List<KeyBinding> GetKeyBindings()
        {
            List<KeyBinding> result = new List<KeyBinding>
            {
                new KeyBinding(this.ContinueCommand, Key.Return, ModifierKeys.None),
                new KeyBinding(this.BackCommand, Key.Escape, ModifierKeys.None)
            };

            return result;
        }

        /// <summary>
        /// Starts asynchronous detection for side; NO_EARS returns at once without changing
        /// anything. The side is stored in _DetectSide, so the handlers ignore other ears and the
        /// completion handler can check the requested ear. SetDetectDeviceInfo fills the list of
        /// expected devices, then the rows for side show Progress. Handlers are attached just
        /// before DetectAsync so no early event is missed.
        /// </summary>
        internal void DetectDevices(EarSide side = EarSide.BOTH_EARS, bool ignoreSession = false)
        {
            if (side == EarSide.NO_EARS)
                return;

            this._DetectSide = side;

            this.UpdateCanBack(false);
            this.UpdateCanContinue(false);

            List<DetectedDeviceInformation> devices = new List<DetectedDeviceInformation>();
            EarSide connectedSide = this._Session.GetConnectedSide();
            this.SetDetectDeviceInfo(ref devices, side, connectedSide, ignoreSession);
            this.SetProgresState(ConnectionProgressStates.Progress, side);

            this._NumDevicesFound = 0;
            this._WirelessDevicesFound = false;
            int? timeout = null;
            if (this._Session.CommDevicePreference.Value.ID == "FittingDongle:0")
            {
                this.IsDetectingWirelessDevices = true;
                timeout = WIRELESS_DISC_TIME;
                // AddDetectedDevice does not count a match for an ear that is already connected,
                // so requested ears that are already connected are counted here in its place.
                if (side.ContainsSide(EarSide.RIGHT_EAR) && connectedSide.ContainsSide(EarSide.RIGHT_EAR))
                    this._NumDevicesFound++;

                if (side.ContainsSide(EarSide.LEFT_EAR) && connectedSide.ContainsSide(EarSide.LEFT_EAR))
                    this._NumDevicesFound++;
            }

            this.StateMachine.FrameworkController.DeviceManager.DeviceDetected += new DeviceDetectedHandler(this.DeviceManager_DeviceDetected);
            this.StateMachine.FrameworkController.DeviceManager.DetectProcessCompleted += new FuseWorkerCompletedEventHandler(this.DeviceManager_DetectProcessCompleted);
            StateMachine.FrameworkController.DeviceManager.ProgressChanged += DeviceManager_ProgressChanged;
            this.StateMachine.FrameworkController.DeviceManager.DetectAsync(devices, timeout, connectedSide, true);
        }

        private void DeviceManager_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// BOTH_EARS recurses into left and then right. An ear with no session serial number, or
        /// any ear when ignoreSession is set, takes the device manager's last full detection and is
        /// listed only if that has a non-empty serial. Otherwise the session's active product
        /// supplies the device, which is listed even when its serial is empty. With no device at
        /// all on the dongle path, that ear's detection row shows Waiting.
        /// </summary>
        private void SetDetectDeviceInfo(ref List<DetectedDeviceInformation> devices, EarSide side, EarSide alreadyConnectedSide, bool ignoreSession)
        {
            if (side == EarSide.NO_EARS)
                return;

            if (side == EarSide.BOTH_EARS)
            {
                this.SetDetectDeviceInfo(ref devices, EarSide.LEFT_EAR, alreadyConnectedSide, ignoreSession);
                this.SetDetectDeviceInfo(ref devices, EarSide.RIGHT_EAR, alreadyConnectedSide, ignoreSession);
                return;
            }

            if (String.IsNullOrWhiteSpace(this._Session.GetSerialNumber(side)) || ignoreSession)
            {
                this.SetDeviceInfo(side, side == EarSide.RIGHT_EAR ? this.StateMachine.FrameworkController.DeviceManager.RightFullDetectedDevice : this.StateMachine.FrameworkController.DeviceManager.LeftFullDetectedDevice);
                this.SetProductsFromDetected(side);
                if (this.GetDeviceInfo(side) != null)
                {
                    var value = this.GetDeviceInfo(side);
                    if (value != null && String.IsNullOrEmpty(value.Value.SerialNumber) == false)
                    {
                        devices.Add(value.Value);
                    }
                }
            }
            else
            {
                this.SetDeviceInfo(side, this._Session.GetDeviceInfoFromActiveProduct(side));
                this.SetProductsFromDetected(side);
                if (this.GetDeviceInfo(side) != null)
                {
                    var value = this.GetDeviceInfo(side);
                    if (value != null)
                    {
                        devices.Add(value.Value);
                    }
                }
                else
                {
                    if (this._Session.CommDevicePreference.Value.ID == "FittingDongle:0")
                    {
                        this.SetDeviceDetectionState(alreadyConnectedSide, side, ConnectionProgressStates.Waiting, true);
                    }
                }
            }
        }

        /// <summary>
        /// Only a single ear maps to a device; BOTH_EARS and NO_EARS return null, which callers
        /// treat as no device.
        /// </summary>
        private DetectedDeviceInformation? GetDeviceInfo(EarSide side)
        {
            DetectedDeviceInformation? result = null;
            if (side == EarSide.RIGHT_EAR)
            {
                result = this.RightDevice;
            }
            else if (side == EarSide.LEFT_EAR)
            {
                result = this.LeftDevice;
            }

            return result;
        }

        /// <summary>
        /// BOTH_EARS and NO_EARS are ignored, so neither device changes.
        /// </summary>
        private void SetDeviceInfo(EarSide side, DetectedDeviceInformation? value)
        {
            if (side == EarSide.RIGHT_EAR)
            {
                this.RightDevice = value;
            }
            else if (side == EarSide.LEFT_EAR)
            {
                this.LeftDevice = value;
            }
        }

        /// <summary>
        /// On the dongle path, events are matched by serial number against the devices already
        /// known. A match on an ear that is not yet connected raises _NumDevicesFound and turns
        /// that row Good, unless only the other ear is connected. Once the count reaches the number
        /// of known devices, detection stops early. Example: both known, right already connected,
        /// pre-count 1; a left match makes it 2 of 2 and StopDetect runs.
        /// </summary>
        private void AddDetectedDevice(DetectedDeviceInformation deviceInfo)
        {
            EarSide alreadyConnectedSide = this._Session.GetConnectedSide();
            if (this._Session.CommDevicePreference.Value.ID == "FittingDongle:0")
            {
                int availableDevices = 0;
                if (this.RightDevice != null)
                {
                    availableDevices++;
                    if (deviceInfo.SerialNumber == this.RightDevice.Value.SerialNumber)
                    {
                        if (!alreadyConnectedSide.ContainsSide(EarSide.RIGHT_EAR))
                            this._NumDevicesFound++;

                        if (alreadyConnectedSide != EarSide.LEFT_EAR)
                        {
                            this.SetDeviceDetectionState(EarSide.NO_EARS, EarSide.RIGHT_EAR, ConnectionProgressStates.Good, true);
                        }
                    }
                }

                if (this.LeftDevice != null)
                {
                    availableDevices++;
                    if (deviceInfo.SerialNumber == this.LeftDevice.Value.SerialNumber)
                    {
                        if (!alreadyConnectedSide.ContainsSide(EarSide.LEFT_EAR))
                            this._NumDevicesFound++;
                        if (alreadyConnectedSide != EarSide.RIGHT_EAR)
                        {
                            this.SetDeviceDetectionState(EarSide.NO_EARS, EarSide.LEFT_EAR, ConnectionProgressStates.Good, true);
                        }
                    }
                }

                if (this._NumDevicesFound >= availableDevices)
                {
                    _WirelessDevicesFound = true;
                    this.StateMachine.FrameworkController.DeviceManager.StopDetect();
                }
            }
            else
            {
                // On other communication devices the event's own side decides which device it
                // replaces. Any side other than RIGHT_EAR is stored as the left device.
                if (deviceInfo.ConnectedSide == EarSide.RIGHT_EAR)
                {
                    this.RightDevice = deviceInfo;
                    if (alreadyConnectedSide != EarSide.LEFT_EAR)
                    {
                        this.SetDeviceDetectionState(EarSide.NO_EARS, EarSide.RIGHT_EAR, ConnectionProgressStates.Good, true);
                    }
                }
                else
                {
                    this.LeftDevice = deviceInfo;
                    if (alreadyConnectedSide != EarSide.RIGHT_EAR)
                    {
                        this.SetDeviceDetectionState(EarSide.NO_EARS, EarSide.LEFT_EAR, ConnectionProgressStates.Good, true);
                    }
                }
            }

            // Products are rebuilt for both ears after every event, so the pictures follow the
            // devices as they are found.
            this.SetProductsFromDetected(EarSide.BOTH_EARS);
        }

        /// <summary>
        /// Success marks the requested side Good, lets the state machine update wireless detection
        /// and sends DevicesDetected. Any other result marks the side as failed and sends Failed.
        /// In both cases _DetectSide returns to BOTH_EARS and the wireless-detection flag is
        /// cleared, which disables Stop Search.
        /// </summary>
        private void DeviceDetectionCompleted(CommunicationStatusMessage result)
        {
            if (result == CommunicationStatusMessage.Success)
            {
                this.SetProgresState(ConnectionProgressStates.Good, this._DetectSide);
                this.StateMachine.UpdateDeviceDetectionForWireless();
                this.StateMachine.SetNextState(ConnectionStateEvents.DevicesDetected);
            }
            else
            {
                this.SetFailedDeviceDetectionState(this._DetectSide);
                this.StateMachine.SetNextState(ConnectionStateEvents.Failed);
            }

            this._DetectSide = EarSide.BOTH_EARS;
            this.IsDetectingWirelessDevices = false;
        }

        /// <summary>
        /// Unlike the completion path, this shows the failure for both ears and re-enables Continue
        /// and Back so the user can choose what to do.
        /// </summary>
        internal void ShowFailedDeviceDetection()
        {
            this.SetFailedDeviceDetectionState(EarSide.BOTH_EARS);
            this.UpdateCanContinue(true);
            this.UpdateCanBack(true);
        }

        /// <summary>
        /// The rows for side first go to Waiting. When nothing is known at all (no active products
        /// and no devices), the requested side shows Error. Otherwise each ear with an activated
        /// session product shows Error and the other shows Waiting. In both cases an ear that is
        /// already connected stays Good, because SetDeviceDetectionState gives that rule
        /// precedence.
        /// </summary>
        private void SetFailedDeviceDetectionState(EarSide side = EarSide.BOTH_EARS)
        {
            this.SetProgresState(ConnectionProgressStates.Waiting, side);
            
            EarSide alreadyConnectedSide = this._Session.GetConnectedSide();
            if (this._Session.HasNoActiveProducts() && this.RightDevice == null && this.LeftDevice == null)
            {
                this.SetDeviceDetectionState(alreadyConnectedSide, side, ConnectionProgressStates.Error, true);
            }
            else
            {
                if (this._Session.RightProductActivated)
                {
                    this.SetDeviceDetectionState(alreadyConnectedSide, EarSide.RIGHT_EAR, ConnectionProgressStates.Error, true);
                }
                else
                {
                    this.SetDeviceDetectionState(alreadyConnectedSide, EarSide.RIGHT_EAR, ConnectionProgressStates.Waiting, true);
                }

                if (this._Session.LeftProductActivated)
                {
                    this.SetDeviceDetectionState(alreadyConnectedSide, EarSide.LEFT_EAR, ConnectionProgressStates.Error, true);
                }
                else
                {
                    this.SetDeviceDetectionState(alreadyConnectedSide, EarSide.LEFT_EAR, ConnectionProgressStates.Waiting, true);
                }
            }

            this.IsDeviceDetectionFailed = true;
        }

        /// <summary>
        /// With NO_EARS the old screen is still cleared and the buttons enabled, but no not-found
        /// screen opens, so the next Continue takes the plain Continue path.
        /// </summary>
        internal void PrepareDeviceMissing(EarSide side, EarSide alreadyConnectedSide)
        {
            this.ClearDeviceNotFoundData();
            this.SetProgresState(ConnectionProgressStates.Good);

            if (side != EarSide.NO_EARS)
            {
                this.ConnectionNotFoundViewModel = new ConnectionNotFoundViewModel(this._Session, this.StringService, this.StateMachine);
                this.ConnectionNotFoundViewModel.InitializeMissingDevice(side);
            }

            this.UpdateCanBack(true);
            this.UpdateCanContinue(true);
        }

        /// <summary>
        /// Devices and products are rebuilt from the session's active products. The ear to add is
        /// the opposite of the connected side and is written to both the state machine and
        /// MonauralToBinauralVisible. Example: with only the right ear connected, the target is
        /// LEFT_EAR.
        /// </summary>
        internal void PrepareMonauralToBinaural()
        {
            RightDevice = this._Session.GetDeviceInfoFromActiveProduct(EarSide.RIGHT_EAR);
            LeftDevice = this._Session.GetDeviceInfoFromActiveProduct(EarSide.LEFT_EAR);
            this.SetProductsFromDetected(EarSide.BOTH_EARS);
            this.SetProgresState(ConnectionProgressStates.Good);
            this.StateMachine.MonauralToBinauralSide = this.MonauralToBinauralVisible =  this._Session.GetConnectedSide().GetOppositeSide();
            this.UpdateCanBack(true);
            this.UpdateCanContinue(true);
        }

        /// <summary>
        /// Same setup as PrepareMonauralToBinaural, after which the row for the current stage shows
        /// Error.
        /// </summary>
        internal void PrepareMonauralToBinauralFailed()
        {
            this.PrepareMonauralToBinaural();
            this.SetProgresState(ConnectionProgressStates.Error);
        }

        /// <summary>
        /// Opens the manager for side and starts detecting at once. Continue is not set here; while
        /// the manager is open, CanContinue takes its value from the manager.
        /// </summary>
        internal void PrepareReplaceWireless(EarSide side)
        {
            this.UpdateCanBack(true);
            this.ConnectionMonauralToBinauralManagerViewModel = new ConnectionMonauralToBinauralManagerViewModel(this._Session, this.StringService, this.StateMachine, side);
            this.ConnectionMonauralToBinauralManagerViewModel.StartDetecting();
        }

        /// <summary>
        /// Back is locked while the chosen devices are applied, and both products are rebuilt from
        /// them.
        /// </summary>
        internal void SetWirelessDevices(DetectedDeviceInformation? rightDevice, DetectedDeviceInformation? leftDevice)
        {
            this.UpdateCanBack(false);
            this.RightDevice = rightDevice;
            this.LeftDevice = leftDevice;
            this.SetProductsFromDetected(EarSide.BOTH_EARS);
        }

        private void UpdateRightAndLeftDevices(DetectedDeviceInformation? rightDevice, DetectedDeviceInformation? leftDevice)
        {
            foreach (var d in this.StateMachine.FrameworkController.DeviceManager.DetectedDevices)
            {
                if (leftDevice == null && d.SerialNumber == this._Session.ActiveProductLeft.SerialNumber)
                {
                    this.LeftDevice = d;
                    this.RightDevice = rightDevice;
                    break;
                }

                if (rightDevice == null && d.SerialNumber == this._Session.ActiveProductRight.SerialNumber)
                {
                    this.RightDevice = d;
                    this.LeftDevice = leftDevice;
                    break;
                }
            }

            if (this.RightDevice == null)
            {
                if (this.LeftDevice == null && leftDevice != null)
                {
                    this.RightDevice = this._Session.GetDeviceInfoFromActiveProduct(EarSide.RIGHT_EAR);
                    this.LeftDevice = leftDevice;
                }
            }
        }

        /// <summary>
        /// Devices for ears the state machine is simulating are cleared, so ConnectAsync receives
        /// null for them. When the side to connect already equals the session's connected side, no
        /// device call is made and ConnectChannelsCompleted is sent directly. Otherwise the dongle
        /// LEDs are set for the sides being connected and for the idle side before ConnectAsync
        /// starts.
        /// </summary>
        internal void ConnectChannels()
        {
            this.UpdateCanBack(false);
            this.UpdateCanContinue(false);

            EarSide sideToConnect = this.StateMachine.GetDetectedSide();
            sideToConnect = sideToConnect.GetFilteredSide(this.StateMachine.SimulatingOneSide);
            if (this.StateMachine.SimulatingOneSide.ContainsSide(EarSide.RIGHT_EAR))
                this.RightDevice = null;

            if (this.StateMachine.SimulatingOneSide.ContainsSide(EarSide.LEFT_EAR))
                this.LeftDevice = null;
            
            if (sideToConnect == this._Session.GetConnectedSide())
            {
                this.SetProgresState(ConnectionProgressStates.Good);
                this.StateMachine.SetNextState(ConnectionStateEvents.ConnectChannelsCompleted);
            }
            else
            {
                this.SetProgresState(ConnectionProgressStates.Progress);
                var connectedSide = this._Session.GetConnectedSide();
                sideToConnect = sideToConnect.GetFilteredSide(connectedSide);
                this.StateMachine.FrameworkController.DeviceManager.FittingDongleSetLedStatus(sideToConnect, FittingDongleStatus.ConnectedHicHip);
                this.StateMachine.FrameworkController.DeviceManager.FittingDongleSetLedStatus(connectedSide, FittingDongleStatus.Idle);
                this.StateMachine.FrameworkController.DeviceManager.ConnectProcessCompleted += new FuseWorkerCompletedEventHandler(this.DeviceManager_ConnectChannelsCompleted);
                this.StateMachine.FrameworkController.DeviceManager.ConnectAsync(this.RightDevice, this.LeftDevice);
            }
        }

        /// <summary>
        /// Devices are refreshed from the device manager whatever the result. On success, each ear
        /// present is marked OK in the session and its instrument timestamp is copied from
        /// DateModified; PrepareFittingDateMismatch later reads those timestamps. On failure both
        /// ears' dongle LEDs switch to red blink before Failed is sent.
        /// </summary>
        private void ConnectChannelsCompleted(CommunicationStatusMessage result)
        {
            this.RightDevice = this.StateMachine.FrameworkController.DeviceManager.RightFullDetectedDevice;
            this.LeftDevice = this.StateMachine.FrameworkController.DeviceManager.LeftFullDetectedDevice;

            this.SetProductsFromDetected(EarSide.BOTH_EARS);
            this.SetProgresState(ConnectionProgressStates.Good);
            if (result == CommunicationStatusMessage.Success)
            {
                if (this.RightDevice != null)
                {
                    this._Session.RightInstrumentStatus = InstrumentStatus.OK;
                    this._Session.TimestampHIDataRight = this.RightDevice.Value.DateModified;
                }

                if (this.LeftDevice != null)
                {
                    this._Session.LeftInstrumentStatus = InstrumentStatus.OK;
                    this._Session.TimestampHIDataLeft = this.LeftDevice.Value.DateModified;
                }

                this.StateMachine.SetNextState(ConnectionStateEvents.ConnectChannelsCompleted);
            }
            else
            {
                this.StateMachine.FrameworkController.DeviceManager.FittingDongleSetLedStatus(EarSide.BOTH_EARS, FittingDongleStatus.RedBlink);
                this.StateMachine.SetNextState(ConnectionStateEvents.Failed);
            }
        }

        /// <summary>
        /// Buttons are locked and the rows show Progress until
        /// FrameworkController_CreateTempActiveProductsCompleted reports the outcome.
        /// </summary>
        internal void CreateTempProducts()
        {
            this.UpdateCanBack(false);
            this.UpdateCanContinue(false);
            this.SetProgresState(ConnectionProgressStates.Progress);
            this.StateMachine.FrameworkController.CreateTempActiveProductsCompleted += new FuseWorkerCompletedEventHandler(this.FrameworkController_CreateTempActiveProductsCompleted);
            this.StateMachine.FrameworkController.CreateTempActiveProducts(this.RightDevice, this.LeftDevice);
        }

        /// <summary>
        /// The device for tempTransferSide must be set, because .Value on a null device throws. Any
        /// side other than RIGHT_EAR uses the left device.
        /// </summary>
        internal void CreateTempProductSideTransfer(EarSide tempTransferSide)
        {
            this.SetProgresState(ConnectionProgressStates.Progress);

            DetectedDeviceInformation transferDevice;
            if (tempTransferSide == EarSide.RIGHT_EAR)
            {
                transferDevice = this.RightDevice.Value;
            }
            else
            {
                transferDevice = this.LeftDevice.Value;
            }

            this.StateMachine.FrameworkController.CreateTempActiveProductsCompleted += new FuseWorkerCompletedEventHandler(this.FrameworkController_CreateTempActiveProductsCompleted);
            this.StateMachine.FrameworkController.CreateTempActiveProductSideTransfer(tempTransferSide, transferDevice);
        }

        /// <summary>
        /// The rows return to Good whatever the result, so a failure does not leave a spinning
        /// Progress icon behind.
        /// </summary>
        private void CreateTempActiveProductsCompleted(CommunicationStatusMessage result)
        {
            this.SetProgresState(ConnectionProgressStates.Good);
            if (result == CommunicationStatusMessage.Success)
            {
                this.SetProgresState(ConnectionProgressStates.Good);
                this.StateMachine.SetNextState(ConnectionStateEvents.CreateTempActiveProductsCompleted);
            }
            else
            {
                this.StateMachine.SetNextState(ConnectionStateEvents.Failed);
            }
        }

        /// <summary>
        /// Builds device records from the given products. A record keeps the session's serial
        /// number only when that ear is activated with the same product ID; otherwise the serial is
        /// empty. When both devices are known and exactly one ear has an active product, the
        /// existing devices are kept and only the products change. Example: left active, right not,
        /// both devices set, so the devices are untouched.
        /// </summary>
        internal void SetProducts(Product rightProduct, Product leftProduct, bool setConnectionState = true)
        {
            EarSide side = EarSide.NO_EARS;
            bool useSessionDevices = this.LeftDevice != null
                                     && this.RightDevice != null
                                     && (this._Session.ActiveProductsMap[EarSide.LEFT_EAR] != null
                                         && this._Session.ActiveProductsMap[EarSide.RIGHT_EAR] == null
                                         || this._Session.ActiveProductsMap[EarSide.LEFT_EAR] == null
                                         && this._Session.ActiveProductsMap[EarSide.RIGHT_EAR] != null);
            if (rightProduct != null)
            {
                DetectedDeviceInformation rightDevice = new DetectedDeviceInformation();
                rightDevice.DeviceName = rightProduct.GetDeviceName();
                rightDevice.ConnectedSide = EarSide.RIGHT_EAR;
                if (this._Session.RightProductActivated && rightProduct.ProductID == this._Session.ActiveProductRight.ProductStore.ProductID)
                {
                    rightDevice.SerialNumber = this._Session.ActiveProductRight.SerialNumber;
                }
                else
                {
                    rightDevice.SerialNumber = string.Empty;
                }

                if (!useSessionDevices)
                {
                    this.RightDevice = rightDevice;
                }

                RightProduct = rightProduct;
                side = side.GetCombinedSide(EarSide.RIGHT_EAR);
            }

            if (leftProduct != null)
            {
                DetectedDeviceInformation leftDevice = new DetectedDeviceInformation();
                leftDevice.DeviceName = leftProduct.GetDeviceName();
                leftDevice.ConnectedSide = EarSide.LEFT_EAR;
                if (this._Session.LeftProductActivated && leftProduct.ProductID == this._Session.ActiveProductLeft.ProductStore.ProductID)
                {
                    leftDevice.SerialNumber = this._Session.ActiveProductLeft.SerialNumber;
                }
                else
                {
                    leftDevice.SerialNumber = string.Empty;
                }

                if (!useSessionDevices)
                {
                    this.LeftDevice = leftDevice;
                }

                LeftProduct = leftProduct;
                side = side.GetCombinedSide(EarSide.LEFT_EAR);
            }

            if (setConnectionState)
            {
                this.SetProgresState(ConnectionProgressStates.Good);
            }
        }

        /// <summary>
        /// Reuses the not-found screen in its different-device mode, so the next Continue goes
        /// through HandleDeviceMissingSelection.
        /// </summary>
        internal void PrepareWrongDevice(EarSide side)
        {
            this.ClearDeviceNotFoundData();
            this.SetProgresState(ConnectionProgressStates.Good);
            this.ConnectionNotFoundViewModel = new ConnectionNotFoundViewModel(this._Session, this.StringService, this.StateMachine);
            this.ConnectionNotFoundViewModel.InitializeDifferentDevice(side);
            this.UpdateCanContinue(true);
            this.UpdateCanBack(true);
        }

        /// <summary>
        /// forcedDeviceUpdate is passed through to the screen; the user's choice is read later by
        /// HandleDeviceUpdateSelection.
        /// </summary>
        internal void PrepareDeviceUpdate(bool forcedDeviceUpdate, EarSide side)
        {
            this.ClearDeviceUpdateData();
            this.SetProgresState(ConnectionProgressStates.Good);
            this.ConnectionDeviceUpdateViewModel = new ConnectionDeviceUpdateViewModel(this._Session, this.StringService, this.StateMachine);
            this.ConnectionDeviceUpdateViewModel.Initialize(side, forcedDeviceUpdate);
            this.UpdateCanContinue(true);
            this.UpdateCanBack(true);
        }

        /// <summary>
        /// Opens the corrupted-data screen for the given ear and enables both buttons;
        /// HandleFittingDataCorrupted reads the choice.
        /// </summary>
        internal void PrepeareFittingDataCorrupted(EarSide fittingDataCorruptedSide)
        {
            this.SetProgresState(ConnectionProgressStates.Good);
            this.ConnectionFittingDataCorruptedViewModel = new ConnectionFittingDataCorruptedViewModel(this._Session, this.StringService, this.StateMachine);
            this.ConnectionFittingDataCorruptedViewModel.Initialize(fittingDataCorruptedSide);
            this.UpdateCanContinue(true);
            this.UpdateCanBack(true);
        }

        /// <summary>
        /// Reading from the instrument is offered only when canRead is true and the connection
        /// validation does not report a binaural mismatch for that side.
        /// </summary>
        internal void PrepareClientDataMismatch(EarSide clientDataMismatchSide, bool canRead)
        {
            this.SetProgresState(ConnectionProgressStates.Good);
            this.ConnectionClientDataMismatchViewModel = new ConnectionClientDataMismatchViewModel(
                this._Session,
                this.StringService,
                this.StateMachine,
                clientDataMismatchSide,
                this.IsBinauralMismatch(clientDataMismatchSide) == false && canRead);
            this.UpdateCanContinue(true);
            this.UpdateCanBack(true);
        }

        /// <summary>
        /// Without a connection validation object from the controller, no binaural mismatch is
        /// assumed.
        /// </summary>
        private bool IsBinauralMismatch(EarSide side)
        {
            IConnectionValidation cv = this.StateMachine.FrameworkController.GetConnectionValidation();
            if (cv == null)
            {
                return false;
            }

            return cv.IsBinauralMismatch(side);
        }

        /// <summary>
        /// An ear gets a screen only when it has a device and is in side. Continue is enabled only
        /// when the state machine's own product for a shown ear (not this view model's) lists at
        /// least one conversion. Back is always enabled.
        /// </summary>
        internal void PrepareReconfiguration(EarSide side, ProductConversion rightDesiredConversion, ProductConversion leftDesiredConversion)
        {
            this.ClearReconfigureData();
            this.SetProgresState(ConnectionProgressStates.Good);
            bool isLeftReconfigure = false;
            bool isRightReconfigure = false;
            if (this.RightDevice != null && side.ContainsSide(EarSide.RIGHT_EAR))
            {
                this.RightConnectionReconfigureViewModel = new ConnectionReconfigureViewModel(this._Session, this.StringService, this.StateMachine);
                this.RightConnectionReconfigureViewModel.Initialize(EarSide.RIGHT_EAR, this.RightProduct, rightDesiredConversion);
                isRightReconfigure = this.StateMachine.RightProduct.Conversions.Count > 0;
            }

            if (this.LeftDevice != null && side.ContainsSide(EarSide.LEFT_EAR))
            {
                this.LeftConnectionReconfigureViewModel = new ConnectionReconfigureViewModel(this._Session, this.StringService, this.StateMachine);
                this.LeftConnectionReconfigureViewModel.Initialize(EarSide.LEFT_EAR, this.LeftProduct, leftDesiredConversion);
                isLeftReconfigure = this.StateMachine.LeftProduct.Conversions.Count > 0;
            }

            this.UpdateCanContinue(isLeftReconfigure || isRightReconfigure);
            this.UpdateCanBack(true);
        }

        /// <summary>
        /// Unlike PrepareReconfiguration, this performs no device check, passes no desired
        /// conversion, and always enables Continue.
        /// </summary>
        internal void PrepareRecommendedReconfiguration(EarSide reconfigurationRecommendedSide)
        {
            this.ClearReconfigureData();
            this.SetProgresState(ConnectionProgressStates.Good);
            if (reconfigurationRecommendedSide.ContainsSide(EarSide.RIGHT_EAR))
            {
                this.RightConnectionReconfigureViewModel = new ConnectionReconfigureViewModel(this._Session, this.StringService, this.StateMachine);
                this.RightConnectionReconfigureViewModel.Initialize(EarSide.RIGHT_EAR, this.RightProduct);
            }

            if (reconfigurationRecommendedSide.ContainsSide(EarSide.LEFT_EAR))
            {
                this.LeftConnectionReconfigureViewModel = new ConnectionReconfigureViewModel(this._Session, this.StringService, this.StateMachine);
                this.LeftConnectionReconfigureViewModel.Initialize(EarSide.LEFT_EAR, this.LeftProduct);
            }

            this.UpdateCanContinue(true);
            this.UpdateCanBack(true);
        }

        /// <summary>
        /// The view model gets both current products, null as its third argument, and the
        /// configuration singleton. HandlePhysicalPropertiesCompleted clears it afterwards.
        /// </summary>
        internal void PreparePhysicalProperties()
        {
            this.ClearPhysicalPropertiesData();
            this.SetProgresState(ConnectionProgressStates.Good);
            if (this.PhysicalPropertiesViewModel == null)
            {
                this.PhysicalPropertiesViewModel = new PhysicalPropertiesViewModel(this._Session, this.StringService, null, this.RightProduct, this.LeftProduct, ConfigMan.Instance);
            }

            this.UpdateCanContinue(true);
            this.UpdateCanBack(true);
        }

        /// <summary>
        /// PrepareProgress runs first, so ProgressViewModel is non-null here and the buttons are
        /// locked. With no reconfigure target on either ear, Failed is sent instead of starting a
        /// run.
        /// </summary>
        internal void Reconfigure()
        {
            this.PrepareProgress();
            if (this.RightReconfigureProduct != null || this.LeftReconfigureProduct != null)
            {
                this.ProgressViewModel.Reconfigure(this.RightReconfigureProduct, this.LeftReconfigureProduct);
            }
            else
            {
                this.StateMachine.SetNextState(ConnectionStateEvents.Failed);
            }
        }

        internal void HandlePhysicalPropertiesCompleted()
        {
            this.ClearPhysicalPropertiesData();
        }

        /// <summary>
        /// Only non-null full detections replace the devices, so an ear that was not detected again
        /// keeps its previous device and product.
        /// </summary>
        internal void HandleReconfigurationCompleted()
        {
            if (this.StateMachine.FrameworkController.DeviceManager.RightFullDetectedDevice != null)
            {
                this.RightDevice = this.StateMachine.FrameworkController.DeviceManager.RightFullDetectedDevice;
            }

            if (this.StateMachine.FrameworkController.DeviceManager.LeftFullDetectedDevice != null)
            {
                this.LeftDevice = this.StateMachine.FrameworkController.DeviceManager.LeftFullDetectedDevice;
            }

            this.SetProductsFromDetected(EarSide.BOTH_EARS);
            this.SetProgresState(ConnectionProgressStates.Good);
        }

        /// <summary>
        /// Any earlier audiogram screen is cleared first, then the mismatch screen opens for side;
        /// HandleAudiogramMismatch reads the per-side choices.
        /// </summary>
        internal void PrepareAudiogramMismatch(EarSide side)
        {
            this.ClearAudiogramData();
            this.SetProgresState(ConnectionProgressStates.Good);
            this.ConnectionAudiogramMismatchManagerViewModel = new ConnectionAudiogramMismatchManagerViewModel(this._Session, this.StringService, this.StateMachine);
            this.ConnectionAudiogramMismatchManagerViewModel.InitializeAudiogramMismatch(side);
            this.UpdateCanContinue(true);
            this.UpdateCanBack(true);
        }

        /// <summary>
        /// In-situ measurement is offered for an ear only when that ear's product exists, reports
        /// InSituEnabled, and express mode is off.
        /// </summary>
        internal void PrepareAudiogramMissing(EarSide side)
        {
            this.ClearAudiogramData();
            this.ConnectionAudiogramMismatchManagerViewModel = new ConnectionAudiogramMismatchManagerViewModel(this._Session, this.StringService, this.StateMachine);
            this.SetProgresState(ConnectionProgressStates.Good);
            this.ConnectionAudiogramMismatchManagerViewModel.InitializeAudiogramMissing(side, this.RightProduct != null && this.RightProduct.InSituEnabled && this.IsInExpressMode == false, this.LeftProduct != null && this.LeftProduct.InSituEnabled && this.IsInExpressMode == false);
            this.UpdateCanContinue(true);
            this.UpdateCanBack(true);
        }

        /// <summary>
        /// The host time falls back to DateTime.MinValue when the session has none. Instrument
        /// timestamps are read with .Value, so each ear shown needs TimestampHIDataRight or
        /// TimestampHIDataLeft set, as ConnectChannelsCompleted does. canRead adds Instrument as a
        /// choice next to Database. Only BOTH_EARS or an exact single ear opens a screen.
        /// </summary>
        internal void PrepareFittingDateMismatch(EarSide side, bool canRead)
        {
            this.ClearFittingData();
            this.SetProgresState(ConnectionProgressStates.Good);

            DateTime timeStampHostData = DateTime.MinValue;
            if (this._Session.TimestampHostData != null)
            {
                timeStampHostData = this._Session.TimestampHostData.Value.LocalDateTime;
            }

            if (side == EarSide.BOTH_EARS || side == EarSide.RIGHT_EAR)
            {
                this.RightConnectionFittingDataMismatchViewModel = new ConnectionFittingDataMismatchViewModel(this._Session, this.StringService, this.StateMachine);
                this.RightConnectionFittingDataMismatchViewModel.EarSideVisible = EarSide.RIGHT_EAR;
                this.RightConnectionFittingDataMismatchViewModel.Initialize(timeStampHostData, this._Session.TimestampHIDataRight.Value.LocalDateTime, this.IsSatisfyMismatch(EarSide.RIGHT_EAR));
                if (canRead)
                {
                    this.RightConnectionFittingDataMismatchViewModel.SetMismatchedStates(FittingDataMismatchStates.Database, FittingDataMismatchStates.Instrument);
                }
                else
                {
                    this.RightConnectionFittingDataMismatchViewModel.SetMismatchedStates(FittingDataMismatchStates.Database);
                }
            }

            if (side == EarSide.BOTH_EARS || side == EarSide.LEFT_EAR)
            {
                this.LeftConnectionFittingDataMismatchViewModel = new ConnectionFittingDataMismatchViewModel(this._Session, this.StringService, this.StateMachine);
                this.LeftConnectionFittingDataMismatchViewModel.EarSideVisible = EarSide.LEFT_EAR;
                this.LeftConnectionFittingDataMismatchViewModel.Initialize(timeStampHostData, this._Session.TimestampHIDataLeft.Value.LocalDateTime, this.IsSatisfyMismatch(EarSide.LEFT_EAR));
                if (canRead)
                {
                    this.LeftConnectionFittingDataMismatchViewModel.SetMismatchedStates(FittingDataMismatchStates.Database, FittingDataMismatchStates.Instrument);
                }
                else
                {
                    this.LeftConnectionFittingDataMismatchViewModel.SetMismatchedStates(FittingDataMismatchStates.Database);
                }
            }

            this.UpdateCanContinue(true);
            this.UpdateCanBack(true);
        }

        /// <summary>
        /// Compares the active product's IsSatisfyEnabled with the controller's stored flag for
        /// that ear, treating a missing stored value as false. A true result means the two values
        /// differ. BOTH_EARS checks right and then left, stopping at the first difference. NO_EARS
        /// and an ear without an active product return false.
        /// </summary>
        private bool IsSatisfyMismatch(EarSide side)
        {
            bool isSatisfyMatched = false;
            if (side != EarSide.NO_EARS)
            {
                IActiveProduct product = null;
                if (side == EarSide.BOTH_EARS)
                {
                    isSatisfyMatched = this.IsSatisfyMismatch(EarSide.RIGHT_EAR);
                    if (!isSatisfyMatched)
                    {
                        isSatisfyMatched = this.IsSatisfyMismatch(EarSide.LEFT_EAR);
                    }
                }
                else if (side == EarSide.RIGHT_EAR)
                {
                    product = this._Session.ActiveProductRight;
                }
                else if (side == EarSide.LEFT_EAR)
                {
                    product = this._Session.ActiveProductLeft;
                }

                if (product != null)
                {
                    bool isSatisfyEnabled = false;
                    // The value is looked up by a fixed key for the given side and unboxed to bool
                    // only when present.
                    object value = this.StateMachine.FrameworkController.GetFittingSoftWareDataItem(side, "FittingSoftwareData.SatisfyEnabled");
                    if (value != null)
                    {
                        isSatisfyEnabled = (bool)value;
                    }

                    if (product.IsSatisfyEnabled != isSatisfyEnabled)
                    {
                        isSatisfyMatched = true;
                    }
                }
            }

            return isSatisfyMatched;
        }

        /// <summary>
        /// Opens one use-connected screen for side. Host and instrument times stay MinValue when
        /// they are missing or equal to DateTimeOffset.MinValue. For BOTH_EARS only the right
        /// instrument's timestamp is passed to Initialize, although the boot checks below cover
        /// both ears. Database is preselected.
        /// </summary>
        internal void PrepareUseConnected(EarSide side, bool canRead)
        {
            this.ClearFittingData();
            this.SetProgresState(ConnectionProgressStates.Good);
            this.ConnectionUseConnectedViewModel = new ConnectionFittingDataMismatchViewModel(this._Session, this.StringService, this.StateMachine);
            this.ConnectionUseConnectedViewModel.EarSideVisible = side;

            DateTime timeStampHostData = DateTime.MinValue;
            if (this._Session.TimestampHostData != null && this._Session.TimestampHostData != null)
            {
                if (this._Session.TimestampHostData.Value.CompareTo(DateTimeOffset.MinValue) != 0)
                {
                    timeStampHostData = this._Session.TimestampHostData.Value.LocalDateTime;
                }
            }

            // This flag starts true outside simulation mode. It is cleared when an instrument
            // shown has no real timestamp, has a do-not-boot status, or its full detection reports
            // a DoNotBootFlag other than BootOk. Instrument is offered only while it stays true
            // and canRead holds; Database and InitialFit are always offered.
            bool isInitialFitEnabled = !this.StateMachine.IsSimulationMode;
            if (side == EarSide.BOTH_EARS || side == EarSide.RIGHT_EAR)
            {
                DateTime timeStampInstrument = DateTime.MinValue;
                if (this._Session.TimestampHIDataRight != null && this._Session.TimestampHIDataRight != null)
                {
                    if (this._Session.TimestampHIDataRight.Value.CompareTo(DateTimeOffset.MinValue) == 0 || this._Session.RightInstrumentStatus == InstrumentStatus.DoNotBootFlagSet)
                    {
                        isInitialFitEnabled = false;
                    }
                    else
                    {
                        timeStampInstrument = this._Session.TimestampHIDataRight.Value.LocalDateTime;
                    }
                }

                this.ConnectionUseConnectedViewModel.Initialize(timeStampHostData, timeStampInstrument, false);
            }
            else if (side == EarSide.LEFT_EAR)
            {
                DateTime timeStampInstrument = DateTime.MinValue;
                if (this._Session.TimestampHIDataLeft != null && this._Session.TimestampHIDataLeft != null)
                {
                    if (this._Session.TimestampHIDataLeft.Value.CompareTo(DateTimeOffset.MinValue) == 0 || this._Session.LeftInstrumentStatus == InstrumentStatus.DoNotBootFlagSet)
                    {
                        isInitialFitEnabled = false;
                    }
                    else
                    {
                        timeStampInstrument = this._Session.TimestampHIDataLeft.Value.LocalDateTime;
                    }
                }

                this.ConnectionUseConnectedViewModel.Initialize(timeStampHostData, timeStampInstrument, false);
            }

            if (side.ContainsSide(EarSide.RIGHT_EAR))
            {
                if (this.StateMachine.FrameworkController.DeviceManager.RightFullDetectedDevice != null)
                {
                    if (this.StateMachine.FrameworkController.DeviceManager.RightFullDetectedDevice.Value.DoNotBootFlag != FuseDoNotBootFlag.BootOk)
                    {
                        isInitialFitEnabled = false;
                    }
                }
            }

            if (side.ContainsSide(EarSide.LEFT_EAR))
            {
                if (this.StateMachine.FrameworkController.DeviceManager.LeftFullDetectedDevice != null)
                {
                    if (this.StateMachine.FrameworkController.DeviceManager.LeftFullDetectedDevice.Value.DoNotBootFlag != FuseDoNotBootFlag.BootOk)
                    {
                        isInitialFitEnabled = false;
                    }
                }
            }

            if (isInitialFitEnabled && canRead)
            {
                this.ConnectionUseConnectedViewModel.SetMismatchedStates(FittingDataMismatchStates.Database, FittingDataMismatchStates.InitialFit, FittingDataMismatchStates.Instrument);
            }
            else
            {
                this.ConnectionUseConnectedViewModel.SetMismatchedStates(FittingDataMismatchStates.Database, FittingDataMismatchStates.InitialFit);
            }

            this.ConnectionUseConnectedViewModel.FittingDataMismatchState = FittingDataMismatchStates.Database;

            this.UpdateCanContinue(true);
            this.UpdateCanBack(true);
        }

        /// <summary>
        /// The window stops for accessories only when at least one product is wireless: rows Good,
        /// Accessories shown, Continue on and Back off. Without a wireless product the flow
        /// continues straight away.
        /// </summary>
        internal void PrepareFirstFitDone()
        {
            if (this.RightProduct != null && this.RightProduct.IsWireless || this.LeftProduct != null && this.LeftProduct.IsWireless)
            {
                this.SetProgresState(ConnectionProgressStates.Good);

                this.IsAccessoriesVisible = true;
                this.UpdateCanContinue(true);
                this.UpdateCanBack(false);
            }
            else
            {
                this.StateMachine.SetNextState(ConnectionStateEvents.Continue);
            }
        }

        /// <summary>
        /// Buttons are locked and the rows show Progress until DeviceManager_ReadInfoSpaceCompleted
        /// reports the outcome.
        /// </summary>
        internal void ReadInfoSpace(EarSide side)
        {
            this.UpdateCanBack(false);
            this.UpdateCanContinue(false);
            this.SetProgresState(ConnectionProgressStates.Progress);
            this.StateMachine.FrameworkController.DeviceManager.ReadInfoSpaceCompleted += new FuseWorkerCompletedEventHandler(this.DeviceManager_ReadInfoSpaceCompleted);
            this.StateMachine.FrameworkController.DeviceManager.ReadInfospaceAsync(side);
        }

        private void ReadInfoSpaceCompleted(CommunicationStatusMessage result)
        {
            if (result == CommunicationStatusMessage.Success)
            {
                this.StateMachine.SetNextState(ConnectionStateEvents.ReadInfospaceCompleted);
            }
            else
            {
                this.StateMachine.SetNextState(ConnectionStateEvents.Failed);
            }
        }

        /// <summary>
        /// Only a warning carrying the DBSPL flag is removed; other kinds of warning stay on
        /// screen.
        /// </summary>
        internal void ClearConnection132DBWarning()
        {
            if (this.ConnectionWarningViewModel != null && this.ConnectionWarningViewModel.WarningState.HasFlag(WarningStates.DBSPL))
            {
                this.ConnectionWarningViewModel.Dispose();
                this.ConnectionWarningViewModel = null;
            }
        }

        /// <summary>
        /// Any existing DBSPL warning is cleared first, so the warning shown always reflects the
        /// latest check. The validation is asked with two nulls, and picture paths fall back to
        /// empty strings when a product is missing.
        /// </summary>
        internal void CheckAndShow132dbWarning()
        {
            this.ClearConnection132DBWarning();
            if (this.StateMachine != null && this.StateMachine.FrameworkController != null)
            {
                IConnectionValidation cv = this.StateMachine.FrameworkController.GetConnectionValidation();
                if (cv != null)
                {
                    if (cv.ProductExceedsMaxMPO(null, null))
                    {
                        this.ConnectionWarningViewModel = new ConnectionWarningViewModel(this._Session, this.StringService, this.StateMachine);
                        this.ConnectionWarningViewModel.RightProductPicturePath = this.RightProduct?.MainPicturePath ?? String.Empty;
                        this.ConnectionWarningViewModel.LeftProductPicturePath = this.LeftProduct?.MainPicturePath ?? String.Empty;
                        this.ConnectionWarningViewModel.WarningState = WarningStates.DBSPL;
                        this.ConnectionWarningViewModel.WarningIconState = ConnectionProgressStates.Warning;
                    }
                }
            }
        }

        /// <summary>
        /// The completion handler hands the result to the state machine together with the
        /// IgnoreDeviceUpdate event.
        /// </summary>
        internal void PerformIgnoreDeviceUpdate()
        {
            this.SetProgresState(ConnectionProgressStates.Progress);
            this.StateMachine.FrameworkController.IgnoreDeviceUpdateCompletedHandler += new FuseWorkerCompletedEventHandler(this.FrameworkController_IgnoreDeviceUpdateCompleted);
            this.StateMachine.FrameworkController.PerformIgnoreDeviceUpdate();
        }

        /// <summary>
        /// Events with no side, or for an ear outside _DetectSide, are dropped, so a single-ear
        /// detection never changes the other ear.
        /// </summary>
        private void DeviceManager_DeviceDetected(DetectedDeviceInformation deviceInfo)
        {
            if (deviceInfo.ConnectedSide != null)
            {
                if (this._DetectSide.ContainsSide(deviceInfo.ConnectedSide.Value))
                {
                    this.AddDetectedDevice(deviceInfo);
                }
            }
        }

        /// <summary>
        /// Both detection handlers are detached first so the next DetectDevices starts clean. When
        /// exactly one ear was requested and no device is known for it, the result becomes
        /// NoDeviceAttached whatever the device manager reported.
        /// </summary>
        private void DeviceManager_DetectProcessCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            this.StateMachine.FrameworkController.DeviceManager.DeviceDetected -= new DeviceDetectedHandler(this.DeviceManager_DeviceDetected);
            this.StateMachine.FrameworkController.DeviceManager.DetectProcessCompleted -= new FuseWorkerCompletedEventHandler(this.DeviceManager_DetectProcessCompleted);
            CommunicationStatusMessage result = (CommunicationStatusMessage)e.Result;

            if (_DetectSide == EarSide.RIGHT_EAR || _DetectSide == EarSide.LEFT_EAR)
            {
                if (this.GetDeviceInfo(_DetectSide) == null)
                {
                    result = CommunicationStatusMessage.NoDeviceAttached;
                }
            }

            if (this._WirelessDevicesFound && result == CommunicationStatusMessage.Success)
                result = CommunicationStatusMessage.Success;

            this.DeviceDetectionCompleted(result);
        }

        /// <summary>
        /// Detaches itself before acting, so each ConnectAsync pairs one attach with one detach.
        /// </summary>
        private void DeviceManager_ConnectChannelsCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            this.StateMachine.FrameworkController.DeviceManager.ConnectProcessCompleted -= new FuseWorkerCompletedEventHandler(this.DeviceManager_ConnectChannelsCompleted);
            CommunicationStatusMessage result = (CommunicationStatusMessage)e.Result;
            this.ConnectChannelsCompleted(result);
        }

        /// <summary>
        /// Detaches itself before acting; CreateTempProducts and CreateTempProductSideTransfer both
        /// attach this same handler.
        /// </summary>
        private void FrameworkController_CreateTempActiveProductsCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            this.StateMachine.FrameworkController.CreateTempActiveProductsCompleted -= new FuseWorkerCompletedEventHandler(this.FrameworkController_CreateTempActiveProductsCompleted);
            CommunicationStatusMessage result = (CommunicationStatusMessage)e.Result;
            this.CreateTempActiveProductsCompleted(result);
        }

        /// <summary>
        /// Detaches itself, then turns the result into ReadInfospaceCompleted or Failed.
        /// </summary>
        private void DeviceManager_ReadInfoSpaceCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            this.StateMachine.FrameworkController.DeviceManager.ReadInfoSpaceCompleted -= new FuseWorkerCompletedEventHandler(this.DeviceManager_ReadInfoSpaceCompleted);
            CommunicationStatusMessage result = (CommunicationStatusMessage)e.Result;
            this.ReadInfoSpaceCompleted(result);
        }

        /// <summary>
        /// Detaches itself and leaves the interpretation of the result to the state machine.
        /// </summary>
        private void FrameworkController_IgnoreDeviceUpdateCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            this.StateMachine.FrameworkController.IgnoreDeviceUpdateCompletedHandler -= new FuseWorkerCompletedEventHandler(this.FrameworkController_IgnoreDeviceUpdateCompleted);
            this.StateMachine.ProcessNextStatebasedOnOperationResult(ConnectionStateEvents.IgnoreDeviceUpdate, (CommunicationStatusMessage)e.Result);
        }

        /// <summary>
        /// Returns null when the ear has no reconfigure screen, and for BOTH_EARS or NO_EARS.
        /// </summary>
        private Product GetReconfigureProduct(EarSide earSide)
        {
            Product result = null;
            if (earSide == EarSide.RIGHT_EAR && this.RightConnectionReconfigureViewModel != null)
            {
                result = this.RightConnectionReconfigureViewModel.GetReconfigureProduct();
            }
            else if (earSide == EarSide.LEFT_EAR && this.LeftConnectionReconfigureViewModel != null)
            {
                result = this.LeftConnectionReconfigureViewModel.GetReconfigureProduct();
            }

            return result;
        }

        private Product GetOriginalReconfigureProduct(EarSide earSide)
        {
            Product result = null;
            if (earSide == EarSide.RIGHT_EAR && this.RightConnectionReconfigureViewModel != null)
            {
                result = this.RightConnectionReconfigureViewModel.GetOriginalProduct();
            }
            else if (earSide == EarSide.LEFT_EAR && this.LeftConnectionReconfigureViewModel != null)
            {
                result = this.LeftConnectionReconfigureViewModel.GetOriginalProduct();
            }

            return result;
        }

        /// <summary>
        /// BOTH_EARS recurses into right and then left. The product is looked up by device name and
        /// replaced only when none is set or the found product has a different device name, so a
        /// product that matches by name, including one set by SetProducts, is kept. A failed lookup
        /// leaves an existing product in place, while a missing device clears it.
        /// </summary>
        private void SetProductsFromDetected(EarSide side = EarSide.BOTH_EARS)
        {
            if (side == EarSide.NO_EARS)
                return;

            if (side == EarSide.BOTH_EARS)
            {
                this.SetProductsFromDetected(EarSide.RIGHT_EAR);
                this.SetProductsFromDetected(EarSide.LEFT_EAR);
                return;
            }
            
            var value = this.GetDeviceInfo(side);
            if (value != null)
            {
                Product p = Product.GetProductByDeviceName(value.Value, true);
                if (this.GetProduct(side) == null || (p != null && p.GetDeviceName() != this.GetProduct(side).GetDeviceName()))
                {
                    this.SetProduct(side, p);
                }
            }
            else
            {
                this.SetProduct(side, null);
            }
        }

        private Product GetProduct(EarSide side)
        {
            Product result = null;
            if (side == EarSide.RIGHT_EAR)
            {
                result = this.RightProduct;
            }
            else if (side == EarSide.LEFT_EAR)
            {
                result = this.LeftProduct;
            }

            return result;
        }

        private void SetProduct(EarSide side, Product value)
        {
            if (side == EarSide.RIGHT_EAR)
            {
                this.RightProduct = value;
            }
            else if (side == EarSide.LEFT_EAR)
            {
                this.LeftProduct = value;
            }
        }

        /// <summary>
        /// The rows for the current stage are then set to Good; an ear with no device shows Waiting
        /// on rows that are marked Good.
        /// </summary>
        internal void RemoveSide(EarSide removeSide)
        {
            if (removeSide.ContainsSide(EarSide.RIGHT_EAR))
            {
                this.RightProduct = null;
                this.RightDevice = null;
            }

            if (removeSide.ContainsSide(EarSide.LEFT_EAR))
            {
                this.LeftProduct = null;
                this.LeftDevice = null;
            }

            this.SetProgresState(ConnectionProgressStates.Good);
        }

        internal void SetProgressStage(int progressStage)
        {
            this._ProgressStage = progressStage;
        }

        /// <summary>
        /// Closes every decision screen and rebuilds devices and products from the session's active
        /// products, so the window shows what the session still holds.
        /// </summary>
        internal void LostConnection()
        {
            this.ClearViewModels();
            this.RightDevice = this._Session.GetDeviceInfoFromActiveProduct(EarSide.RIGHT_EAR);
            this.LeftDevice = this._Session.GetDeviceInfoFromActiveProduct(EarSide.LEFT_EAR);
            this.SetProductsFromDetected(EarSide.BOTH_EARS);
            this.SetProgresState(ConnectionProgressStates.Good);
        }

        /// <summary>
        /// Rows before the current stage show Good, the stage's own row gets state, and later rows
        /// show Waiting. Example: stage 2 with Progress gives detection Good, connect Good,
        /// audiogram Progress and fitting Waiting. Good and stage rows apply only to ears with a
        /// device, which otherwise show Waiting. The exception is stage 0 with Progress off the
        /// dongle path, where every requested ear shows it.
        /// </summary>
        private void SetProgresState(ConnectionProgressStates state, EarSide side = EarSide.BOTH_EARS)
        {
            EarSide alreadyConnectedSide = this._Session.GetConnectedSide();
            if (this._ProgressStage == 0)
            {
                if (state == ConnectionProgressStates.Progress && this._Session.CommDevicePreference.Value.ID != "FittingDongle:0")
                {
                    this.SetDeviceDetectionState(alreadyConnectedSide, side, state, true, true);
                }
                else
                {
                    this.SetDeviceDetectionState(alreadyConnectedSide, side, state, false, true);
                }

                this.SetConnectChannelsState(alreadyConnectedSide, side, ConnectionProgressStates.Waiting, true);
                this.SetAudiogramState(alreadyConnectedSide, side, ConnectionProgressStates.Waiting, true);
                this.SetFittingState(alreadyConnectedSide, side, ConnectionProgressStates.Waiting, true);
            }
            else if (this._ProgressStage == 1)
            {
                this.SetDeviceDetectionState(alreadyConnectedSide, side, ConnectionProgressStates.Good, false, true);
                this.SetConnectChannelsState(alreadyConnectedSide, side, state, false, true);
                this.SetAudiogramState(alreadyConnectedSide, side, ConnectionProgressStates.Waiting, true);
                this.SetFittingState(alreadyConnectedSide, side, ConnectionProgressStates.Waiting, true);
            }
            else if (this._ProgressStage == 2)
            {
                this.SetDeviceDetectionState(alreadyConnectedSide, side, ConnectionProgressStates.Good, false, true);
                this.SetConnectChannelsState(alreadyConnectedSide, side, ConnectionProgressStates.Good, false, true);
                this.SetAudiogramState(alreadyConnectedSide, side, state, false, true);
                this.SetFittingState(alreadyConnectedSide, side, ConnectionProgressStates.Waiting, true);
            }
            else if (this._ProgressStage == 3)
            {
                this.SetDeviceDetectionState(alreadyConnectedSide, side, ConnectionProgressStates.Good, false, true);
                this.SetConnectChannelsState(alreadyConnectedSide, side, ConnectionProgressStates.Good, false, true);
                this.SetAudiogramState(alreadyConnectedSide, side, ConnectionProgressStates.Good, false, true);
                this.SetFittingState(alreadyConnectedSide, side, state, false, true);
            }
            else
            {
                this.SetDeviceDetectionState(alreadyConnectedSide, side, ConnectionProgressStates.Good, false, true);
                this.SetConnectChannelsState(alreadyConnectedSide, side, ConnectionProgressStates.Good, false, true);
                this.SetAudiogramState(alreadyConnectedSide, side, ConnectionProgressStates.Good, false, true);
                this.SetFittingState(alreadyConnectedSide, side, ConnectionProgressStates.Good, false, true);
            }
        }

        /// <summary>
        /// For each ear, a requested ear that is already connected is forced to Good. Otherwise it
        /// takes state when ignoreDevice is set or it has a device. Failing that,
        /// setWaitStateNoDevice sets Waiting for an ear without a device, even an ear outside side.
        /// The three setters below apply the same rules to the other rows.
        /// </summary>
        private void SetDeviceDetectionState(EarSide connectedSide, EarSide side, ConnectionProgressStates state, bool ignoreDevice = true, bool setWaitStateNoDevice = false)
        {
            if (side.ContainsSide(EarSide.RIGHT_EAR) && connectedSide.ContainsSide(EarSide.RIGHT_EAR))
            {
                this.RightConnectionProgress.InstrumentState = ConnectionProgressStates.Good;
            }
            else
            {
                if (side.ContainsSide(EarSide.RIGHT_EAR) && (ignoreDevice || this.RightDevice != null))
                {
                    this.RightConnectionProgress.InstrumentState = state;
                }
                else if (setWaitStateNoDevice)
                {
                    if (this.RightDevice == null)
                    {
                        this.RightConnectionProgress.InstrumentState = ConnectionProgressStates.Waiting;
                    }
                }
            }

            if (side.ContainsSide(EarSide.LEFT_EAR) && connectedSide.ContainsSide(EarSide.LEFT_EAR))
            {
                this.LeftConnectionProgress.InstrumentState = ConnectionProgressStates.Good;
            }
            else
            {
                if (side.ContainsSide(EarSide.LEFT_EAR) && (ignoreDevice || this.LeftDevice != null))
                {
                    this.LeftConnectionProgress.InstrumentState = state;
                }
                else if (setWaitStateNoDevice)
                {
                    if (this.LeftDevice == null)
                    {
                        this.LeftConnectionProgress.InstrumentState = ConnectionProgressStates.Waiting;
                    }
                }
            }
        }

        /// <summary>
        /// Same rules as SetDeviceDetectionState, applied to the connect-channels row
        /// (InstrumentInfoState).
        /// </summary>
        private void SetConnectChannelsState(EarSide connectedSide, EarSide side, ConnectionProgressStates state, bool ignoreDevice = true, bool setWaitStateNoDevice = false)
        {
            if (side.ContainsSide(EarSide.RIGHT_EAR) && connectedSide.ContainsSide(EarSide.RIGHT_EAR))
            {
                this.RightConnectionProgress.InstrumentInfoState = ConnectionProgressStates.Good;
            }
            else
            {
                if (side.ContainsSide(EarSide.RIGHT_EAR) && (ignoreDevice || this.RightDevice != null))
                {
                    this.RightConnectionProgress.InstrumentInfoState = state;
                }
                else if (setWaitStateNoDevice)
                {
                    if (this.RightDevice == null)
                    {
                        this.RightConnectionProgress.InstrumentInfoState = ConnectionProgressStates.Waiting;
                    }
                }
            }

            if (side.ContainsSide(EarSide.LEFT_EAR) && connectedSide.ContainsSide(EarSide.LEFT_EAR))
            {
                this.LeftConnectionProgress.InstrumentInfoState = ConnectionProgressStates.Good;
            }
            else
            {
                if (side.ContainsSide(EarSide.LEFT_EAR) && (ignoreDevice || this.LeftDevice != null))
                {
                    this.LeftConnectionProgress.InstrumentInfoState = state;
                }
                else if (setWaitStateNoDevice)
                {
                    if (this.LeftDevice == null)
                    {
                        this.LeftConnectionProgress.InstrumentInfoState = ConnectionProgressStates.Waiting;
                    }
                }
            }
        }

        /// <summary>
        /// Same rules as SetDeviceDetectionState, applied to the audiogram row.
        /// </summary>
        private void SetAudiogramState(EarSide connectedSide, EarSide side, ConnectionProgressStates state, bool ignoreDevice = true, bool setWaitStateNoDevice = false)
        {
            if (side.ContainsSide(EarSide.RIGHT_EAR) && connectedSide.ContainsSide(EarSide.RIGHT_EAR))
            {
                this.RightConnectionProgress.AudiogramState = ConnectionProgressStates.Good;
            }
            else
            {
                if (side.ContainsSide(EarSide.RIGHT_EAR) && (ignoreDevice || this.RightDevice != null))
                {
                    this.RightConnectionProgress.AudiogramState = state;
                }
                else if (setWaitStateNoDevice)
                {
                    if (this.RightDevice == null)
                    {
                        this.RightConnectionProgress.AudiogramState = ConnectionProgressStates.Waiting;
                    }
                }
            }

            if (side.ContainsSide(EarSide.LEFT_EAR) && connectedSide.ContainsSide(EarSide.LEFT_EAR))
            {
                this.LeftConnectionProgress.AudiogramState = ConnectionProgressStates.Good;
            }
            else
            {
                if (side.ContainsSide(EarSide.LEFT_EAR) && (ignoreDevice || this.LeftDevice != null))
                {
                    this.LeftConnectionProgress.AudiogramState = state;
                }
                else if (setWaitStateNoDevice)
                {
                    if (this.LeftDevice == null)
                    {
                        this.LeftConnectionProgress.AudiogramState = ConnectionProgressStates.Waiting;
                    }
                }
            }
        }

        /// <summary>
        /// Same rules as SetDeviceDetectionState, applied to the fitting-data row.
        /// </summary>
        private void SetFittingState(EarSide connectedSide, EarSide side, ConnectionProgressStates state, bool ignoreDevice = true, bool setWaitStateNoDevice = false)
        {
            if (side.ContainsSide(EarSide.RIGHT_EAR) && connectedSide.ContainsSide(EarSide.RIGHT_EAR))
            {
                this.RightConnectionProgress.FittingDataState = ConnectionProgressStates.Good;
            }
            else
            {
                if (side.ContainsSide(EarSide.RIGHT_EAR) && (ignoreDevice || this.RightDevice != null))
                {
                    this.RightConnectionProgress.FittingDataState = state;
                }
                else if (setWaitStateNoDevice)
                {
                    if (this.RightDevice == null)
                    {
                        this.RightConnectionProgress.FittingDataState = ConnectionProgressStates.Waiting;
                    }
                }
            }

            if (side.ContainsSide(EarSide.LEFT_EAR) && connectedSide.ContainsSide(EarSide.LEFT_EAR))
            {
                this.LeftConnectionProgress.FittingDataState = ConnectionProgressStates.Good;
            }
            else
            {
                if (side.ContainsSide(EarSide.LEFT_EAR) && (ignoreDevice || this.LeftDevice != null))
                {
                    this.LeftConnectionProgress.FittingDataState = state;
                }
                else if (setWaitStateNoDevice)
                {
                    if (this.LeftDevice == null)
                    {
                        this.LeftConnectionProgress.FittingDataState = ConnectionProgressStates.Waiting;
                    }
                }
            }
        }

        /// <summary>
        /// Detaches the detection and connect handlers in case one of those operations is still
        /// pending when the window goes away.
        /// </summary>
        public void Dispose()
        {
            this.StateMachine.FrameworkController.DeviceManager.DeviceDetected -= new DeviceDetectedHandler(this.DeviceManager_DeviceDetected);
            this.StateMachine.FrameworkController.DeviceManager.DetectProcessCompleted -= new FuseWorkerCompletedEventHandler(this.DeviceManager_DetectProcessCompleted);
            this.StateMachine.FrameworkController.DeviceManager.ConnectProcessCompleted -= new FuseWorkerCompletedEventHandler(this.DeviceManager_ConnectChannelsCompleted);
        }
    }
}
