/*
 * Drives a one-shot check of the Airlink fitting dongle for a WPF dialog. OnTest, bound through
 * TestCommand, puts the device manager into test mode, sets TestState to Progress and starts a
 * three-second DispatcherTimer. When the timer ticks, the firmware version and device type are
 * read, and FirmwareVersion, TestResult and TestState are set from them. LeaveTestMode is called
 * by the owning dialog as it closes. Text comes from string ids, which are registered as
 * design-time tuples or run-time ids depending on IsInDesignMode.
 */
namespace CyveZo.Fuse.UI.CommDeviceTestTools.ViewModels
{
    using System;
    using System.Windows;
    using System.Windows.Threading;

    using CyveZo.Fuse.UI.Support;

    using DomainInterfaces = CyveZo.Fuse.Domain.Interfaces;

    using CyveZo.Fuse.Common;
    using CyveZo.Fuse.FrameWorkController.Interfaces;
    using CyveZo.Fuse.DeviceManager.UI.ViewModels;
    using CyveZo.Fuse.Support;
    using CyveZo.Fuse.Library.StringService;

    /// <summary>
    /// States shown by the dialog; TestState registers no metadata, so it starts at Waiting, the
    /// enum's zero value, until OnTest runs.
    /// </summary>
    public enum TestProgressStates
    {
        Waiting,
        Progress,
        Good,
        Error
    }

    public class AirlinkTestViewModel : BaseViewModel
    {
        #region Constants

        /// <summary>
        /// The static class for all design time string id's
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            /// <summary>
            /// Each tuple pairs a string key with fallback text under id -1, so the designer has
            /// text without a string service.
            /// </summary>
            public static readonly Tuple<string, ObjectName> TestAirlink = new Tuple<string, ObjectName>("TestAirlink", new ObjectName(-1, "Test Airlink"));
            public static readonly Tuple<string, ObjectName> Test = new Tuple<string, ObjectName>("Test", new ObjectName(-1, "Test"));
            public static readonly Tuple<string, ObjectName> Close = new Tuple<string, ObjectName>("Close", new ObjectName(-1, "Close"));
            public static readonly Tuple<string, ObjectName> AirlinkOk = new Tuple<string, ObjectName>("AirlinkOk", new ObjectName(-1, "The Airlink device is working properly."));
            public static readonly Tuple<string, ObjectName> Airlink2Ok = new Tuple<string, ObjectName>("AirlinkOk", new ObjectName(-1, "The Airlink 2 device is working properly."));
            public static readonly Tuple<string, ObjectName> AirlinkFail = new Tuple<string, ObjectName>("AirlinkFail", new ObjectName(-1, "No Airlink device was found. Please ensure the device is plugged into your computer and the drivers have been installed."));
            public static readonly Tuple<string, ObjectName> FirmwareVersion = new Tuple<string, ObjectName>("FirmwareVersion", new ObjectName(-1, "Firmware version:"));
            public static readonly Tuple<string, ObjectName> Unknown = new Tuple<string, ObjectName>("Unknown", new ObjectName(-1, "Unknown"));
        }

        /// <summary>
        /// The static class for all runtime string id's
        /// </summary>
        internal static class RunTimeStringIDs
        {
            /// <summary>
            /// Run-time ids are numeric keys for the string service; timer_Tick uses the same
            /// literal values directly rather than these constants.
            /// </summary>
            public const string TestAirlink = "8226";
            public const string Test = "3112";
            public const string Close = "2874";
            public const string AirlinkOk = "8227";
            public const string Airlink2Ok = "8332";
            public const string AirlinkFail = "8228";
            public const string FirmwareVersion = "8229";
            public const string Unknown = "5812";
        }
        #endregion

        #region Fields

        private readonly DomainInterfaces.ISession _Session;
        private readonly IStringServiceManager _StrService;
        private readonly IFrameWorkController _FrameworkController;
        
        /// <summary>
        /// Starts as an empty string, which is also the value timer_Tick treats as "no device
        /// found".
        /// </summary>
        public static readonly DependencyProperty FirmwareVersionProperty = DependencyProperty.Register("FirmwareVersion", typeof(string), typeof(AirlinkTestViewModel), new PropertyMetadata(string.Empty));

        public string FirmwareVersion
        {
            get { return (string)GetValue(FirmwareVersionProperty); }
            set { SetValue(FirmwareVersionProperty, value); }
        }


        /// <summary>
        /// Holds the localized result message; it is null until a test finishes.
        /// </summary>
        public static readonly DependencyProperty TestResultProperty = DependencyProperty.Register("TestResult", typeof(ObjectName), typeof(AirlinkTestViewModel));

        public ObjectName TestResult
        {
            get { return (ObjectName)GetValue(TestResultProperty); }
            set { SetValue(TestResultProperty, value); }
        }


        public static readonly DependencyProperty TestStateProperty = DependencyProperty.Register("TestState", typeof(TestProgressStates), typeof(AirlinkTestViewModel));

        public TestProgressStates TestState
        {
            get { return (TestProgressStates)GetValue(TestStateProperty); }
            set { SetValue(TestStateProperty, value); }
        }
        #endregion
        public DelegateCommand TestCommand { get; private set; }

        #region Constructors and Destructors

        /// <summary> Initializes a new instance of the <see cref="AirlinkTestViewModel"/> class.</summary>
        public AirlinkTestViewModel()
            : this(null, null, null, null)
        {

        }

        /// <summary>
        /// The parameterless constructor passes nulls here, so every collaborator may be null;
        /// OnTest and LeaveTestMode check for null before they use one.
        /// </summary>
        public AirlinkTestViewModel(IFrameWorkController frameworkController, DomainInterfaces.ISession session, IStringServiceManager stringService, DelegateCommand closeCommand)
            : base(stringService, closeCommand)
        {
            _FrameworkController = frameworkController;
            _Session = session;
            _StrService = stringService;
            if (this.IsInDesignMode == true)
            {
                InitializeDesignFields();
            }
            else
            {
                InitializeRunTimeFields();
            }

            this.CreateCommands();
            TestResult = null;
        }

        #endregion

        #region Other Methods

        private void InitializeDesignFields()
        {
            this.AddStrings(typeof(DesignTimeStringIDs));
        }

        private void InitializeRunTimeFields()
        {
            this.AddStrings(typeof(RunTimeStringIDs));
        }
        #endregion Other Methods

        #region Command Implementation Methods

        /// <summary>
        /// Creates the commands.
        /// </summary>
        private void CreateCommands()
        {
            // The delegate has no CanExecute, so the command can be invoked again while a test is
            // still running.
            TestCommand = new DelegateCommand(delegate () { OnTest(); });
        }
        /// <summary>
        /// Holds the pending delay for the current test, or null when none is running.
        /// </summary>
        DispatcherTimer timer;

        private void OnTest()
        {
            // With no controller or string service, as in design mode, pressing Test does nothing
            // and the state stays as it is.
            if (_FrameworkController != null && _StrService != null)
            {
                // A repeated press drops the earlier timer before it ticks, so only the latest
                // test produces a result.
                if (timer != null)
                {
                    timer.Stop();
                    timer.Tick -= new EventHandler(timer_Tick);
                }
                timer = new DispatcherTimer();
                timer.Tick += new EventHandler(timer_Tick);
                // Gives the device three seconds after entering test mode before its version is
                // read.
                timer.Interval = new TimeSpan(0, 0, 3);
                timer.Start();

                TestState = TestProgressStates.Progress;
                _FrameworkController.DeviceManager.FittingDongleEnterTestMode();
            }
        }

        /// <summary>
        /// Runs on the dispatcher thread, so the dependency properties can be set directly.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            // The timer is used only once: it is stopped, its handler is removed and the field
            // is cleared.
            timer.Stop();
            timer.Tick -= new EventHandler(timer_Tick);
            timer = null;

            try
            {
                FirmwareVersion = _FrameworkController.DeviceManager.FittingDongleGetVersion();

                int deviceType = _FrameworkController.DeviceManager.FittingDongleGetType();

                if (!string.IsNullOrEmpty(FirmwareVersion))
                {
                    // Type 2 selects the "Airlink 2" message; any other type reported with a
                    // version gets the generic success text.
                    if(deviceType == 2)
                    {
                        TestResult = _StrService.GetString("8332");
                    }
                    else
                    {
                        TestResult = _StrService.GetString("8227");
                    }
                    TestState = TestProgressStates.Good;
                }
                else
                {
                    // With no version, the field shows the "Unknown" text and the failure message,
                    // and the state becomes Error.
                    FirmwareVersion = _StrService.GetString("5812").ToString();
                    TestResult = _StrService.GetString("8228");
                    TestState = TestProgressStates.Error;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Safe to call when no test was started; it only requires a controller to be present.
        /// </summary>
        public void LeaveTestMode()
        {
            if (_FrameworkController != null)
            {
                _FrameworkController.FittingDongleLeaveTestMode();
            }
        }
        #endregion Command Implementation Methods
    }
}
