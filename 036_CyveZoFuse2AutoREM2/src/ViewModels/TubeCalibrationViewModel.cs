/*
 * Runs a tube calibration screen as a small state machine over AutoREMInitializationStates, shared
 * with a region context that holds the RemBridge, the RemHostNoah and the left and right charts.
 * Initialize picks a starting state from the context. InitializeAsync then either launches the
 * server (Initializing) or prepares the device (Preparing), and a PrepareSystemEnded event moves
 * the state to Ready, which enables CalibrateCommand. During calibration, the RemBridge started,
 * ended and cancelled events and the context's RemError are handled under one semaphore, so their
 * snackbar, mute and chart updates don't interleave. A shared error flag lets an error suppress
 * the next success or cancel message. Cancelling, errors and Dispose all end in the Cancelled or
 * Failed states, which the running launch and the preparation poll check in order to stop.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using Privevex.IMC2.DataDefinitions;
using CyveZo.Fuse2.AutoREM2.Backend;
using CyveZo.Fuse2.AutoREM2.Common;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using System.Windows.Input;
using System.Windows.Threading;

namespace CyveZo.Fuse2.AutoREM2.ViewModels
{
    /// <summary>
    /// Exposes calibrate, cancel-calibrate, initialize-server and cancel-initialize commands to the
    /// view. All four CanExecute rules read AutoREMInitializationState, and the calibrate pair also
    /// reads IsCalibrating.
    /// </summary>
    public class TubeCalibrationViewModel : BaseViewModel, IRegionContextAware<AutoREMRegionContextViewModel>
    {
        #region RunTimeStringIDs
        /// <summary>
        /// The static strings belonging to the Auto Room Equalization view model.
        /// </summary>
        public static class RunTimeStringIDs
        {
            /// <summary>
            /// Calibrate_CommandButton
            /// </summary>
            public static readonly string Calibrate = "7743";

            /// <summary>
            /// Cancel_CommandButton
            /// </summary>
            public static readonly string CancelCalibrate = "6100";

            /// <summary>
            /// InformationMessage
            /// </summary>
            public static readonly string Information = "7742";

            /// <summary>
            /// Ready
            /// </summary>
            public static readonly string Ready = "7770";

            /// <summary>
            /// Calibrating
            /// </summary>
            public static readonly string Calibrating = "6099";

            /// <summary>
            /// Completed
            /// </summary> 
            public static readonly string Completed = "6108";

            /// <summary>
            /// Canceled
            /// </summary>
            public static readonly string Canceled = "6105";

            /// <summary>
            /// "Re-measure: Title"
            /// </summary>
            public static readonly string ReMeasureTitle = "7823";

            /// <summary>
            /// "Re-measure: Message"
            /// </summary>
            public static readonly string ReMeasure = "7824";


            /// <summary>
            /// UsedOnMainScreen_HAC
            /// </summary>
            public static readonly string Yes = "840";

            /// <summary>
            /// NotUsedOnMainScreen_HAC
            /// </summary>
            public static readonly string No = "841";

            /// <summary>
            /// IMC_PreparingSystem_Status = 10049
            /// </summary>
            public static readonly string PreparingSystem = "10049";

            /// <summary>
            /// IMC_Launching_MessageText = 10083
            /// </summary>
            public static readonly string IMCLaunching = "10083";

            /// <summary>
            /// IMC_Error_Title = 10084
            /// </summary>
            public static readonly string IMCError = "10084";

            /// <summary>
            /// IMC_Cancelled_tatus = 10085
            /// </summary>
            public static readonly string IMCCancelled = "10085";

            /// <summary>
            /// IMC_Ready_Status = 10087
            /// </summary>
            public static readonly string ServerInitialization = "10087";

            /// <summary>
            /// IMC_NotReady_Status = 10088
            /// </summary>
            public static readonly string CancelServerInitialization = "10088";
        }
        #endregion RunTimeStringIDs

        #region DesignTimeStringIDs
        /// <summary>
        /// The static strings belonging to the Auto Room Equalization view model.
        /// </summary>
        public static class DesignTimeStringIDs
        {
            /// <summary>
            /// Calibrate_CommandButton
            /// </summary>
            public static readonly Tuple<string, ObjectName> Calibrate = new Tuple<string, ObjectName>("Calibrate", new ObjectName(-1, "Calibrate"));

            /// <summary>
            /// Cancel_CommandButton
            /// </summary>
            public static readonly Tuple<string, ObjectName> CancelCalibrate = new Tuple<string, ObjectName>("CancelCalibrate", new ObjectName(-1, "Cancel Calibrate"));

            /// <summary>
            /// InformationMessage
            /// </summary>
            public static readonly Tuple<string, ObjectName> Information = new Tuple<string, ObjectName>("Information", new ObjectName(-1, "Information"));

            /// <summary>
            /// Ready
            /// </summary>
            public static readonly Tuple<string, ObjectName> Ready = new Tuple<string, ObjectName>("Ready", new ObjectName(-1, "Ready"));

            /// <summary>
            /// Calibrating
            /// </summary>
            public static readonly Tuple<string, ObjectName> Calibrating = new Tuple<string, ObjectName>("Calibrating", new ObjectName(-1, "Calibrating"));

            /// <summary>
            /// Completed
            /// </summary> 
            public static readonly Tuple<string, ObjectName> Completed = new Tuple<string, ObjectName>("Completed", new ObjectName(-1, "Completed"));

            /// <summary>
            /// Canceled
            /// </summary>
            public static readonly Tuple<string, ObjectName> Canceled = new Tuple<string, ObjectName>("Canceled", new ObjectName(-1, "Canceled"));

            /// <summary>
            /// "Re-measure: Title"
            /// </summary>
            public static readonly Tuple<string, ObjectName> ReMeasureTitle = new Tuple<string, ObjectName>("ReMeasureTitle", new ObjectName(-1, "ReMeasureTitle"));

            /// <summary>
            /// "Re-measure: Message"
            /// </summary>
            public static readonly Tuple<string, ObjectName> ReMeasure = new Tuple<string, ObjectName>("ReMeasure", new ObjectName(-1, "ReMeasure"));


            /// <summary>
            /// UsedOnMainScreen_HAC
            /// </summary>
            public static readonly Tuple<string, ObjectName> Yes = new Tuple<string, ObjectName>("Yes", new ObjectName(-1, "Yes"));

            /// <summary>
            /// NotUsedOnMainScreen_HAC
            /// </summary>
            public static readonly Tuple<string, ObjectName> No = new Tuple<string, ObjectName>("No", new ObjectName(-1, "No"));

            /// <summary>
            /// IMC_PreparingSystem_Status = 10049
            /// </summary>
            public static readonly Tuple<string, ObjectName> PreparingSystem = new Tuple<string, ObjectName>("PreparingSystem", new ObjectName(-1, "PreparingSystem"));

            /// <summary>
            /// IMC_Launching_MessageText = 10083
            /// </summary>
            public static readonly Tuple<string, ObjectName> IMCLaunching = new Tuple<string, ObjectName>("IMCLaunching", new ObjectName(-1, "IMCLaunching"));

            /// <summary>
            /// IMC_Error_Title = 10084
            /// </summary>
            public static readonly Tuple<string, ObjectName> IMCError = new Tuple<string, ObjectName>("IMCError", new ObjectName(-1, "IMCError"));

            /// <summary>
            /// IMC_Cancelled_tatus = 10085
            /// </summary>
            public static readonly Tuple<string, ObjectName> IMCCancelled = new Tuple<string, ObjectName>("IMCCancelled", new ObjectName(-1, "IMCCancelled"));

            /// <summary>
            /// IMC_Ready_Status = 10087
            /// </summary>
            public static readonly Tuple<string, ObjectName> ServerInitialization = new Tuple<string, ObjectName>("ServerInitialization", new ObjectName(-1, "ServerInitialization"));

            /// <summary>
            /// IMC_NotReady_Status = 10088
            /// </summary>
            public static readonly Tuple<string, ObjectName> CancelServerInitialization = new Tuple<string, ObjectName>("CancelServerInitialization", new ObjectName(-1, "CancelServerInitialization"));
        }
        #endregion DesignTimeStringIDs

        #region delegates
        /// <summary>
        /// Will be raised when the calibration is cancelled
        /// </summary>
        /// <param name="sender">Object triggering the event</param>
        /// <param name="e">IMC server associated to the event</param>
        public delegate void CalibrationCancelledManuallyEventHandler(object sender, GenericEventArgs<string> e);
        #endregion delegates

        #region events
        /// <summary>
        /// Will be raised when the calibration has been cancelled manually
        /// </summary>
        public event CalibrationCancelledManuallyEventHandler CalibrationCancelledManually;
        #endregion events

        #region fields
        /// <summary>
        /// Timeout in miliseconds for PrepareSystemTimeoutAsync()
        /// </summary>
        private const double PREPARE_SYSTEM_TIMEOUT_IN_MILLISECONDS = 30000;

        /// <summary>
        /// Event Aggregator used by the Prism framework
        /// </summary>
        private readonly IEventAggregator _EventAggregator;

        /// <summary>
        /// Reference to SyneNia service.
        /// </summary>
        private readonly ISyneNia _SyneNia;

        /// <summary>
        /// Created in Initialize and disposed in DisposeAsync. It serializes the calibration
        /// started, ended and cancelled handlers and the error handler. While it is null, those
        /// handlers run without locking.
        /// </summary>
        private SafeSingleSemaphoreSlim _SafeSingleSemaphoreSlim;

        /// <summary>
        /// Set by OnRemError and cleared at the end of the started, ended and cancelled handlers.
        /// While it is set, the ended and cancelled handlers skip their snackbar.
        /// </summary>
        private bool _IsInError;

        /// <summary>
        /// Backing field for RegionContext. CanCancelCalibrate and CancelInitializeServer read it
        /// directly instead of going through the property.
        /// </summary>
        private AutoREMRegionContextViewModel _RegionContext;

        /// <summary>
        /// Holds the enum's default value until Initialize assigns New. It is only changed through
        /// the property, so the initialize command's CanExecute is re-queried on every change.
        /// </summary>
        private AutoREMInitializationStates _AutoREMInitializationState;

        private bool _IsCalibrating;

        /// <summary>
        /// The four command fields are assigned once per initialization in InitializeCommands and
        /// are exposed through the private-set properties below.
        /// </summary>
        private ICommand _CalibrateCommand;

        private ICommand _CancelCalibrateCommand;

        private ICommand _InitializeServerCommand;

        private ICommand _CancelInitializeServerCommand;
        #endregion fields

        #region Properties

        public AutoREMRegionContextViewModel RegionContext
        {
            get
            {
                return _RegionContext;
            }
            set
            {
                // Captured before Dispose, because Dispose clears IsInitialized. Without this
                // local copy, the re-initialization below would never run.
                var isInitialized = IsInitialized;
                if (isInitialized)
                {
                    // Dispose runs while the old context is still set, so events are detached from
                    // the context being replaced and any REM teardown happens on it.
                    this.Dispose();
                }
                SetProperty(ref _RegionContext, value);
                if (isInitialized)
                {
                    // Initialize builds a new semaphore and new commands and recomputes the
                    // starting state for the new context.
                    this.Initialize();
                }
            }
        }

        public AutoREMInitializationStates AutoREMInitializationState
        {
            get
            {
                return _AutoREMInitializationState;
            }
            private set
            {
                SetProperty(ref _AutoREMInitializationState, value);
                // InitializeServerCommand has no ObservesProperty hook, so its CanExecute is
                // refreshed here on every state change. In Initialize, the commands are created
                // before the first assignment reaches this setter.
                RaiseCanExecuteChanged(InitializeServerCommand);
            }
        }

        /// <summary>
        /// Specifies whether or not a calibrate is on going
        /// </summary>
        public bool IsCalibrating
        {
            get
            {
                return _IsCalibrating;
            }
            private set
            {
                // Only SetIsCalibrating assigns this, on the dispatcher. The calibrate and
                // cancel-calibrate commands observe it.
                SetProperty(ref _IsCalibrating, value);
            }
        }

        /// <summary>
        /// Calibrate command property
        /// </summary>
        public ICommand CalibrateCommand
        {
            get
            {
                return _CalibrateCommand;
            }
            private set
            {
                SetProperty(ref _CalibrateCommand, value);
            }
        }

        /// <summary>
        /// Cancel Calibrate command property
        /// </summary>
        public ICommand CancelCalibrateCommand
        {
            get
            {
                return _CancelCalibrateCommand;
            }
            private set
            {
                SetProperty(ref _CancelCalibrateCommand, value);
            }
        }


        /// <summary>
        /// Initialize Server command for the initial launch 
        /// </summary>
        public ICommand InitializeServerCommand
        {
            get
            {
                return _InitializeServerCommand;
            }
            private set
            {
                SetProperty(ref _InitializeServerCommand, value);
            }
        }

        /// <summary>
        /// Cancel Initialize Server command for the initial launch
        /// </summary>
        public ICommand CancelInitializeServerCommand
        {
            get
            {
                return _CancelInitializeServerCommand;
            }
            private set
            {
                SetProperty(ref _CancelInitializeServerCommand, value);
            }
        }
        #endregion Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TubeCalibrationViewModel"/> class.
        /// </summary>
        public TubeCalibrationViewModel()
            : this(null, null, null, null)
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TubeCalibrationViewModel" /> class.
        /// </summary>
        /// <param name="stringServiceManager">The string service manager.</param>
        /// <param name="cyvezoDialogService">The cyvezo dialog service.</param>
        /// <param name="eventAggregator">eventAggregator</param>
        /// <param name="syneNia">syneNia</param>
        public TubeCalibrationViewModel(IStringServiceManager stringServiceManager, ICyveZoDialogService cyvezoDialogService, IEventAggregator eventAggregator, ISyneNia syneNia) :
            base(stringServiceManager, cyvezoDialogService)
        {
            // The parameterless constructor passes null for every service. Event aggregator
            // publishes use ?. so a null aggregator skips them.
            this._EventAggregator = eventAggregator;
            this._SyneNia = syneNia;
        }
        #endregion Constructors

        #region Methods

        #region Initialization

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Initialize()
        {
            // The guard makes repeated calls a no-op until Dispose clears IsInitialized.
            if (!IsInitialized)
            {
                base.Initialize();
                // Runs before SetInformation and SetStatus, which look up these IDs through
                // GetString.
                AddStrings(typeof(RunTimeStringIDs));
                // A fresh semaphore is created for each initialization because DisposeAsync
                // disposes the previous one.
                _SafeSingleSemaphoreSlim = new SafeSingleSemaphoreSlim();

                // Commands must exist before the state assignment below, whose setter raises
                // CanExecuteChanged on InitializeServerCommand.
                InitializeCommands();
                SetInformation();
                this.AutoREMInitializationState = AutoREMInitializationStates.New;

                // IsInitialized is set only after the starting state is known, and the navigation
                // refresh is published just before it. With no context, it is set at once.
                Action setIsInitialized = () =>
                {
                    _EventAggregator?.GetEvent<RefreshNavigationStateEvent>().Publish();
                    IsInitialized = true;
                };

                if (RegionContext != null)
                {
                    // Picks the starting state from the boolean result. True gives Initializing.
                    // False with a RemBridge gives Preparing if the device is not yet initialized,
                    // otherwise Ready. False with no RemBridge leaves the state at New.
                    // Initializing and Preparing are acted on later by InitializeAsync.
                    RegionContext.ShouldInitializeREM().Await((b) =>
                    {
                        if (b)
                        {
                            this.AutoREMInitializationState = AutoREMInitializationStates.Initializing;
                        }
                        else if (RegionContext.RemBridge != null)
                        {
                            if (!RegionContext.RemBridge.IsDeviceInitialized)
                            {
                                this.AutoREMInitializationState = AutoREMInitializationStates.Preparing;
                            }
                            else
                            {
                                // For an already-prepared device, this shows the Ready status,
                                // subscribes to the bridge and context events, and draws any
                                // stored tube calibration curves for each measured side. Null
                                // stored curves are skipped.
                                this.AutoREMInitializationState = AutoREMInitializationStates.Ready;

                                this.SetStatus();
                                this.AttachEvents();
                                this.SetChartCurves(RegionContext.RemBridge.RightStoredCurves?.TubeCalibrationCurve, RegionContext.RemBridge.LeftStoredCurves?.TubeCalibrationCurve);
                            }
                        }
                        // Runs for every outcome of the callback, including the case that leaves
                        // the state at New.
                        setIsInitialized();
                    });

                    RegionContext.SetTargetRuleDisplay(false);
                }
                else
                {
                    setIsInitialized();
                }
            }
        }

        /// <summary>
        /// Base asynchronous initialization, skips initializing bindable value update events
        /// </summary>
        /// <returns>Task</returns>
        public override Task InitializeAsync()
        {
            // Does work only when Initialize left the state at Initializing or Preparing.
            // Otherwise it falls back to the base implementation.
            Task task = null;
            if (!IsInitializedAsync && RegionContext != null && this.IsServerInitializing())
            {
                // Task.Run moves the launch or preparation off the calling thread. The state is
                // read again inside the task, so a cancel between the check and the start skips
                // both branches.
                task = Task.Run(async () =>
                {
                    RegionContext.HasPreparationChanges = false;
                    if (this.AutoREMInitializationState == AutoREMInitializationStates.Initializing)
                    {
                        await this.InitializeServer();
                    }
                    else if (this.AutoREMInitializationState == AutoREMInitializationStates.Preparing)
                    {
                        await this.PrepareSystemAsync();
                    }
                });
            }
            if (task == null)
            {
                task = base.InitializeAsync();
            }
            // Set even when the base task is returned, so any later call goes straight to
            // base.InitializeAsync until DisposeAsync clears the flag.
            IsInitializedAsync = true;
            return task;
        }


        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public override void Dispose()
        {
            // Runs the asynchronous teardown through Await so that Dispose stays synchronous. The
            // RegionContext setter relies on this before swapping contexts.
            this.DisposeAsync().Await();
        }

        private async Task DisposeAsync()
        {
            if (this.IsInitialized)
            {
                // Unsubscribing first keeps the bridge and error handlers from running while the
                // state is torn down.
                DetachEvents();
                // Must be read before the state becomes Cancelled, because IsServerInitializing
                // reads that same state.
                bool wasServerInitializing = this.IsServerInitializing();
                // InitializeServer checks for Cancelled after its await, and the Preparing poll
                // ends when the state leaves Preparing. Setting Cancelled therefore stops an
                // in-flight launch or preparation.
                this.AutoREMInitializationState = AutoREMInitializationStates.Cancelled;
                if (RegionContext != null)
                {
                    if (wasServerInitializing)
                    {
                        // REM is torn down only when a launch or preparation was underway at
                        // Dispose time.
                        await RegionContext.DisposeREM();
                    }

                    RegionContext.MaterialSnackbarItem = MaterialSnackbarItem.ClearMaterialSnackbarItems();
                    RegionContext.ClearInformation();
                }


                // Removes only the InsertionGain curves this screen draws.
                ClearCurves();


                // Disposed after every handler is detached. The next Initialize creates a new one.
                _SafeSingleSemaphoreSlim?.Dispose();
                // Both flags are cleared so that a later Initialize and InitializeAsync run in
                // full again.
                IsInitialized = false;
                IsInitializedAsync = false;
                base.Dispose();
            }
        }
        #endregion Initialization

        #region Command Methods

        #region CalibrateCommand

        /// <summary>
        /// For example, state Ready with IsCalibrating false gives true. Preparing, or an ongoing
        /// calibration, gives false.
        /// </summary>
        private bool CanCalibrate()
        {
            //This command relies on multiple properties, therefore we need to obsrve them. 
            //If any of those properties get changed, this method is going to be raised automatically.
            return !IsCalibrating && this.AutoREMInitializationState == AutoREMInitializationStates.Ready;
        }

        /// <summary>
        /// Does nothing without a RemBridge. Otherwise it takes one of three paths: confirm a
        /// re-measure when gain data exists, produce a simulated result in silent mode, or start
        /// calibration directly.
        /// </summary>
        private async Task Calibrate()
        {
            if (RegionContext?.RemBridge != null)
            {

                // Any stored unaided, insertion or aided gain data opens the confirmation dialog,
                // and only its Yes action starts calibration. On this path, IsCalibrating is set
                // by OnCalibrationStarted rather than here.
                if (RegionContext.RemBridge.HasCurveData(AutoRemCurveType.UnaidedGain) ||
                    RegionContext.RemBridge.HasCurveData(AutoRemCurveType.InsertionGain) ||
                    RegionContext.RemBridge.HasCurveData(AutoRemCurveType.AidedGain))
                {
                    var settings = new MessageViewParameter
                    {
                        Message = GetString(RunTimeStringIDs.ReMeasure),
                        Thumbnail = ProgressStates.Warning,
                        PositiveLabel = GetString(RunTimeStringIDs.Yes),
                        NegativeLabel = GetString(RunTimeStringIDs.No),
                        PositiveAction = () => RegionContext.RemBridge.PerformTubeCalibration(),
                    };

                    var dp = new DialogParameters();
                    dp.Add("Title", GetString(RunTimeStringIDs.ReMeasureTitle));
                    dp.Add(nameof(MessageViewParameter), settings);
                    var parameters = dp;

                    // With no dialog service, the await completes immediately and nothing is
                    // measured.
                    await (CyveZoDialogService?.ShowDialogAsync("MessageView", parameters) ?? Task.CompletedTask);
                }
                else if (RegionContext.InSilentMode)
                {
                    // Fake to get down the control flow
                    var c = RegionContext.GenerateZeroDbCurve(InputLevel.Medium);
                    // Calls the ended handler directly with the zero dB curve, cloned once for
                    // each side. The completion snackbar, chart update, IsCalibrating reset and
                    // mute revert therefore run without the bridge.
                    this.OnCalibrationEnded(this, new RemFinishedOperationEventsArgs(c.Clone() as IDomainCurve, c.Clone() as IDomainCurve));
                }
                else
                {
                    // IsCalibrating is set before the bridge call, so the commands and navigation
                    // are locked while calibration starts.
                    await this.SetIsCalibrating(true);
                    // Start calibration 
                    await RegionContext.RemBridge.PerformTubeCalibration();
                }
            }
        }
        #endregion CalibrateCommand

        #region CancelCalibrateCommand

        private bool CanCancelCalibrate()
        {

            // Currently IMC server is showing an error dialog when cancel operation is triggered
            //This command relies on multiple properties, therefore we need to observe them. 
            //If any of those properties get changed, this method is going to be raised automatically.
            if (_RegionContext?.RemHostNoah?.GetModuleName() == "Maestro" && IsCalibrating == true)
            {
                return false;

            }
            // Otherwise, cancelling needs an ongoing calibration in the Ready state.
            return IsCalibrating && this.AutoREMInitializationState == AutoREMInitializationStates.Ready;
        }

        private async Task CancelCalibrate()
        {
            if (RegionContext?.RemBridge != null)
            {
                IMC2RetParam cancelCode = await RegionContext.RemBridge.CancelCurrentRemOperation(true);
                // The manual-cancel event fires only when the returned code equals
                // default(IMC2RetParam). Its payload is the module's IMC server, which is null
                // when RemHostNoah is null.
                if (cancelCode == default(IMC2RetParam))
                {
                    CalibrationCancelledManually?.Invoke(this, new GenericEventArgs<string>(RegionContext.RemHostNoah?.GetModuleIMCServer()));

                }
            }
        }
        #endregion CancelCalibrateCommand

        #region InitializeCommand

        /// <summary>
        /// A launch is allowed from New, and again after Cancelled or Failed. SetServerFailure
        /// turns Failed back into New.
        /// </summary>
        private bool CanInitializeServer()
        {
            return this.AutoREMInitializationState == AutoREMInitializationStates.New ||
                this.AutoREMInitializationState == AutoREMInitializationStates.Failed ||
                this.AutoREMInitializationState == AutoREMInitializationStates.Cancelled;
        }

        private async Task InitializeServer()
        {
            // Marks the context as having an active REM and shows the launching status before
            // awaiting the launch.
            this.AutoREMInitializationState = AutoREMInitializationStates.Initializing;
            RegionContext.HasActiveREM = true;
            this.SetStatus();

            // A successful launch maps to Preparing and a failed one to Failed. The result is
            // applied only if nothing cancelled the launch in the meantime.
            AutoREMInitializationStates remInitializationState = await RegionContext.InitializeREMAsync() ? AutoREMInitializationStates.Preparing : AutoREMInitializationStates.Failed;
            // For example, if the cancel command or Dispose runs during InitializeREMAsync, the
            // state is Cancelled here. The launched REM is then disposed instead of prepared.
            if (this.AutoREMInitializationState != AutoREMInitializationStates.Cancelled)
            {
                this.AutoREMInitializationState = remInitializationState;
                if (this.AutoREMInitializationState == AutoREMInitializationStates.Failed)
                {
                    await this.SetServerFailure();
                }
                else if (this.AutoREMInitializationState == AutoREMInitializationStates.Preparing)
                {
                    await PrepareSystemAsync();
                }
            }
            else
            {
                await RegionContext.DisposeREM();
            }
        }



        private bool CanCancelInitializeServer()
        {
            // Cancelling is offered only while the state is Initializing or Preparing.
            return this.IsServerInitializing();
        }

        private Task CancelInitializeServer()
        {
            // The state goes to Cancelled first so that InitializeServer and the preparation poll
            // see it. SetServerFailure then keeps Cancelled instead of resetting it to New.
            this.AutoREMInitializationState = AutoREMInitializationStates.Cancelled;
            if (_RegionContext.RemBridge != null)
            {
                _RegionContext.RemBridge.IsPreparationCancelled = true;
            }

            return this.SetServerFailure();
        }
        #endregion InitializeCommand
        #endregion Command Methods

        #region Event Handlers

        /// <summary>
        /// Shows the status for the current state (error for Failed, warning for Cancelled) before
        /// any reset. Because nothing redraws the status after the state returns to New, that
        /// message stays on screen.
        /// </summary>
        private async Task SetServerFailure()
        {
            this.SetStatus();
            this.DetachEvents();
            // The REM program is cleaned up and the module stopped only when the current module is
            // open.
            bool isCurrentModuleOpen = await RegionContext.RemHostNoah.IsCurrentModuleOpen();
            if (isCurrentModuleOpen)
            {
                await RegionContext.CleanupRemProgram();
                await (RegionContext.RemBridge?.StopRemModule() ?? Task.CompletedTask);
            }
            // Failed returns to New so that InitializeServerCommand can launch again. Cancelled is
            // kept as it is.
            if (this.AutoREMInitializationState != AutoREMInitializationStates.Cancelled)
            {
                this.AutoREMInitializationState = AutoREMInitializationStates.New;
            }
        }

        #region RemBridge

        private void OnPrepareSystemEnded(object sender, EventArgs e)
        {
            // Moving to Ready ends the poll in PrepareSystemTimeoutAsync and, through the observed
            // state, enables CalibrateCommand.
            this.AutoREMInitializationState = AutoREMInitializationStates.Ready;
            this.SetStatus();
        }

        /// <summary>
        /// This async void handler waits on the semaphore for any running ended, cancelled or error
        /// handler before it changes anything.
        /// </summary>
        private async void OnCalibrationStarted(object sender, EventArgs e)
        {
            if (_SafeSingleSemaphoreSlim != null)
            {
                await this._SafeSingleSemaphoreSlim.Lock();
            }
            // This also covers calibrations started from the re-measure dialog, where Calibrate
            // does not set IsCalibrating itself.
            await this.SetIsCalibrating(true);
            if (RegionContext != null)
            {
                // Clears offsets and the REM program, then shows a kept-open progress snackbar for
                // the running calibration.
                RegionContext.ClearRemOffsets();

                await RegionContext.CleanupRemProgram();


                StatusViewModel viewModel = new StatusViewModel()
                {
                    Status = ProgressStates.Progress,
                    Message = GetString(RunTimeStringIDs.Calibrating)
                };
                RegionContext.MaterialSnackbarItem = new MaterialSnackbarItem(viewModel, SnackbarTypes.KeepOpen, true, true);


            }
            // Earlier insertion gain curves are removed so that only data from the new measurement
            // appears.
            this.ClearCurves();
            if (RegionContext != null)
            {
                // Updates mute states for the run. The ended and cancelled handlers call
                // RevertMuteStates.
                await RegionContext.UpdateMuteStates(true, true);
            }
            // A new run starts without an error flag left over from an earlier one.
            _IsInError = false;
            this._SafeSingleSemaphoreSlim?.Unlock();
        }

        private void OnCalibrationDataReady(object sender, RemOperationEventArgs e)
        {
            // Runs without the semaphore and draws each curve as it arrives. Null event args or a
            // null curve are ignored.
            if (RegionContext != null)
            {
                if (e?.Curve != null)
                {
                    EarSide side = ImcUtility.ToEarSide(e.DataReady.Side);
                    // A Both side draws the same curve object on both charts. Any other side
                    // updates only the chart for that side.
                    if (side == EarSide.Both)
                    {
                        var currentRightChart = RegionContext.GetChartViewModel(EarSide.Right);
                        this.SetChartCurve(currentRightChart, e.Curve);

                        var currentLeftChart = RegionContext.GetChartViewModel(EarSide.Left);
                        this.SetChartCurve(currentLeftChart, e.Curve);
                    }
                    else
                    {
                        var viewModel = RegionContext.GetChartViewModel(side);
                        this.SetChartCurve(viewModel, e.Curve);
                    }
                }
            }

        }

        private void OnCalibrationEnded(object sender, RemFinishedOperationEventsArgs e)
        {
            // A synchronous wrapper that fits the event signature. Calibrate also calls it
            // directly in silent mode.
            this.OnCalibrationEndedAsync(e).Await();
        }

        private async Task OnCalibrationEndedAsync(RemFinishedOperationEventsArgs e)
        {
            if (this._SafeSingleSemaphoreSlim != null)
            {
                await this._SafeSingleSemaphoreSlim.Lock();
            }
            await this.SetIsCalibrating(false);
            // The completed snackbar is skipped when an error was reported during this run, so it
            // doesn't overwrite the current status.
            if (RegionContext != null && !_IsInError)
            {
                StatusViewModel viewModel = new StatusViewModel()
                {
                    Status = ProgressStates.Good,
                    Message = GetString(RunTimeStringIDs.Completed)
                };
                RegionContext.MaterialSnackbarItem = new MaterialSnackbarItem(viewModel, SnackbarTypes.KeepOpen, true
                                , false);
            }
            // Final curves are drawn for each measured side even after an error.
            this.SetChartCurves(e.RightCurve, e.LeftCurve);
            if (RegionContext != null)
            {
                await RegionContext.RevertMuteStates();
            }
            _IsInError = false;
            this._SafeSingleSemaphoreSlim?.Unlock();
        }

        /// <summary>
        /// Works like the ended handler, but shows a warning snackbar and clears the curves instead
        /// of drawing them.
        /// </summary>
        private async void OnCalibrationCancelled(object sender, EventArgs e)
        {
            if (this._SafeSingleSemaphoreSlim != null)
            {
                await this._SafeSingleSemaphoreSlim.Lock();
            }
            await this.SetIsCalibrating(false);
            if (RegionContext != null && !_IsInError)
            {

                StatusViewModel viewModel = new StatusViewModel()
                {
                    Status = ProgressStates.Warning,
                    Message = GetString(RunTimeStringIDs.Canceled)
                };
                RegionContext.MaterialSnackbarItem = new MaterialSnackbarItem(viewModel, SnackbarTypes.KeepOpen, true
                                    , false);
            }
            this.ClearCurves();
            if (RegionContext != null)
            {
                await RegionContext.RevertMuteStates();
            }

            _IsInError = false;
            this._SafeSingleSemaphoreSlim?.Unlock();
        }

        #endregion RemBridge

        #region RemHost

        /// <summary>
        /// Sets the error flag that the next ended or cancelled handler consumes. Only during
        /// Initializing or Preparing does an error also fail the launch; setting Failed there also
        /// ends the preparation poll. During a calibration in Ready, only the flag is set.
        /// </summary>
        private async void OnRemError(object sender, RemErrorEventArgs e)
        {
            if (this._SafeSingleSemaphoreSlim != null)
            {
                await this._SafeSingleSemaphoreSlim.Lock();
            }
            _IsInError = true;

            if (this.IsServerInitializing())
            {
                this.AutoREMInitializationState = AutoREMInitializationStates.Failed;
                await this.SetServerFailure();
            }
            this._SafeSingleSemaphoreSlim?.Unlock();

        }
        #endregion RemHost
        #endregion Event Handlers

        #region Helper Methods
        #region General

        /// <summary>
        /// Checks whether or not the server is initializing
        /// </summary>
        private bool IsServerInitializing()
        {
            return this.AutoREMInitializationState == AutoREMInitializationStates.Initializing || this.AutoREMInitializationState == AutoREMInitializationStates.Preparing;
        }

        private void InitializeCommands()
        {
            // Each command runs its async method through Await. The initialize command is
            // refreshed by the AutoREMInitializationState setter. The other three re-evaluate
            // through ObservesProperty on the properties their CanExecute methods read.
            InitializeServerCommand = new DelegateCommand((() => this.InitializeServer().Await()), this.CanInitializeServer);
            CancelInitializeServerCommand = new DelegateCommand((() => this.CancelInitializeServer().Await()), this.CanCancelInitializeServer).ObservesProperty(() => this.AutoREMInitializationState);
            CalibrateCommand = new DelegateCommand((() => this.Calibrate().Await()), this.CanCalibrate).ObservesProperty(() => this.IsCalibrating).ObservesProperty(() => this.AutoREMInitializationState);
            CancelCalibrateCommand = new DelegateCommand((() => this.CancelCalibrate().Await()), this.CanCancelCalibrate).ObservesProperty(() => this.IsCalibrating).ObservesProperty(() => this.AutoREMInitializationState);
        }

        private void SetInformation()
        {
            // Fills the context's information panel, when it exists, with the tube calibration
            // image and the information text.
            if (RegionContext?.InformationViewModel != null)
            {
                RegionContext.InformationViewModel.ImageType = ImageTypes.TubeCalibration;
                RegionContext.InformationViewModel.Message = GetString(RunTimeStringIDs.Information);
            }
        }

        private void AttachEvents()
        {
            // Subscribes to the five RemBridge events and to the context's RemError; RemError is
            // subscribed even without a RemBridge. C# events accept duplicate subscriptions, so
            // each call needs a matching DetachEvents before the next attach.
            if (RegionContext != null)
            {
                if (RegionContext.RemBridge != null)
                {
                    RegionContext.RemBridge.PrepareSystemEnded += this.OnPrepareSystemEnded;
                    RegionContext.RemBridge.CalibrationStarted += this.OnCalibrationStarted;
                    RegionContext.RemBridge.CalibrationDataReady += this.OnCalibrationDataReady;
                    RegionContext.RemBridge.CalibrationEnded += this.OnCalibrationEnded;
                    RegionContext.RemBridge.CalibrationCancelled += this.OnCalibrationCancelled;
                }

                RegionContext.RemError += this.OnRemError;
            }
        }

        private void DetachEvents()
        {
            // Removes the same handlers from the current RegionContext. This has to happen before
            // the context is replaced, which the RegionContext setter does through Dispose.
            if (RegionContext != null)
            {
                if (RegionContext.RemBridge != null)
                {
                    RegionContext.RemBridge.PrepareSystemEnded -= this.OnPrepareSystemEnded;
                    RegionContext.RemBridge.CalibrationStarted -= this.OnCalibrationStarted;
                    RegionContext.RemBridge.CalibrationDataReady -= this.OnCalibrationDataReady;
                    RegionContext.RemBridge.CalibrationEnded -= this.OnCalibrationEnded;
                    RegionContext.RemBridge.CalibrationCancelled -= this.OnCalibrationCancelled;
                }
                RegionContext.RemError -= this.OnRemError;
            }
        }

        private async Task SetIsCalibrating(bool isCalibrating)
        {
            // Marshals to the WPF dispatcher at Background priority and awaits the operation, so
            // the navigation lock, the busy event and IsCalibrating change together on the UI
            // thread. Navigation is disabled while calibrating and enabled otherwise.
            await System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                if (isCalibrating)
                {
                    _SyneNia.DisableNavigation("MainScreenNavigation");
                }
                else
                {
                    _SyneNia.EnableNavigation("MainScreenNavigation");
                }
                _EventAggregator?.GetEvent<IsBusyEvent>().Publish(new EventArgs<bool>(isCalibrating));
                IsCalibrating = isCalibrating;
            }), DispatcherPriority.Background);
        }

        private void SetStatus()
        {
            // State New shows nothing. Any unlisted state would show an accept status with no
            // message.
            if (this.AutoREMInitializationState != AutoREMInitializationStates.New)
            {
                SnackbarTypes type = SnackbarTypes.KeepOpen;
                ProgressStates status = ProgressStates.Good;
                ObjectName value = null;

                switch (this.AutoREMInitializationState)
                {
                    case AutoREMInitializationStates.New:
                        type = SnackbarTypes.KeepOpen;
                        status = ProgressStates.Good;
                        value = GetString(RunTimeStringIDs.Ready);
                        break;
                    case AutoREMInitializationStates.Initializing:
                        type = SnackbarTypes.KeepOpen;
                        status = ProgressStates.Progress;
                        value = GetString(RunTimeStringIDs.IMCLaunching);
                        break;
                    case AutoREMInitializationStates.Failed:
                        type = SnackbarTypes.KeepOpen;
                        status = ProgressStates.Error;
                        value = GetString(RunTimeStringIDs.IMCError);
                        break;
                    case AutoREMInitializationStates.Preparing:
                        type = SnackbarTypes.KeepOpen;
                        status = ProgressStates.Progress;
                        value = GetString(RunTimeStringIDs.PreparingSystem);
                        break;
                    case AutoREMInitializationStates.Cancelled:
                        type = SnackbarTypes.KeepOpen;
                        status = ProgressStates.Warning;
                        value = GetString(RunTimeStringIDs.IMCCancelled);
                        break;
                    case AutoREMInitializationStates.Ready:
                        type = SnackbarTypes.KeepOpen;
                        status = ProgressStates.Good;
                        value = GetString(RunTimeStringIDs.Ready);
                        break;
                    default:
                        break;
                }

                StatusViewModel viewModel = new StatusViewModel()
                {
                    Status = status,
                    Message = value
                };
                // The chosen status is assigned to the context as a kept-open snackbar. For
                // example, Preparing gives a progress status with the preparing-system text.
                RegionContext.MaterialSnackbarItem = new MaterialSnackbarItem(viewModel, type, true, true);
            }
        }

        private async Task PrepareSystemAsync()
        {
            // Subscribing first means that a PrepareSystemEnded raised while PrepareDevice runs
            // still moves the state to Ready.
            this.AttachEvents();
            this.SetStatus();
            // Without a RemBridge, nothing is prepared, and the poll below waits for a timeout or
            // a state change.
            await (RegionContext.RemBridge?.PrepareDevice() ?? Task.CompletedTask);
            bool isPrepared;
            // Only a timeout fails the preparation here. A change to Ready, Cancelled or Failed
            // makes the poll return true.
            if (!(isPrepared = await PrepareSystemTimeoutAsync()))
            {
                this.AutoREMInitializationState = AutoREMInitializationStates.Failed;
                await this.SetServerFailure();
            }
        }

        private async Task<bool> PrepareSystemTimeoutAsync()
        {
            bool isPrepared = true;
            // Abort should happen if more than 30s and no server dialog is open
            Stopwatch timeout = Stopwatch.StartNew();
            // Polls once a second while the state is Preparing and returns true as soon as the
            // state leaves Preparing.
            while (this.AutoREMInitializationState == AutoREMInitializationStates.Preparing)
            {
                // After PREPARE_SYSTEM_TIMEOUT_IN_MILLISECONDS, the wait is abandoned only if no
                // server window is visible. For example, at 31 s with a visible server dialog the
                // loop continues, and on the first poll after the dialog closes it returns false.
                if (timeout.ElapsedMilliseconds > PREPARE_SYSTEM_TIMEOUT_IN_MILLISECONDS && !CheckIfServerDialogIsOpen())
                {
                    // Indicate failure
                    isPrepared = false;
                    break;
                }
                await Task.Delay(1000);
            }
            timeout.Stop();

            return isPrepared;
        }

        private bool CheckIfServerDialogIsOpen()
        {
            bool serverDialogOpen = false;
            // The server path comes from the context's device type. A null or blank value means no
            // dialog is reported.
            string serverName = RegionContext?.DeviceType?.IMCServer;

            if (!string.IsNullOrWhiteSpace(serverName))
            {
                // Only the file name without its extension is compared, and only one server name
                // is checked for windows. Any other server reports no dialog, so the timeout
                // applies directly.
                serverName = System.IO.Path.GetFileNameWithoutExtension(serverName);
                if (serverName.Equals("OTO4OMS4", StringComparison.Ordinal))
                {
                    // GetProcessesByName matches process names without the extension, which is why
                    // the extension is stripped above.
                    var processes = Process.GetProcessesByName(serverName);
                    if (processes != null)
                    {
                        for (int i = 0; i < processes.Length; ++i)
                        {
                            if (processes[i] != null)
                            {
                                // Any visible window of any process with that name counts as an
                                // open dialog, and both loops stop at the first one found.
                                var handles = WinAPI.EnumerateProcessWindowHandles(processes[i].Id);
                                if (handles != null)
                                {
                                    foreach (IntPtr ptr in handles)
                                    {
                                        if (WinAPI.IsWindowVisible(ptr))
                                        {
                                            serverDialogOpen = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            if (serverDialogOpen)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            return serverDialogOpen;
        }

        private void SetChartCurves(IDomainCurve rightCurve, IDomainCurve leftCurve)
        {
            if (RegionContext != null)
            {
                // Only sides included in MeasuredSide are drawn. A null curve for a side is
                // skipped by SetChartCurve.
                if (RegionContext.MeasuredSide.ContainsSide(EarSide.Right))
                {
                    this.SetChartCurve(RegionContext.GetChartViewModel(EarSide.Right), rightCurve);
                }

                if (RegionContext.MeasuredSide.ContainsSide(EarSide.Left))
                {
                    this.SetChartCurve(RegionContext.GetChartViewModel(EarSide.Left), leftCurve);
                }
            }
        }

        private void SetChartCurve(ChartViewModel viewModel, IDomainCurve curve)
        {
            if (viewModel != null && curve != null)
            {
                // The curve object itself is relabelled as insertion gain with no input level
                // before display. These are the curves that ClearCurves later removes.
                curve.CurveType = CurveType.InsertionGain;
                curve.SoundInputLevel = InputLevel.None;
                viewModel.UpdateCurve(curve);
            }
        }

        private void ClearCurves()
        {
            if (RegionContext != null)
            {
                if (RegionContext.RightChartViewModel != null)
                {
                    // Only InsertionGain curves are cleared. Curves of other types on the charts
                    // stay.
                    RegionContext.RightChartViewModel.ClearCurves(CurveType.InsertionGain);
                }
                if (RegionContext.LeftChartViewModel != null)
                {
                    RegionContext.LeftChartViewModel.ClearCurves(CurveType.InsertionGain);
                }
            }
        }
        #endregion General
        #endregion Helper Methods
        #endregion Methods
    }
}
