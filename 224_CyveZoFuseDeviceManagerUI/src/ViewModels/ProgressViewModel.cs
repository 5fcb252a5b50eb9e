using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.DeviceAccessLayer;

namespace CyveZo.Fuse.DeviceManager.UI.ViewModels
{
    public partial class ProgressViewModel : ConnectionBaseViewModel
    {
        #region ProgressViewModel Initialization
        /// <summary>
        /// Properties section
        /// These are wrappers to access the internal properties within this class
        /// But are intended as public interfaces.
        /// </summary>
        public static readonly DependencyProperty ProgressProperty = DependencyProperty.Register("Progress", typeof(double), typeof(ProgressViewModel));
        public static readonly DependencyProperty TitleTextProperty = DependencyProperty.Register("TitleText", typeof(ObjectName), typeof(ProgressViewModel));
        public static readonly DependencyProperty WindowTitleProperty = DependencyProperty.Register("WindowTitle", typeof(ObjectName), typeof(ProgressViewModel));
        public static readonly DependencyProperty IsIndeterminateProperty = DependencyProperty.Register("IsIndeterminate", typeof(bool), typeof(ProgressViewModel));
        public static readonly DependencyProperty IsHiddenWithNoProgressProperty = DependencyProperty.Register("IsHiddenWithNoProgress", typeof(bool), typeof(ProgressViewModel));

        /// <summary>
        /// Progress value. 0 - 100
        /// </summary>
        public double Progress
        {
            get { return (double)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }
        /// <summary>
        /// Progress description
        /// </summary>
        public ObjectName TitleText
        {
            get { return (ObjectName)GetValue(TitleTextProperty); }
            set { SetValue(TitleTextProperty, value); }
        }
        /// <summary>
        /// Title of the window
        /// </summary>
        public ObjectName WindowTitle
        {
            get { return (ObjectName)GetValue(WindowTitleProperty); }
            set { SetValue(WindowTitleProperty, value); }
        }
        /// <summary>
        /// Sets the progress bar to indeterminate
        /// </summary>
        public bool IsIndeterminate
        {
            get { return (bool)GetValue(IsIndeterminateProperty); }
            set { SetValue(IsIndeterminateProperty, value); }
        }
        /// <summary>
        /// Hides the progressbar if no progress is made. 0% - , it shows indeterminate 
        /// </summary>
        public bool IsHiddenWithNoProgress
        {
            get { return (bool)GetValue(IsHiddenWithNoProgressProperty); }
            set { SetValue(IsHiddenWithNoProgressProperty, value); }
        }
        /// <summary>
        /// Business Operation result back from the background worker
        /// </summary>
        public CommunicationStatusMessage OperationResult { get; private set; }

        /// <summary>
        /// Used, when more than one progress operation should be done. After each complete operation
        /// the current progress count is increased with one. If CurrentProcessCount = TotalProcessCount
        /// the process is complete
        /// </summary>
        public int TotalProcessCount { get; set; }       
        /// <summary>
        /// Indicates if the current process requires multiple progress step operations
        /// </summary>
        public bool IsDoingMultipleSteps
        {
            get
            {
                // False for the default single step (TotalProcessCount = 1). It also turns false
                // as soon as the step count reaches the total, so the report that completes the
                // last step and any later reports show the raw percentage again.
                return TotalProcessCount > 1 &&  _CurrentProcessCount < TotalProcessCount;
            }
        }
        #endregion

        #region Fields

        /// <summary>
        /// Holds information about the list of available clients and chosen client
        /// </summary>
        private ISession _Session;
        private IFrameWorkController _FrameWorkController;
        /// <summary>
        /// Used for multiple step progress operations
        /// </summary>
        private int _CurrentProcessCount;
        /// <summary>
        /// Compared with exact equality against the reported percentage, so only a report of
        /// exactly 100 counts as a finished step.
        /// </summary>
        private double PROGRESS_COMPLETE = 100d;

        #endregion

        #region Strings

        // This view has no run-time string IDs; the class registers none.
        internal static class RunTimeStringIDs
        {
        }

        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> TitleText = new Tuple<string, ObjectName>("TitleText", new ObjectName(-1L, "Im Doing Something Special...I'll finish when I'm ready"));
            public static readonly Tuple<string, ObjectName> Progress = new Tuple<string, ObjectName>("Progress", new ObjectName(-1L, "Progress"));
            public static readonly Tuple<string, ObjectName> LoadingProductCataog = new Tuple<string, ObjectName>("LoadingProductCataog", new ObjectName(-1L, "LoadingProductCataog...."));
        }

        #endregion

        #region Progress UI functions
        /// <summary>
        /// Default constructor
        /// </summary>
        public ProgressViewModel() :
            this(null, null, null, null)
        {  }

        /// <summary>
        /// The Progress window will act as a modal, listening for ProgressChanged event
        /// from FrameWorkController.
        /// </summary>
        /// <param name="session">The user session</param>
        /// <param name="stringService">The string service</param>
        /// <param name="closeCommand">Command, that will be executed after exiting the window when background worker is completed</param>
        public ProgressViewModel(ISession session, IStringServiceManager stringService, DelegateCommand closeCommand) :
            this(session, stringService, null, closeCommand) { }

        /// <summary>
        /// The Progress window will act as a modal, listening for ProgressChanged event
        /// from FrameWorkController.
        /// </summary>
        /// <param name="session">The user session</param>
        /// <param name="stringService">The string service</param>
        /// <param name="stateMachine">The state machine, that is controlling view navigation</param>
        public ProgressViewModel(ISession session, IStringServiceManager stringService, StateMachine stateMachine) :
            this(session, stringService, stateMachine, stateMachine != null ? stateMachine.CloseCommand : null) { }

        /// <summary>
        /// The Progress window will act as a modal, listening for ProgressChanged event
        /// from FrameworkController.
        /// </summary>
        /// <param name="session">The user session</param>
        /// <param name="stringService">The string service</param>
        /// <param name="stateMachine">The state machine, that is controlling view navigation</param>
        /// <param name="closeCommand">Command, that will be executed after exiting the window when background worker is completed</param>
        public ProgressViewModel(ISession session, IStringServiceManager stringService, StateMachine stateMachine, DelegateCommand closeCommand) :
            base(stringService, stateMachine, closeCommand)
        {
            _Session = session;
            StateMachine = stateMachine;
            // The design-time branch fills sample values so the view shows content in the
            // designer.
            if (IsInDesignMode) { InitializeDesignFields(); }
            else { InitializeRunTimeFields(); }
            // A single step by default. Callers raise TotalProcessCount afterwards to spread the
            // bar across several operations.
            TotalProcessCount = 1;
            _CurrentProcessCount = 0;
        }

        /// <summary>
        /// Sets the RunTime values of the local variables
        /// </summary>
        private void InitializeRunTimeFields()
        {
            AddStrings(typeof(RunTimeStringIDs));
            // Set window title with String Service
            WindowTitle = DesignTimeStringIDs.Progress.Item2;
        }
        /// <summary>
        /// Sets the local variables to be used in the Designer
        /// </summary>
        private void InitializeDesignFields()
        {
            AddStrings(typeof(DesignTimeStringIDs));
            Progress = 48.6;
            WindowTitle = DesignTimeStringIDs.Progress.Item2;
            TitleText = DesignTimeStringIDs.TitleText.Item2;
            IsHiddenWithNoProgress = false;
        }

        /// <summary>
        /// Run RDA process to simulate Products
        /// </summary>
        public void SimulateProducts(EarSide side)
        {
            // Progress is reset only for a single-step run. During a multi-step run it keeps the
            // total built up by earlier steps, so the bar does not jump back to 0 between steps.
            if (!IsDoingMultipleSteps) { Progress = 0; }
            StateMachine.FrameworkController.ProgressChanged += new ProgressChangedEventHandler(ProgressViewModel_ProgressChanged);
            StateMachine.FrameworkController.SimulateCompletedHandler += new FuseWorkerCompletedEventHandler(FrameworkController_SimulateCompletedHandler);
            StateMachine.FrameworkController.Simulate(StateMachine.RightDevice, StateMachine.LeftDevice, side);
        }
        /// <summary>
        /// Called when RDA is complete
        /// Check:
        /// 1. If operation was succesful
        /// 2. Not succesful - go back to welcome
        /// </summary>
        /// <param name="result">Operation result</param>
        private void SimulateProductsCompleted(CommunicationStatusMessage result)
        {
            if (result == CommunicationStatusMessage.Success)
                StateMachine.SetNextState(ConnectionStateEvents.InitialFitCompleted);
            else
                StateMachine.SetNextState(ConnectionStateEvents.Failed);
        }

        /// <summary>
        /// Looks for connected hearing insturment until a connection is made or no more devices are detected.
        /// </summary>
        public void ConnectStageTwo()
        {
            // Progress is reset only when not doing multiple steps, for the same reason as in
            // SimulateProducts.
            if(!IsDoingMultipleSteps) { Progress = 0; }  
            StateMachine.FrameworkController.ProgressChanged += new ProgressChangedEventHandler(ProgressViewModel_ProgressChanged);
            StateMachine.FrameworkController.ConnectProcessCompleted += new FuseWorkerCompletedEventHandler(FrameworkController_ConnectProcessCompleted);
            CommunicationStatusMessage status = StateMachine.FrameworkController.ConnectHearingInstruments();

            // If the connect call itself reports an error, both handlers are removed before moving
            // to Failed. A completion event raised later then cannot drive the state machine a
            // second time.
            if (status != CommunicationStatusMessage.Success)
            {
                StateMachine.FrameworkController.ProgressChanged -= ProgressViewModel_ProgressChanged;
                StateMachine.FrameworkController.ConnectProcessCompleted -= FrameworkController_ConnectProcessCompleted;
                StateMachine.SetNextState(ConnectionStateEvents.Failed);
            }
        }
        /// <summary>
        /// Reconfigure back end device.
        /// </summary>
        public void Reconfigure(Product rightProduct, Product leftProduct)
        {
            Progress = 0;
            StateMachine.FrameworkController.ProgressChanged += new ProgressChangedEventHandler(ProgressViewModel_ProgressChanged);
            StateMachine.FrameworkController.ReconfigureProcessCompleted += FrameworkController_ReconfigureProcessCompleted;
            // The last argument is true only outside simulation mode.
            StateMachine.FrameworkController.Reconfigure(rightProduct, leftProduct, !StateMachine.IsSimulationMode);
        }

        /// <summary>
        /// Upgrade Device firmware
        /// </summary>
        public void DeviceUpdate()
        {
            // Each side pairs the device as detected with the device it should become. RestoreData
            // is always requested.
            DeviceUpdateData updateData = new DeviceUpdateData
            {
                LeftDeviceDetected = StateMachine.FrameworkController.DeviceManager.LeftFullDetectedDevice,
                LeftDeviceUpdate = GetUpdateDevice(StateMachine.FrameworkController.DeviceManager.LeftFullDetectedDevice),
                RightDeviceDetected = StateMachine.FrameworkController.DeviceManager.RightFullDetectedDevice,
                RightDeviceUpdate = GetUpdateDevice(StateMachine.FrameworkController.DeviceManager.RightFullDetectedDevice),
                RestoreData = true
            };

            Progress = 0;

            // Register for DeviceUpgradeProcessCompleted directly before calling UpdateDevice
            // This is due to that DeviceUpload might on forehand have been registrered and made its call before
            StateMachine.FrameworkController.DeviceUpgradeProcessCompleted += new FuseWorkerCompletedEventHandler(DeviceManager_DeviceUpgradeProcessCompleted);
            StateMachine.FrameworkController.ProgressChanged += new ProgressChangedEventHandler(ProgressViewModel_ProgressChanged);
            StateMachine.FrameworkController.UpdateDevice(updateData);
        }

        /// <summary>
        /// Returns the detected device renamed to its upgrade product's device name. Returns null
        /// when no device was detected or no upgrade product was found.
        /// </summary>
        private DetectedDeviceInformation? GetUpdateDevice(DetectedDeviceInformation? originalDevice)
        {
            DetectedDeviceInformation? detectedDevice = null;

            if (originalDevice.HasValue)
            {
                DetectedDeviceInformation origDevice = originalDevice.Value;
                // originalDevice is a nullable struct, so origDevice is a copy. Renaming it never
                // changes the device held by DeviceManager.
                Product product = (Product)(Product.GetUpgradeProductByDeviceName(origDevice).GetPlatformUpgrade());
                if (product != null)
                {
                    origDevice.DeviceName = product.GetDeviceName();
                    detectedDevice = origDevice;
                }
            }

            return detectedDevice;
        }

        /// <summary>
        /// Put devices asleep, reads hearing instruments, gets serial number
        /// Create new run data in the database
        /// </summary>
        public void ReadAdl(EarSide side, EarSide satisfyUseSessionSide)
        {
            StateMachine.FrameworkController.ProgressChanged += new ProgressChangedEventHandler(ProgressViewModel_ProgressChanged);
            StateMachine.FrameworkController.ADLReadCompleted += new FuseWorkerCompletedEventHandler(FrameworkController_ADLReadCompleted);
            StateMachine.FrameworkController.ReadADL(side, satisfyUseSessionSide);
        }
        /// <summary>
        /// Checks the virtual instruments
        /// </summary>
        /// <param name="side"></param>
        public void SatisfyCheck(EarSide side)
        {
            StateMachine.FrameworkController.ProgressChanged += new ProgressChangedEventHandler(ProgressViewModel_ProgressChanged);
            StateMachine.FrameworkController.SatisfyCompletionCheckCompleted += new FuseWorkerCompletedEventHandler(FrameworkController_SatisfyCompletionCheckCompleted);
            StateMachine.FrameworkController.SatisfyCompletionCheck(side);
        }
        /// <summary>
        /// Reads the hearing instruments from the back end
        /// </summary>
        public void ReadDevices(EarSide side, EarSide satisfyUseSessionSide = EarSide.NO_EARS)
        {
            // Progress is reset only when not doing multiple steps, so a running multi-step total
            // survives a read step.
            if (!IsDoingMultipleSteps) { Progress = 0; }
            StateMachine.FrameworkController.ProgressChanged += new ProgressChangedEventHandler(ProgressViewModel_ProgressChanged);
            StateMachine.FrameworkController.ReadProcessCompleted += new FuseWorkerCompletedEventHandler(FrameworkController_ReadProcessCompleted);
            StateMachine.FrameworkController.ReadHearingInstruments(side, satisfyUseSessionSide, false);
        }

        /// <summary>
        /// Updates data in the instrument with the client data
        /// </summary>
        /// <param name="side">The side to update</param>
        public void SynchronizeTempToInstrument(EarSide side)
        {
            Progress = 0;
            StateMachine.FrameworkController.ProgressChanged += ProgressViewModel_ProgressChanged;
            StateMachine.FrameworkController.SynchronizeTempToInstrumentCompleted += new FuseWorkerCompletedEventHandler(FrameworkController_SynchronizeTempToInstrumentCompleted);
            StateMachine.FrameworkController.SynchronizeTempToInstrument(side);
        }

        /// <summary>
        /// A string UserState is wrapped in a new ObjectName. Any other type, including null,
        /// yields null, so TitleText is cleared.
        /// </summary>
        private ObjectName GetObjectName(object txtObject)
        {
            ObjectName objectName = null;
            if (txtObject is ObjectName) { objectName = (ObjectName)txtObject; }
            else if (txtObject is string) { objectName = new ObjectName(); objectName.StringValue = (string)txtObject; }
            return objectName;
        }

        #endregion

        #region Event handlers
        /// <summary>
        /// Process completed events.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FrameworkController_SimulateCompletedHandler(object sender, FuseWorkerCompletedEventArgs e)
        {
            // Every completion handler first removes itself and the progress handler. Each start
            // method adds them again with +=, so leaving them attached would stack duplicates and
            // run the state transition several times on the next operation.
            StateMachine.FrameworkController.ProgressChanged -= ProgressViewModel_ProgressChanged;
            StateMachine.FrameworkController.SimulateCompletedHandler -= FrameworkController_SimulateCompletedHandler;
            StateMachine.ProcessNextStatebasedOnOperationResult(ConnectionStateEvents.InitialFitCompleted, (CommunicationStatusMessage)e.Result);
        }

        private void FrameworkController_ConnectProcessCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            StateMachine.FrameworkController.ProgressChanged -= ProgressViewModel_ProgressChanged;
            StateMachine.FrameworkController.ConnectProcessCompleted -= FrameworkController_ConnectProcessCompleted;
            StateMachine.ProcessNextStatebasedOnOperationResult(ConnectionStateEvents.ConnectHearingInstrumentsCompleted, (CommunicationStatusMessage)e.Result);
        }

        private void FrameworkController_ADLReadCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            StateMachine.FrameworkController.ProgressChanged -= ProgressViewModel_ProgressChanged;
            StateMachine.FrameworkController.ADLReadCompleted -= new FuseWorkerCompletedEventHandler(FrameworkController_ADLReadCompleted);
            StateMachine.ProcessNextStatebasedOnOperationResult(ConnectionStateEvents.ReadDevicesCompleted, (CommunicationStatusMessage)e.Result);
        }
        private void FrameworkController_SatisfyCompletionCheckCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            StateMachine.FrameworkController.ProgressChanged -= ProgressViewModel_ProgressChanged;
            StateMachine.FrameworkController.SatisfyCompletionCheckCompleted -= new FuseWorkerCompletedEventHandler(FrameworkController_SatisfyCompletionCheckCompleted);

            ConnectionStateEvents result = ConnectionStateEvents.Continue;
            CommunicationStatusMessage status = CommunicationStatusMessage.Success;
            // A null result means the check was canceled and is reported as ProcessCanceled. True
            // moves to ShowSatisfyWarning. False keeps Continue with NoError.
            bool? sanityOK = (bool?)e.Result;
            if (!sanityOK.HasValue)
            {
                status = CommunicationStatusMessage.Canceled;
            }
            else if (sanityOK.Value)
            {
                result = ConnectionStateEvents.ShowSatisfyWarning;
            }
            StateMachine.ProcessNextStatebasedOnOperationResult(result, status);
        }
        private void FrameworkController_ReadProcessCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            // The session's reading flag is cleared before the state machine moves on, so the next
            // state sees the read as finished.
            _Session.IsReadingFromDevice = false;
            StateMachine.FrameworkController.ProgressChanged -= ProgressViewModel_ProgressChanged;
            StateMachine.FrameworkController.ReadProcessCompleted -= FrameworkController_ReadProcessCompleted;
            StateMachine.ProcessNextStatebasedOnOperationResult(ConnectionStateEvents.ReadDevicesCompleted, (CommunicationStatusMessage)e.Result);
        }

        private void DeviceManager_DeviceUpgradeProcessCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            StateMachine.FrameworkController.ProgressChanged -= ProgressViewModel_ProgressChanged;
            StateMachine.FrameworkController.DeviceUpgradeProcessCompleted -= new FuseWorkerCompletedEventHandler(DeviceManager_DeviceUpgradeProcessCompleted);
            StateMachine.ProcessNextStatebasedOnOperationResult(ConnectionStateEvents.DeviceUpdateCompleted, (CommunicationStatusMessage)e.Result);
        }

        private void FrameworkController_ReconfigureProcessCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            StateMachine.FrameworkController.ProgressChanged -= ProgressViewModel_ProgressChanged;
            StateMachine.FrameworkController.ReconfigureProcessCompleted -= FrameworkController_ReconfigureProcessCompleted;
            CommunicationStatusMessage result = (CommunicationStatusMessage)e.Result;
            StateMachine.ProcessNextStatebasedOnOperationResult(ConnectionStateEvents.ReconfigurationCompleted, result);
        }
        private void FrameworkController_SynchronizeTempToInstrumentCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            StateMachine.FrameworkController.ProgressChanged -= ProgressViewModel_ProgressChanged;
            StateMachine.FrameworkController.SynchronizeTempToInstrumentCompleted -= new FuseWorkerCompletedEventHandler(FrameworkController_SynchronizeTempToInstrumentCompleted);
            CommunicationStatusMessage result = (CommunicationStatusMessage)e.Result;
            // The bar is forced to 100 only on success. On failure it keeps the last reported
            // value.
            if (result == CommunicationStatusMessage.Success) { Progress = PROGRESS_COMPLETE; }
            StateMachine.ProcessNextStatebasedOnOperationResult(ConnectionStateEvents.SynchronizeTempToInstrumentCompleted, result);
        }
        /// <summary>
        /// Custom function for when FrameWorkController reports progress
        /// The Percentage and User state are used FrameworkController to inform
        /// about progress
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        // Internal, to allow Unit test to call
        internal void ProgressViewModel_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {

            // Dependency properties may only be set on the thread that owns this object, and
            // worker reports can come from another thread. The handler re-invokes itself on the
            // main thread and returns, so the body below runs only once, on the UI thread.
            if (!ThreadManager.MainThread.CheckAccess())
            {
                ThreadManager.MainThread.Invoke(new ProgressChangedEventHandler(ProgressViewModel_ProgressChanged), sender, e);
                return;
            }

            // TitleText is replaced on every report, even when the report carries no text.
            TitleText = GetObjectName(e.UserState);
            double overallProgress = e.ProgressPercentage;
            // Stays 0 when a step completes, so the shown value lands exactly on the step
            // boundary.
            double currentProgress = 0;
            // Used, when multiple progress operations are required to run. 
            if (IsDoingMultipleSteps)
            {
                // When the progress is complete, increase the current process count.
                if (overallProgress == PROGRESS_COMPLETE) { _CurrentProcessCount++; currentProgress = 0; }
                // Store the current progress percentage without the multi step progress count increase. Use it in calculation below
                else { currentProgress = overallProgress / TotalProcessCount; }
                // Worked example for 3 steps: with one step done, a report of 50 gives 100 * 1/3 +
                // 50/3 = 33.33 + 16.67 = 50. When the second step reports 100, the count becomes 2
                // and the result is round(66.67 + 0) = 67.
                overallProgress = 100 * ((double)_CurrentProcessCount / (double)TotalProcessCount);
                // Round. i.e. you may end up getting 66.66666666 in order to avoid showing more decimals - especially when we calculate and 100 is divided evenly between processes i.e total = 3
                overallProgress = Math.Round(overallProgress + currentProgress);
            }
            // Make sure it became max 100
            if (overallProgress > PROGRESS_COMPLETE) { overallProgress = PROGRESS_COMPLETE; }
            Progress = overallProgress;
        }       

        /// <summary>
        /// Executes the command to read from noah
        /// </summary>
        /// <param name="frameWorkcontroller"></param>
        public void ReadFromNoah(IFrameWorkController frameWorkcontroller)
        {
            // The result is reset before each run, so a value from an earlier operation on this
            // view model does not carry over.
            OperationResult = CommunicationStatusMessage.Success;
            _FrameWorkController = frameWorkcontroller;
            if (_FrameWorkController != null)
            {
                _FrameWorkController.ProgressChanged += ProgressViewModel_ProgressChanged;
                _FrameWorkController.LoadFromHostCompletedHandler += FrameWorkcontroller_LoadFromNoahProcessCompleted;
                _FrameWorkController.LoadFromHost();
            }
        }

        private void FrameWorkcontroller_LoadFromNoahProcessCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            if (_FrameWorkController != null)
            {
                _FrameWorkController.ProgressChanged -= ProgressViewModel_ProgressChanged;
                _FrameWorkController.LoadFromHostCompletedHandler -= FrameWorkcontroller_LoadFromNoahProcessCompleted;
                // The reference is cleared so the next operation starts without this controller.
                _FrameWorkController = null;

                // The result is taken only when the event carries a CommunicationStatusMessage.
                // Otherwise OperationResult stays NoError.
                if (e != null && e.Result is CommunicationStatusMessage)
                {
                    OperationResult = (CommunicationStatusMessage)e.Result;
                }
            }
            // The window closes whether or not a controller was set.
            CloseWindow();
        }
        /// <summary>
        /// Adjusts the programs for frequent environment changes
        /// </summary>
        /// <param name="frameWorkcontroller"></param>
        public void RecalculateFrequentEnvironments(IFrameWorkController frameWorkcontroller)
        {
            OperationResult = CommunicationStatusMessage.Success;
            _FrameWorkController = frameWorkcontroller;
            if (_FrameWorkController != null)
            {
                _FrameWorkController.ProgressChanged += ProgressViewModel_ProgressChanged;
                // Shares the initial fit completion handler, which removes these subscriptions and
                // closes the window.
                _FrameWorkController.InitialFitCompletedHandler += FrameWorkcontroller_InitialFitCompletedHandler;
                _FrameWorkController.DoAdjustProgramsforFrequentEnvironmentChanges();
            }
        }


        /// <summary>
        /// Adjusts the programs for client fitting mode changes
        /// </summary>
        /// <param name="frameWorkcontroller"></param>
        public void ChangeClientFittingMode(IFrameWorkController frameWorkcontroller)
        {
            OperationResult = CommunicationStatusMessage.Success;
            _FrameWorkController = frameWorkcontroller;
            if (_FrameWorkController != null)
            {
                _FrameWorkController.ProgressChanged += ProgressViewModel_ProgressChanged;
                // Shares the initial fit completion handler, which removes these subscriptions and
                // closes the window.
                _FrameWorkController.InitialFitCompletedHandler += FrameWorkcontroller_InitialFitCompletedHandler;
                _FrameWorkController.DoAdjustProgramsforClientFittingModeChanges();
            }
        }



        // Check if Products is loaded in a different thread
        private void OnCheckIsProductIsLoaded(object sender, DoWorkEventArgs e)
        {
            // Runs on the background worker and polls every 100 ms. It returns only once the
            // catalog is loaded, with no time limit.
            while (!ProductCatalog.Instance.IsLoaded)
            {
                System.Threading.Thread.Sleep(100);
            }
        }

        private void OnProductsLoadedCompletedHandler(object sender, FuseWorkerCompletedEventArgs e)
        {
            CloseWindow();
        }

        // Waits until the product catalog is loaded, then closes the window
        public void CheckIsProductIsLoaded()
        {
            // The completion handler closes the window once the polling loop returns.
            AsyncManager.Run(OnCheckIsProductIsLoaded, ProgressViewModel_ProgressChanged, OnProductsLoadedCompletedHandler, null, false);
        }
        /// <summary>
        /// Handles the closing of the fitting software
        /// </summary>
        /// <param name="frameWorkcontroller"></param>
        public void HandleFittingSoftwareClosing(IFrameWorkController frameWorkcontroller)
        {
            OperationResult = CommunicationStatusMessage.Success;
            _FrameWorkController = frameWorkcontroller;
            if (_FrameWorkController != null)
            {
                _FrameWorkController.ProgressChanged += ProgressViewModel_ProgressChanged;
                _FrameWorkController.CloseJALLERIXCompletedHandler += FrameWorkcontroller_CloseJALLERIXCompletedHandler;
                _FrameWorkController.HandleFittingSoftwareClosing();
            }
        }

        private void FrameWorkcontroller_CloseJALLERIXCompletedHandler(object sender, FuseWorkerCompletedEventArgs e)
        {
            _FrameWorkController.ProgressChanged -= ProgressViewModel_ProgressChanged;
            _FrameWorkController.CloseJALLERIXCompletedHandler -= FrameWorkcontroller_CloseJALLERIXCompletedHandler;
            _FrameWorkController = null;
            if (e != null)
            {
                // With no event args, OperationResult keeps the NoError set at start.
                OperationResult = (CommunicationStatusMessage)e.Result;
            }
            CloseWindow();
        }
        /// <summary>
        /// Executes the command InitialFit
        /// </summary>
        /// <param name="frameWorkcontroller"></param>
        public void PerformInitialFit(IFrameWorkController frameWorkcontroller, EarSide side = EarSide.BOTH_EARS)
        {
            OperationResult = CommunicationStatusMessage.Success;
            _FrameWorkController = frameWorkcontroller;
            if (_FrameWorkController != null)
            {
                _FrameWorkController.ProgressChanged += ProgressViewModel_ProgressChanged;
                _FrameWorkController.InitialFitCompletedHandler += FrameWorkcontroller_InitialFitCompletedHandler;
                _FrameWorkController.PerformInitialFit(side);
            }
        }

        private void FrameWorkcontroller_InitialFitCompletedHandler(object sender, FuseWorkerCompletedEventArgs e)
        {
            _FrameWorkController.ProgressChanged -= ProgressViewModel_ProgressChanged;
            _FrameWorkController.InitialFitCompletedHandler -= FrameWorkcontroller_InitialFitCompletedHandler;
            _FrameWorkController = null;
            // With no event args, OperationResult keeps the NoError set at start.
            if (e != null)
            {
                OperationResult = (CommunicationStatusMessage)e.Result;
            }
            CloseWindow();
        }
        /// <summary>
        /// Executes the command ReadDevices
        /// </summary>
        /// <param name="frameWorkcontroller"></param>
        public void ReadDevices(IFrameWorkController frameWorkcontroller, EarSide side)
        {
            OperationResult = CommunicationStatusMessage.Success;
            _FrameWorkController = frameWorkcontroller;
            if (_FrameWorkController != null)
            {
                _FrameWorkController.ProgressChanged += ProgressViewModel_ProgressChanged;
                _FrameWorkController.ReadProcessCompleted += FrameWorkcontroller_ReadProcessCompleted;
                _FrameWorkController.ReadHearingInstruments(side, EarSide.NO_EARS, false);
            }
        }

        private void FrameWorkcontroller_ReadProcessCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            _FrameWorkController.ProgressChanged -= ProgressViewModel_ProgressChanged;
            _FrameWorkController.ReadProcessCompleted -= FrameWorkcontroller_ReadProcessCompleted;
            _FrameWorkController = null;
            if (e != null)
            {
                // With no event args, OperationResult keeps the NoError set at start.
                OperationResult = (CommunicationStatusMessage)e.Result;
            }
            CloseWindow();
        }

        #endregion

        #region Dispose
        /// <summary>
        /// Dispose the object
        /// </summary>
        public void Dispose()
        {
            base.Dispose();
        }
        #endregion

    }
}
