/*
 * Runs the connection dialog as a state machine covering the left and right ear. Initialize
 * records the starting mode, builds a ConnectStateHandler and enters its first state. From then on
 * SetNextState asks the handler for the next state, and SetState pushes each state to the dialog
 * view model through the dialog's update commands, reaching PerformNextAction either directly or
 * through SetViewModelState. A CloseDialog or ExitFittingSoftware state skips the handler and ends
 * in CloseWindow, which runs the dialog's close command with a result. The many EarSide and bool
 * properties are flags exposed to the rest of the connection flow, and the parameter objects hand
 * this instance to the view-model commands. Connection-loss callbacks from the framework
 * controller either switch state at once or record the side so the next SetNextState call turns
 * into a lost-connection state.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.Models;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.UI.Support;
using System;
using System.Windows;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine
{
    /// <summary>
    /// Disposable because the constructor subscribes to session and framework-controller events and
    /// installs a connection-lost delegate on the controller; until Dispose removes them, those
    /// objects keep this instance reachable and keep calling its handlers.
    /// </summary>
    public class StateMachine : IDisposable
    {
        #region Private Fields and events

        private ISession _Session;
        /// <summary>
        /// These three commands are copied from the dialog view model in the constructor.
        /// SetViewModelState, SetState and CloseWindow only execute them after CanExecute accepts
        /// the parameter.
        /// </summary>
        private DelegateCommand<ConnectionViewModelStateParameter> _UpdateConnectionViewModelStateParameterCommand;
        private DelegateCommand<ConnectionStateParameter> _UpdateConnectionStateParameterCommand;
        private DelegateCommand _CloseCommand;

        /// <summary>
        /// Passed in by the constructor; Initialize reads the three child view models from it, and
        /// SetViewModelState compares against its current view-model state parameter.
        /// </summary>
        private ConnectionDialogViewModel _ConnectionDialogViewModel;
        private ConnectionCompressionSelectionViewModel _ConnectionCompressionSelectionViewModel;
        /// <summary>
        /// Assigned only in Initialize. RightDevice, LeftDevice, RightProduct and LeftProduct all
        /// read through it, so those properties and most helpers below need Initialize to have run
        /// first.
        /// </summary>
        private ConnectionViewModel _ConnectionViewModel;
        private ConnectionWirelessViewModel _ConnectionWirelessViewModel;

        /// <summary>
        /// Created in Initialize from the same dialog view model, session and controller. It owns
        /// the current state, chooses the next one, maps states to view-model states and runs each
        /// state's action.
        /// </summary>
        private ConnectStateHandler _StateHandler;

        internal DeviceOptions LeftHIMissingOptions;
        internal DeviceOptions RightHIMissingOptions;

        #endregion Private Fields and events

        #region State machine status data and flags

        #region Initial state handling

        /// <summary>
        /// May be null; the constructor, Initialize, the ReadDeviceNeededSide setter,
        /// GetPinValidationSide and Dispose check it, while CloseWindow, ResetProperties and the
        /// two simulation checks call it directly and so need a controller.
        /// </summary>
        public IFrameWorkController FrameworkController { get; private set; }

        /// <summary>
        /// Set to Connect by the constructor and replaced by Initialize. SetState can later set it
        /// back to Connect on a lost connection, which also changes every mode property derived
        /// from it below.
        /// </summary>
        public ConnectionWindowState InitialState { get; internal set; }

        #endregion Initial state handling Settings

        #region Class result properties

        /// <summary>
        /// Holds whatever SetState finally applied, which after TryForceState may differ from the
        /// state that was requested.
        /// </summary>
        public ConnectionStates ConnectionState { get; private set; }

        /// <summary>
        /// SetState writes the new state here, not the one it replaces, except for TDWarning and
        /// TDConnectionLost. So during a TD state this still holds the last non-TD state; otherwise
        /// it equals ConnectionState.
        /// </summary>
        public ConnectionStates PreviousState { get; private set; }

        public DelegateCommand CloseCommand { get { return _CloseCommand; } }

        /// <summary>
        /// Set only by Initialize for the four express-fit window states and never cleared.
        /// SetNextState and the connection-lost callback use it to pick LostConnectionExpressFit
        /// over LostConnection.
        /// </summary>
        internal bool IsInExpressFitMode { get; private set; } = false;

        /// <summary>
        /// These mode checks are computed from InitialState each time they are read, so they stop
        /// being true once SetState switches InitialState to Connect.
        /// </summary>
        internal bool IsSimulationMode { get { return InitialState == ConnectionWindowState.Simulate; } }

        internal bool IsReconfigurationMode { get { return InitialState == ConnectionWindowState.Reconfigure; } }

        internal bool IsDfsCalibrationMode { get { return InitialState == ConnectionWindowState.DfsCalibration; } }

        internal bool IsExitFittingSoftwareMode { get { return InitialState == ConnectionWindowState.ExitFittingSoftware; } }

        internal bool IsInTestMode { get { return InitialState == ConnectionWindowState.TestModeNotConnected || InitialState == ConnectionWindowState.TestModeConnected; } }

        internal bool IsInRestoreMode { get { return InitialState == ConnectionWindowState.FirmwareReset || InitialState == ConnectionWindowState.FactoryReset; } }

        internal bool IsInExplicitRead { get { return InitialState == ConnectionWindowState.ExplicitRead; } }

        /// <summary>
        /// Cleared by the constructor but left alone by ResetProperties.
        /// </summary>
        internal bool SkipPinValidation { get; set; } = false;

        internal bool ShowCommDevice { get; private set; }

        /// <summary>
        /// Written by ProcessNextStatebasedOnOperationResult before it chooses the next event, so
        /// the next state's code can read the status that led there.
        /// </summary>
        internal CommunicationStatusMessage LastOperationResult { get; private set; }

        #region Detected product properties

        /// <summary>
        /// Each of these four forwards to _ConnectionViewModel without a null check.
        /// </summary>
        internal DetectedDeviceInformation? RightDevice
        { get { return _ConnectionViewModel.RightDevice; } }

        internal DetectedDeviceInformation? LeftDevice
        { get { return _ConnectionViewModel.LeftDevice; } }

        internal Product RightProduct
        { get { return _ConnectionViewModel.RightProduct; } }

        internal Product LeftProduct
        { get { return _ConnectionViewModel.LeftProduct; } }

        #endregion Detected product properties

        #region Temp product properties

        internal ProductConversion RightDesiredConversion { get; set; }

        internal ProductConversion LeftDesiredConversion { get; set; }

        #endregion Temp product properties

        #region Error flags

        /// <summary>
        /// Grows in the connection-lost callback when a loss arrives during a running async
        /// operation or during Detect. It shrinks by the connected sides after a successful
        /// connect. ResetProperties keeps it, so it can still block ClearDevice there.
        /// </summary>
        internal EarSide LostConnectionSide { get; set; } = EarSide.NO_EARS;

        /// <summary>
        /// Initialize adds the disconnected side in Connect mode when one side is connected and the
        /// other simulated. A successful connect removes the connected sides again, and
        /// ResetProperties does not clear it.
        /// </summary>
        internal EarSide ReconnectingSide { get; set; } = EarSide.NO_EARS;

        /// <summary>
        /// This flag and each EarSide flag below it are put back to NO_EARS by ResetProperties; the
        /// code here adds sides to several of them with GetCombinedSide.
        /// </summary>
        internal EarSide DeviceCorruptSide { get; set; } = EarSide.NO_EARS;

        private EarSide _ReadDeviceNeededSide = EarSide.NO_EARS;
        /// <summary>
        /// The setter also copies the value to the framework controller when one is present, so a
        /// reset here also resets the controller's copy.
        /// </summary>
        internal EarSide ReadDeviceNeededSide
        {
            get { return _ReadDeviceNeededSide; }
            set
            {
                _ReadDeviceNeededSide = value;
                if (FrameworkController != null)
                {
                    FrameworkController.ReadDeviceNeededSide = value;
                }
            }
        }

        internal EarSide InitialFitNeededSide { get; set; } = EarSide.NO_EARS;

        internal EarSide SaveNeededSide { get; set; } = EarSide.NO_EARS;

        internal EarSide TempProductsNeededSide { get; set; } = EarSide.NO_EARS;

        internal EarSide TempProductsNeededToSide { get; set; } = EarSide.NO_EARS;

        internal EarSide BinauralToMonauralNeededSide { get; set; } = EarSide.NO_EARS;

        internal EarSide WrongSerialSide { get; set; } = EarSide.NO_EARS;

        internal EarSide UseConnectedSide { get; set; } = EarSide.NO_EARS;

        internal EarSide SimulatingOneSide { get; set; } = EarSide.NO_EARS;

        internal EarSide ReconfigureCheckSide { get; set; } = EarSide.NO_EARS;

        internal EarSide ReconfigurationNeededSide { get; set; } = EarSide.NO_EARS;

        internal EarSide DeviceDifferentSide { get; set; } = EarSide.NO_EARS;

        internal EarSide FilterSide { get; set; } = EarSide.NO_EARS;

        internal EarSide ReplaceWirelessSide { get; set; } = EarSide.NO_EARS;

        internal EarSide UseDeviceAudiogramSide { get; set; } = EarSide.NO_EARS;

        internal EarSide RecalculateGainSide { get; set; } = EarSide.NO_EARS;

        internal EarSide DateMismatchUseSessionSide { get; set; } = EarSide.NO_EARS;

        internal EarSide MissingTelDAISide { get; set; } = EarSide.NO_EARS;

        internal EarSide MonauralToBinauralSide { get; set; } = EarSide.NO_EARS;

        internal EarSide ClientDataMismatchSide { get; set; } = EarSide.NO_EARS;

        /// <summary>
        /// These bool flags through ResetToFactoryStart are all set back to false by
        /// ResetProperties.
        /// </summary>
        internal bool SetZeroDbAudiogram { get; set; } = false;

        internal bool IsReconfiguring { get; set; } = false;

        internal bool IsReconfigurationCompleted { get; set; } = false;

        internal bool ShowProgramMisMatchMessage { get; set; } = false;

        internal bool DetectIgnoreSession { get; set; } = false;

        internal bool DeviceUpdateIgnoreNeeded { get; set; } = false;

        internal bool DeviceUpdateNeeded { get; set; } = false;

        internal bool ShowSatisfyCompletion { get; set; } = false;

        internal bool ShowAccessoryMismatch { get; set; } = false;

        internal bool FirstFit { get; set; } = false;

        internal bool InsituStart { get; set; } = false;

        internal bool ResetToFactoryStart { get; set; } = false;

        /// <summary>
        /// Public, unlike the other side flags, but ResetProperties clears it and
        /// FirmwareCorruptedSide the same way.
        /// </summary>
        public EarSide RestoreSide { get; set; } = EarSide.NO_EARS;

        public EarSide FirmwareCorruptedSide { get; set; } = EarSide.NO_EARS;

        /// <summary>
        /// ResetProperties does not reset this value.
        /// </summary>
        public ReadStates ExplicitReadState { get; set; } = ReadStates.Unknown;
        #endregion Error flags
        #endregion Class result properties

        #endregion State machine status data and flags

        #region Constructor
        /// <summary>
        /// The constructor only caches references and hooks callbacks. Initialize must run before
        /// the state machine can move, because the child view models and the state handler are
        /// created there.
        /// </summary>
        public StateMachine(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController)
        {
            _ConnectionDialogViewModel = connectionDialogViewModel;
            _Session = session;
            _UpdateConnectionViewModelStateParameterCommand = connectionDialogViewModel.UpdateConnectionViewModelStateParameterCommand;
            _UpdateConnectionStateParameterCommand = connectionDialogViewModel.UpdateConnectionStateParameterCommand;
            _CloseCommand = connectionDialogViewModel.CloseCommand;
            FrameworkController = frameworkController;
            SkipPinValidation = false;
            // Connect is the default until Initialize is given the real starting mode.
            InitialState = ConnectionWindowState.Connect;
            LastOperationResult = CommunicationStatusMessage.Success;
            if (FrameworkController != null)
            {
                // This is a plain delegate assignment, not an event subscription, so it replaces
                // any override already on the controller. Initialize removes it again for the two
                // reset modes.
                FrameworkController.ConnectionLostEventOverride = new ConnectionLostHandler(FrameworkController_ConnectionLostEventOverride);
                FrameworkController.ConnectProcessCompleted += FrameworkController_ConnectProcessCompleted;
            }
            if (_Session != null)
            {
                _Session.AdjustingBinauralWLProgramsHandler += OnAdjustingBinauralWLProgramsHandler;
            }
        }

        #endregion Constructor

        /// <summary>
        /// Call once after construction. Outside simulation mode it ends by entering the handler's
        /// first state; in simulation mode the machine waits for SetSimulationProducts and
        /// StartSimulation instead.
        /// </summary>
        public void Initialize(ConnectionWindowState initialState, bool showCommDevice)
        {
            InitialState = initialState;
            ShowCommDevice = showCommDevice;
            // InitialFit is the fallback: if the switch or the handler throws, the exception is
            // handled below and the machine still enters InitialFit (except in simulation mode).
            ConnectionStates state = ConnectionStates.InitialFit;
            try
            {
                _ConnectionCompressionSelectionViewModel = _ConnectionDialogViewModel.ConnectionCompressionSelectionViewModel;
                _ConnectionViewModel = _ConnectionDialogViewModel.ConnectionViewModel;
                _ConnectionWirelessViewModel = _ConnectionDialogViewModel.ConnectionWirelessViewModel;

                // A new handler per Initialize call, built after the child view models so that it
                // starts from the same dialog objects.
                _StateHandler = new ConnectStateHandler(_ConnectionDialogViewModel, _Session, this.FrameworkController);

                // Paired with NLogMethodEnd in CloseWindow.
                Support.Logger.NLogMethodStart("Connection");

                switch (InitialState)
                {
                    case ConnectionWindowState.Connect:
                        // Loads the session's activated products into the view model. When one
                        // side is connected and the other only simulated, the disconnected side is
                        // added to ReconnectingSide so it is treated as a side to reconnect.
                        SetProductsToActiveProducts();
                        if (_Session.IsOneSideConnectedOneSideSimulated(EarSide.BOTH_EARS))
                        {
                            ReconnectingSide = EarSideExtensions.GetCombinedSide(ReconnectingSide, _Session.GetDisconnectedSide());
                        }
                        break;
                    case ConnectionWindowState.LostConnection:
                        SetProductsToActiveProducts();
                        break;
                    case ConnectionWindowState.Reconfigure:
                        // Reconfiguration can start without connected products, in which case the
                        // view model keeps whatever products it already has.
                        if (_Session.HasConnectedProducts())
                        {
                            SetProductsToActiveProducts();
                        }
                        break;
                    // The four express-fit variants differ only in the handler's flow; here they
                    // just raise IsInExpressFitMode.
                    case ConnectionWindowState.ExpressFitFull:
                    case ConnectionWindowState.ExpressFitNoCalibration:
                    case ConnectionWindowState.ExpressFitNoAutoREM:
                    case ConnectionWindowState.ExpressFitBasic:
                        IsInExpressFitMode = true;
                        break;
                    case ConnectionWindowState.FactoryReset:
                    case ConnectionWindowState.FirmwareReset:
                        // During firmware or factory reset the override is removed, so a
                        // connection loss from the controller no longer reaches
                        // FrameworkController_ConnectionLostEventOverride.
                        if (FrameworkController != null)
                        {
                            FrameworkController.ConnectionLostEventOverride = null;
                        }
                        break;
                    // These modes need no setup here; the handler's Initialize does the rest.
                    case ConnectionWindowState.Simulate:
                    case ConnectionWindowState.DfsCalibration:
                    case ConnectionWindowState.TestModeNotConnected:
                    case ConnectionWindowState.TestModeConnected:
                    case ConnectionWindowState.ExitFittingSoftware:
                    case ConnectionWindowState.ExplicitRead:
                        break;
                    default:
                        // An unlisted window state throws, the catch below hands it to
                        // ExceptionHandler, and the machine falls back to InitialFit.
                        throw new Exception("Initial State handling not defined for state: " + initialState.ToString());
                }
                state = _StateHandler.Initialize(initialState);
            }
            catch (Exception ex)
            {
                Support.ExceptionHandler.HandleException(ex);
            }
            // In simulation mode nothing is shown until the products to simulate are supplied.
            if (IsSimulationMode == false)
            {
                SetState(state);
            }
        }

        /// <summary>
        /// A side that is already connected is never simulated. For example, with the right ear
        /// connected and both products given, only the left product goes to the view model; with
        /// both ears connected nothing is left, so the dialog closes.
        /// </summary>
        public void SetSimulationProducts(Product rightProduct, Product leftProduct)
        {
            EarSide connectedSide = _Session.GetConnectedSide();
            if (connectedSide.ContainsSide(EarSide.RIGHT_EAR))
            {
                rightProduct = null;
            }
            if (connectedSide.ContainsSide(EarSide.LEFT_EAR))
            {
                leftProduct = null;
            }
            if (rightProduct == null && leftProduct == null)
            {
                SetState(ConnectionStates.CloseDialog);
            }
            else
            {
                // The true flag is passed on every simulation path here, while
                // SetProductsToActiveProducts passes false.
                _ConnectionViewModel.SetProducts(rightProduct, leftProduct, true);
            }
        }

        /// <summary>
        /// Does nothing before Initialize has fetched the wireless view model.
        /// </summary>
        public void SetPreselectedWirelessProducts(string leftSerialNumber, string rightSerialNumber)
        {
            if (_ConnectionWirelessViewModel != null)
            {
                _ConnectionWirelessViewModel.SetPreselectedWirelessProducts(leftSerialNumber, rightSerialNumber);
            }
        }

        /// <summary>
        /// Missing sides of a binaural session are first removed from the fitting. If one side was
        /// dropped while the remaining side already matches the session's device, the dialog closes
        /// at once; otherwise the handler continues with a Continue event.
        /// </summary>
        public void StartSimulation()
        {
            this.ValidateSessionProductsBeforeSimualtion();
            if (this.SameProductOneRemoved())
            {
                this.SetState(ConnectionStates.CloseDialog);
            }
            else
            {
                this.SetNextState(ConnectionStateEvents.Continue);
            }
        }

        /// <summary>
        /// A recorded connection loss takes priority over the requested event, unless the machine
        /// is already in a lost-connection state.
        /// </summary>
        public void SetNextState(ConnectionStateEvents connectionStateEvent)
        {
            // CloseDialog is the fallback, so an exception while choosing the next state closes
            // the dialog instead of leaving it stuck.
            ConnectionStates state = ConnectionStates.CloseDialog;
            try
            {
                if (LostConnectionSide != EarSide.NO_EARS && ConnectionState != ConnectionStates.LostConnection && ConnectionState != ConnectionStates.LostConnectionExpressFit)
                {
                    // Progress data is cleared first so that the lost-connection state starts
                    // without the earlier step's progress.
                    _ConnectionViewModel.ClearProgressData();
                    if (IsInExpressFitMode)
                    {
                        state = ConnectionStates.LostConnectionExpressFit;
                    }
                    else
                    {
                        state = ConnectionStates.LostConnection;
                    }
                }
                else
                {
                    // The normal path: the handler maps the current state and event to the next
                    // state.
                    state = _StateHandler.GetNextState(connectionStateEvent);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            SetState(state);
        }

        /// <summary>
        /// Applies a state in two layers: first the connection state through its command, then the
        /// matching view-model state, which may lead to PerformNextAction. Closing states go
        /// straight to PerformNextAction without the handler.
        /// </summary>
        private void SetState(ConnectionStates state)
        {
            // TD states leave PreviousState alone so that it still names the state to return to
            // after the TD state ends.
            if (state != ConnectionStates.TDWarning && state != ConnectionStates.TDConnectionLost)
            {
                PreviousState = state;
            }
            if (state == ConnectionStates.CloseDialog || state == ConnectionStates.ExitFittingSoftware)
            {
                ConnectionState = state;
                PerformNextAction();
            }
            else
            {
                // Forcing is only asked for when the handler is not already in the requested
                // state; the handler may return a different state, and that returned value is the
                // one applied and sent to the view.
                if (_StateHandler.CurrentState != state)
                {
                    state = _StateHandler.TryForceState(state);
                }
                ConnectionState = state;
                if (ConnectionState == ConnectionStates.LostConnection)
                {
                    // A lost connection during reconfiguration, calibration or exit mode turns the
                    // rest of the flow into a normal connect: InitialState becomes Connect and the
                    // handler rebuilds its flow from that, which also turns those mode checks
                    // false.
                    if (IsReconfigurationMode || IsDfsCalibrationMode || IsExitFittingSoftwareMode)
                    {
                        InitialState = ConnectionWindowState.Connect;
                        _StateHandler.ReinitializeConnectionFlow(InitialState);
                    }
                }
                try
                {
                    // The parameter carries this instance and the state to the view model. A
                    // failing command is handled here, so the view-model state below is still
                    // applied.
                    ConnectionStateParameter param = new ConnectionStateParameter(this, state);
                    if (_UpdateConnectionStateParameterCommand.CanExecute(param))
                    {
                        _UpdateConnectionStateParameterCommand.Execute(param);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                }
                // view model command may have been called here with a new value.
                ConnectionViewModelStates viewModelState = _StateHandler.GetViewModelState();
                // The view-model state is read after the command runs so that it reflects anything
                // that command changed.
                SetViewModelState(viewModelState);
            }
        }

        /// <summary>
        /// An unchanged view-model state means no view change is pending, so the next action runs
        /// at once. A changed state is only sent through the update command; PerformNextAction is
        /// not called from this branch.
        /// </summary>
        public void SetViewModelState(ConnectionViewModelStates connectionViewModelState)
        {
            if (connectionViewModelState == _ConnectionDialogViewModel.CurrentConnectionViewModelStateParameter.ConnectionState)
            {
                PerformNextAction();
            }
            else
            {
                ConnectionViewModelStateParameter param = new ConnectionViewModelStateParameter(this, connectionViewModelState);
                if (_UpdateConnectionViewModelStateParameterCommand.CanExecute(param))
                {
                    _UpdateConnectionViewModelStateParameterCommand.Execute(param);
                }
            }
        }

        /// <summary>
        /// Runs the side effect of the current state: closing states close the window with a
        /// result, and every other state shows the handler's progress stage and then runs the
        /// handler's action. Exceptions are handled here and do not reach the caller.
        /// </summary>
        public void PerformNextAction()
        {
            try
            {
                switch (ConnectionState)
                {
                    case ConnectionStates.CloseDialog:
                        {
                            // The close result is chosen in this order: Insitu needs InsituStart
                            // and every activated side connected; otherwise ResetToFactoryStart
                            // gives ResetToFactory; otherwise Complete.
                            if (InsituStart && GetIsConnected())
                            {
                                CloseWindow(ConnectionWindowResults.Insitu);
                                break;
                            }
                            else if (ResetToFactoryStart)
                            {
                                CloseWindow(ConnectionWindowResults.ResetToFactory);
                                break;
                            }
                            else
                            {
                                CloseWindow(ConnectionWindowResults.Complete);
                                break;
                            }
                        }
                    case ConnectionStates.ExitFittingSoftware:
                        CloseWindow(ConnectionWindowResults.CloseFittingSoftware);
                        break;

                    default:
                        // The progress stage is set before the action runs, so the view shows the
                        // stage that the action belongs to.
                        _ConnectionViewModel.SetProgressStage(_StateHandler.ProgressStage);
                        _StateHandler.ExecuteAction();
                        break;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Ends the dialog: temporary products for both ears are cleared and the controller checks
        /// its connection state before the close command receives the result. The close command
        /// runs only if CanExecute accepts the result.
        /// </summary>
        private void CloseWindow(ConnectionWindowResults connectionWindowResults = ConnectionWindowResults.Complete)
        {
            Support.Logger.NLogMethodEnd("Connection");
            _Session.ClearTempProducts(EarSide.BOTH_EARS);
            FrameworkController.VerifyConnectionState();
            if (_CloseCommand.CanExecute(connectionWindowResults))
            {
                _CloseCommand.Execute(connectionWindowResults);
            }
        }

        /// <summary>
        /// Closes the application's main window through the WPF Application object.
        /// </summary>
        private void ExitFittingSoftware()
        {
            Application.Current.MainWindow.Close();
        }

        /// <summary>
        /// True only when the activated and connected sides match exactly. For example, activated
        /// BOTH_EARS with only RIGHT_EAR connected gives false, and NO_EARS on both gives true.
        /// </summary>
        private bool GetIsConnected()
        {
            return _Session.GetActivatedProductSide() == _Session.GetConnectedSide();
        }

        /// <summary>
        /// A side with no activated product is passed as null; the false flag is the same one used
        /// on the non-simulation reconfiguration path.
        /// </summary>
        private void SetProductsToActiveProducts()
        {
            Product right = null;
            Product left = null;
            if (_Session.RightProductActivated)
            {
                right = _Session.ActiveProductRight.ProductStore;
            }

            if (_Session.LeftProductActivated)
            {
                left = _Session.ActiveProductLeft.ProductStore;
            }
            _ConnectionViewModel.SetProducts(right, left, false);
        }

        /// <summary>
        /// Applies only to binaural sessions where at least one view-model product is missing. The
        /// missing side is removed from the fitting; when both are missing, both sides are removed
        /// and the case is logged.
        /// </summary>
        private void ValidateSessionProductsBeforeSimualtion()
        {
            if (_Session.IsBinaural)
            {
                if (this.RightProduct == null || this.LeftProduct == null)
                {
                    EarSide remove = EarSide.NO_EARS;
                    if (this.RightProduct == null && this.LeftProduct == null)
                    {
                        remove = EarSide.BOTH_EARS;
                        Logger.LogData("ConnectionStateMachine.ValidateSessionProductsBeforeTransfer: both selected products are missing; Invalid state");
                    }
                    else if (this.RightProduct == null)
                    {
                        remove = EarSide.RIGHT_EAR;
                    }
                    else if (this.LeftProduct == null)
                    {
                        remove = EarSide.LEFT_EAR;
                    }
                    if (remove != EarSide.NO_EARS)
                    {
                        this.FrameworkController.RemoveFittingForSide(remove, true);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when exactly one side's product is missing and the remaining side's
        /// product has the same device name as the session's active product on that side; then the
        /// missing side is removed from the fitting. With both products missing, nothing is removed
        /// and the result is false.
        /// </summary>
        private bool SameProductOneRemoved()
        {
            bool oneRemoved = false;
            if (_Session.IsBinaural)
            {
                if (this.RightProduct == null || this.LeftProduct == null)
                {
                    bool rightSame = false;
                    bool leftSame = false;
                    EarSide remove = EarSide.NO_EARS;
                    if (this.RightProduct == null && this.LeftProduct == null)
                    {
                        remove = EarSide.BOTH_EARS;
                        Logger.LogData("ConnectionStateMachine.SameProductOneRemoved: both selected products are missing; Invalid state");
                    }
                    else if (this.RightProduct == null)
                    {
                        remove = EarSide.RIGHT_EAR;
                        if (this._Session.ActiveProductLeft.GetDeviceName() == this.LeftProduct.GetDeviceName())
                        {
                            leftSame = true;
                        }
                    }
                    else if (this.LeftProduct == null)
                    {
                        remove = EarSide.LEFT_EAR;
                        if (this._Session.ActiveProductRight.GetDeviceName() == this.RightProduct.GetDeviceName())
                        {
                            rightSame = true;
                        }
                    }

                    if (rightSame || leftSame)
                    {
                        this.FrameworkController.RemoveFittingForSide(remove, true);
                        oneRemoved = true;
                    }
                }
            }
            return oneRemoved;
        }

        /// <summary>
        /// Clears the per-connection flags and the connection view model before a new pass.
        /// LostConnectionSide, ReconnectingSide, ExplicitReadState, SkipPinValidation and the
        /// desired conversions are kept.
        /// </summary>
        internal void ResetProperties()
        {
            this.DeviceCorruptSide = EarSide.NO_EARS;
            this.ReadDeviceNeededSide = EarSide.NO_EARS;
            this.InitialFitNeededSide = EarSide.NO_EARS;
            this.SaveNeededSide = EarSide.NO_EARS;
            this.TempProductsNeededSide = EarSide.NO_EARS;
            this.TempProductsNeededToSide = EarSide.NO_EARS;
            this.BinauralToMonauralNeededSide = EarSide.NO_EARS;
            this.UseConnectedSide = EarSide.NO_EARS;
            this.SimulatingOneSide = EarSide.NO_EARS;
            this.ReconfigureCheckSide = EarSide.NO_EARS;
            this.ReconfigurationNeededSide = EarSide.NO_EARS;
            this.WrongSerialSide = EarSide.NO_EARS;
            this.DeviceDifferentSide = EarSide.NO_EARS;
            this.FilterSide = EarSide.NO_EARS;
            this.ReplaceWirelessSide = EarSide.NO_EARS;
            this.UseDeviceAudiogramSide = EarSide.NO_EARS;
            this.DateMismatchUseSessionSide = EarSide.NO_EARS;
            this.MissingTelDAISide = EarSide.NO_EARS;
            this.ClientDataMismatchSide = EarSide.NO_EARS;
            this.SetZeroDbAudiogram = false;
            this.IsReconfiguring = false;
            this.IsReconfigurationCompleted = false;
            this.ShowProgramMisMatchMessage = false;
            this.DetectIgnoreSession = false;
            this.DeviceUpdateIgnoreNeeded = false;
            this.DeviceUpdateNeeded = false;
            this.ShowSatisfyCompletion = false;
            this.ShowAccessoryMismatch = false;
            this.FirstFit = false;
            this.RecalculateGainSide = EarSide.NO_EARS;
            this.MonauralToBinauralSide = EarSide.NO_EARS;
            this.InsituStart = false;
            this.ResetToFactoryStart = false;
            this.FirmwareCorruptedSide = EarSide.NO_EARS;
            this.RestoreSide = EarSide.NO_EARS;

            this._ConnectionViewModel.Reset();
            // Detected devices are cleared only outside a lost-connection context. The cleared
            // side is BOTH_EARS filtered by the connected side, so devices on ears that are still
            // connected are left in place.
            if (this.InitialState != ConnectionWindowState.LostConnection &&
                       this.LostConnectionSide == EarSide.NO_EARS &&
                       this.ReconnectingSide == EarSide.NO_EARS)
            {
                this.FrameworkController.DeviceManager.ClearDevice(EarSide.BOTH_EARS.GetFilteredSide(_Session.GetConnectedSide()));
            }
        }

        /// <summary>
        /// Any status other than Success replaces the caller's event with Failed, so one caller can
        /// report success and failure through the same call.
        /// </summary>
        internal void ProcessNextStatebasedOnOperationResult(ConnectionStateEvents connectionStateEvent, CommunicationStatusMessage result)
        {
            LastOperationResult = result;
            if (result == CommunicationStatusMessage.Success)
            {
                SetNextState(connectionStateEvent);
            }
            else
            {
                SetNextState(ConnectionStateEvents.Failed);
            }
        }

        /// <summary>
        /// Resetting only happens when the wireless view model exists and the communication is
        /// wireless.
        /// </summary>
        internal void UpdateDeviceDetectionForWireless()
        {
            if ((_ConnectionWirelessViewModel != null) && _ConnectionWirelessViewModel.CommIsWireless)
            {
                _ConnectionWirelessViewModel.ResetViewModel();
            }
        }

        /// <summary>
        /// Only a single ear with a product is accepted; BOTH_EARS, NO_EARS or a null product
        /// change nothing. The fitting range uses the open or the closed range values depending on
        /// IsOpenDevice, and the curve uses that ear's air-conduction audiogram from the session.
        /// </summary>
        internal void SetProductsForImageDisplay(EarSide side, Product product)
        {
            if (side != EarSide.BOTH_EARS && side != EarSide.NO_EARS && product != null)
            {
                if (side == EarSide.LEFT_EAR)
                {
                    _ConnectionViewModel.LeftProduct = product;
                    _ConnectionViewModel.LeftFittingRange = ChartingHelper.CreatePointCollectionFromFittingRangeValues((product.IsOpenDevice) ? product.OpenFittingRangeValues : product.ClosedFittingRangeValues);
                    _ConnectionViewModel.LeftACCurve = ChartingHelper.CreateSeriesPointsBasedOnSysCurve(_Session.Audiograms[EarSide.LEFT_EAR].AirConduction, true);
                }
                else
                {
                    _ConnectionViewModel.RightProduct = product;
                    _ConnectionViewModel.RightFittingRange = ChartingHelper.CreatePointCollectionFromFittingRangeValues((product.IsOpenDevice) ? product.OpenFittingRangeValues : product.ClosedFittingRangeValues);
                    _ConnectionViewModel.RightACCurve = ChartingHelper.CreateSeriesPointsBasedOnSysCurve(_Session.Audiograms[EarSide.RIGHT_EAR].AirConduction, true);
                }
            }
        }

        /// <summary>
        /// Built from which detected-device values are non-null. For example, only LeftDevice set
        /// gives LEFT_EAR, and both set give both ears combined.
        /// </summary>
        internal EarSide GetDetectedSide()
        {
            EarSide detectedSide = EarSide.NO_EARS;
            if (RightDevice != null)
            {
                detectedSide = detectedSide.GetCombinedSide(EarSide.RIGHT_EAR);
            }
            if (LeftDevice != null)
            {
                detectedSide = detectedSide.GetCombinedSide(EarSide.LEFT_EAR);
            }
            return detectedSide;
        }

        /// <summary>
        /// Only a single ear returns a device; BOTH_EARS or NO_EARS return null.
        /// </summary>
        internal DetectedDeviceInformation? GetDetectedDevice(EarSide side)
        {
            DetectedDeviceInformation? info = null;
            if (side == EarSide.RIGHT_EAR)
            {
                info = this.RightDevice;
            }
            else if (side == EarSide.LEFT_EAR)
            {
                info = this.LeftDevice;
            }
            return info;
        }

        /// <summary>
        /// Compares, for each ear, the product picked for reconfiguration with the view-model
        /// product and the session's active product, and from that sets SaveNeededSide,
        /// TempProductsNeededSide or ReconfigurationNeededSide, or adopts the product directly.
        /// </summary>
        internal void SetReconfigurationParameters()
        {
            // Read once, so both ears use the same answer and the same timestamp.
            bool canSaveDevice = _Session.CanLoadFromHost();
            DateTimeOffset now = DateTimeOffset.UtcNow;
            // In simulation each side is checked only when it has both a reconfiguration product
            // and an activated session product, since one side can be simulated while the other is
            // reconfigured.
            if (this.IsSimulationMode)
            {
                bool performedReconfigure = false;
                // simulation needs to hanlde the possiblity of simulating 
                // one side and reconfiguring the other
                if (_ConnectionViewModel.RightReconfigureProduct != null && _Session.RightProductActivated == true)
                {
                    performedReconfigure = true;
                    Product reconfiguredProduct = _ConnectionViewModel.RightReconfigureProduct;
                    // Same product ID as the active session product: the product is put straight
                    // into the view model and the selection is cleared. Otherwise, matching only
                    // the view-model product marks temp products (and a save if allowed); matching
                    // neither marks the side for reconfiguration.
                    if (reconfiguredProduct.ProductID == _Session.ActiveProductRight.ProductStore.ProductID)
                    {
                        _ConnectionViewModel.SetProducts(reconfiguredProduct, LeftProduct, true);
                        _ConnectionViewModel.RightReconfigureProduct = null;
                    }
                    else if (reconfiguredProduct.ProductID == RightProduct.ProductID)
                    {
                        TempProductsNeededSide = TempProductsNeededSide.GetCombinedSide(EarSide.RIGHT_EAR);
                        _ConnectionViewModel.RightReconfigureProduct = null;
                        if (canSaveDevice)
                        {
                            _Session.TimestampSave = now;
                            SaveNeededSide = SaveNeededSide.GetCombinedSide(EarSide.RIGHT_EAR);
                        }
                    }
                    else
                    {
                        ReconfigurationNeededSide = ReconfigurationNeededSide.GetCombinedSide(EarSide.RIGHT_EAR);
                    }
                }
                if (_ConnectionViewModel.LeftReconfigureProduct != null && _Session.LeftProductActivated == true)
                {
                    performedReconfigure = true;
                    Product reconfiguredProduct = _ConnectionViewModel.LeftReconfigureProduct;
                    if (reconfiguredProduct.ProductID == _Session.ActiveProductLeft.ProductStore.ProductID)
                    {
                        _ConnectionViewModel.SetProducts(RightProduct, reconfiguredProduct, true);
                        _ConnectionViewModel.LeftReconfigureProduct = null;
                    }
                    else if (reconfiguredProduct.ProductID == LeftProduct.ProductID)
                    {
                        TempProductsNeededSide = TempProductsNeededSide.GetCombinedSide(EarSide.LEFT_EAR);
                        _ConnectionViewModel.LeftReconfigureProduct = null;
                        if (canSaveDevice)
                        {
                            _Session.TimestampSave = now;
                            SaveNeededSide = SaveNeededSide.GetCombinedSide(EarSide.LEFT_EAR);
                        }
                    }
                    else
                    {
                        ReconfigurationNeededSide = ReconfigurationNeededSide.GetCombinedSide(EarSide.LEFT_EAR);
                    }
                }
                // IsReconfiguring is raised only on this simulation path, and only when at least
                // one side was examined.
                if (performedReconfigure)
                {
                    this.IsReconfiguring = true;
                }
            }
            else
            {
                #region Right Side
                // Outside simulation a side is checked only when both a reconfiguration product
                // and a view-model product exist.
                if (_ConnectionViewModel.RightReconfigureProduct != null && this.RightProduct != null)
                {
                    Product reconfiguredProduct = _ConnectionViewModel.RightReconfigureProduct;
                    // Without an activated session product, a different product ID marks the side
                    // for reconfiguration and puts the product into the view model, with null
                    // passed for the other ear.
                    if (_Session.RightProductActivated == false)
                    {
                        // there is no active product so reconfigure
                        // check here to see if the settings are different and reconfigure
                        if (reconfiguredProduct.ProductID != this.RightProduct.ProductID)
                        {
                            ReconfigurationNeededSide = ReconfigurationNeededSide.GetCombinedSide(EarSide.RIGHT_EAR);

                            _ConnectionViewModel.SetProducts(reconfiguredProduct, null, false);
                        }
                    }
                    else if (reconfiguredProduct.ProductID == this.RightProduct.ProductID)
                    {
                        // Example: active session product ID A, view-model product B and
                        // reconfiguration choice B give temp products needed (plus a save when
                        // loading from host is allowed). If all three are equal, nothing changes
                        // and the choice stays set.
                        if (reconfiguredProduct.ProductID != _Session.ActiveProductRight.ProductStore.ProductID)
                        {
                            TempProductsNeededSide = TempProductsNeededSide.GetCombinedSide(EarSide.RIGHT_EAR);
                            _ConnectionViewModel.RightReconfigureProduct = null;
                            if (canSaveDevice)
                            {
                                _Session.TimestampSave = now;
                                SaveNeededSide = SaveNeededSide.GetCombinedSide(EarSide.RIGHT_EAR);
                            }
                        }
                    }
                    else
                    {
                        // A choice that differs from the view-model product always marks the side
                        // for reconfiguration.
                        ReconfigurationNeededSide = ReconfigurationNeededSide.GetCombinedSide(EarSide.RIGHT_EAR);
                    }
                }

                #endregion Right Side
                #region Left Side
                // Same rules as the right side, applied to the left ear.
                if (_ConnectionViewModel.LeftReconfigureProduct != null && this.LeftProduct != null)
                {
                    Product reconfiguredProduct = _ConnectionViewModel.LeftReconfigureProduct;
                    if (_Session.LeftProductActivated == false)
                    {
                        // there is no active product so reconfigure
                        // check here to see if the settings are different and reconfigure
                        if (reconfiguredProduct.ProductID != this.LeftProduct.ProductID)
                        {
                            ReconfigurationNeededSide = ReconfigurationNeededSide.GetCombinedSide(EarSide.LEFT_EAR);
                            _ConnectionViewModel.SetProducts(null, reconfiguredProduct, false);
                        }
                    }
                    else if (reconfiguredProduct.ProductID == this.LeftProduct.ProductID)
                    {
                        if (reconfiguredProduct.ProductID != _Session.ActiveProductLeft.ProductStore.ProductID)
                        {
                            TempProductsNeededSide = TempProductsNeededSide.GetCombinedSide(EarSide.LEFT_EAR);
                            _ConnectionViewModel.LeftReconfigureProduct = null;
                            if (canSaveDevice)
                            {
                                _Session.TimestampSave = now;
                                SaveNeededSide = SaveNeededSide.GetCombinedSide(EarSide.LEFT_EAR);
                            }
                        }
                    }
                    else
                    {
                        ReconfigurationNeededSide = ReconfigurationNeededSide.GetCombinedSide(EarSide.LEFT_EAR);
                    }
                }
                #endregion Left Side
            }
        }

        /// <summary>
        /// The view-model product wins; the session's active product is used only when the view
        /// model gives null or empty. Any side other than a single ear returns an empty string, and
        /// a null path can come back when no fallback replaces it.
        /// </summary>
        internal string GetProductImage(EarSide side)
        {
            string imagePath = string.Empty;
            if (_ConnectionViewModel != null)
            {
                if (side == EarSide.RIGHT_EAR)
                {
                    if (_ConnectionViewModel.RightProduct != null)
                    {
                        imagePath = _ConnectionViewModel.RightProduct.MainPicturePath;
                    }
                }
                else if (side == EarSide.LEFT_EAR)
                {
                    if (_ConnectionViewModel.LeftProduct != null)
                    {
                        imagePath = _ConnectionViewModel.LeftProduct.MainPicturePath;
                    }
                }
            }
            if (_Session != null)
            {
                if (imagePath == null || imagePath.Equals(string.Empty))
                {
                    if (side == EarSide.RIGHT_EAR)
                    {
                        if ((_Session.ActiveProductRight != null) &&
                            (_Session.ActiveProductRight.ProductStore != null))
                        {
                            imagePath = _Session.ActiveProductRight.ProductStore.MainPicturePath;
                        }
                    }
                    else if (side == EarSide.LEFT_EAR)
                    {
                        if ((_Session.ActiveProductLeft != null) &&
                            (_Session.ActiveProductLeft.ProductStore != null))
                        {
                            imagePath = _Session.ActiveProductLeft.ProductStore.MainPicturePath;
                        }
                    }
                }
            }
            return imagePath;
        }

        /// <summary>
        /// Same lookup order and fallback as GetProductImage, applied to the product name.
        /// </summary>
        internal string GetProductName(EarSide side)
        {
            string name = string.Empty;
            if (_ConnectionViewModel != null)
            {
                if (side == EarSide.RIGHT_EAR)
                {
                    if (_ConnectionViewModel.RightProduct != null)
                    {
                        name = _ConnectionViewModel.RightProduct.ProductName;
                    }
                }
                else if (side == EarSide.LEFT_EAR)
                {
                    if (_ConnectionViewModel.LeftProduct != null)
                    {
                        name = _ConnectionViewModel.LeftProduct.ProductName;
                    }
                }
            }
            if (_Session != null)
            {
                if (name == null || name.Equals(string.Empty))
                {
                    if (side == EarSide.RIGHT_EAR)
                    {
                        if ((_Session.ActiveProductRight != null) &&
                            (_Session.ActiveProductRight.ProductStore != null))
                        {
                            name = _Session.ActiveProductRight.ProductStore.ProductName;
                        }
                    }
                    else if (side == EarSide.LEFT_EAR)
                    {
                        if ((_Session.ActiveProductLeft != null) &&
                            (_Session.ActiveProductLeft.ProductStore != null))
                        {
                            name = _Session.ActiveProductLeft.ProductStore.ProductName;
                        }
                    }
                }
            }
            return name;
        }

        internal bool HasLostConnection()
        {
            return LostConnectionSide != EarSide.NO_EARS;
        }

        /// <summary>
        /// Starts from the sides whose session PIN is not valid, then filters out a side whose full
        /// detected device is missing. For example, both PINs invalid with only
        /// RightFullDetectedDevice null leaves LEFT_EAR.
        /// </summary>
        internal EarSide GetPinValidationSide()
        {
            EarSide side = EarSide.NO_EARS;
            if (_Session.IsPinValidRight == false)
            {
                side = side.GetCombinedSide(EarSide.RIGHT_EAR);
            }
            if (_Session.IsPinValidLeft == false)
            {
                side = side.GetCombinedSide(EarSide.LEFT_EAR);
            }
            if (this.FrameworkController != null && this.FrameworkController.DeviceManager != null)
            {
                if (side.ContainsSide(EarSide.RIGHT_EAR))
                {
                    if (this.FrameworkController.DeviceManager.RightFullDetectedDevice == null)
                    {
                        side = side.GetFilteredSide(EarSide.RIGHT_EAR);
                    }
                }
                if (side.ContainsSide(EarSide.LEFT_EAR))
                {
                    if (this.FrameworkController.DeviceManager.LeftFullDetectedDevice == null)
                    {
                        side = side.GetFilteredSide(EarSide.LEFT_EAR);
                    }
                }
            }
            return side;
        }

        #region Framework controller event handling

        /// <summary>
        /// Success removes the now connected ears from LostConnectionSide and ReconnectingSide. A
        /// failure or missing event data only cancels InsituStart, so the dialog will not close
        /// with the Insitu result.
        /// </summary>
        private void FrameworkController_ConnectProcessCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            if (e != null)
            {
                // The worker result is cast to CommunicationStatusMessage.
                if ((CommunicationStatusMessage)e.Result == CommunicationStatusMessage.Success)
                {
                    EarSide connectedSide = _Session.GetConnectedSide();
                    LostConnectionSide = LostConnectionSide.GetFilteredSide(connectedSide);
                    ReconnectingSide = ReconnectingSide.GetFilteredSide(connectedSide);
                }
                else
                {
                    InsituStart = false;
                }
            }
            else
            {
                Logger.LogData("StateMachine.FrameworkController_ConnectProcessCompleted: FuseWorkerCompletedEventArgs e == null.");
                InsituStart = false;
            }
        }

        /// <summary>
        /// Test mode always goes to TDConnectionLost, which leaves PreviousState unchanged.
        /// </summary>
        private void FrameworkController_ConnectionLostEventOverride(EarSide side)
        {
            if (IsInTestMode)
            {
                SetState(ConnectionStates.TDConnectionLost);
            }
            else if (!AsyncManager.IsRunning && ConnectionState != ConnectionStates.Detect)
            {
                if (IsInExpressFitMode)
                {
                    SetState(ConnectionStates.LostConnectionExpressFit);
                }
                else
                {
                    SetState(ConnectionStates.LostConnection);
                }
            }
            else
            {
                // Otherwise the ear is only recorded, and the next SetNextState call turns into
                // the lost-connection state instead of interrupting the running step.
                LostConnectionSide = LostConnectionSide.GetCombinedSide(side);
            }
        }

        /// <summary>
        /// The program-mismatch message is suppressed while a reconfiguration is in progress.
        /// </summary>
        private void OnAdjustingBinauralWLProgramsHandler(EventArgs<object> e)
        {
            if (!this.IsReconfiguring)
            {
                this.ShowProgramMisMatchMessage = true;
            }
        }
        #endregion Framework controller event handling
        /// <summary>
        /// The event subscriptions are removed here, and the ConnectionLostEventOverride delegate
        /// set in the constructor is cleared from the framework controller.
        /// </summary>
        public void Dispose()
        {
            // The null checks match the constructor, which subscribed only when each object was
            // present.
            if (this._Session != null)
            {
                this._Session.AdjustingBinauralWLProgramsHandler -= OnAdjustingBinauralWLProgramsHandler;
            }
            if (this.FrameworkController != null)
            {
                this.FrameworkController.ConnectProcessCompleted -= FrameworkController_ConnectProcessCompleted;
                // Assigning null is needed here because the override is a single delegate
                // property, not an event that -= could detach.
                this.FrameworkController.ConnectionLostEventOverride = null;

            }
        }
    }
}
