/*
 * Drives a connection dialog as an ordered list of ConnectionStates steps, choosing which step's
 * state object is live and which step comes next. Initialize clears all shared state, builds the
 * step list for the requested window mode through one of the Set...Flow builders and may force a
 * starting step; after that, callers advance with GetNextState or jump with TryForceState. Each
 * step becomes a fresh IConnectState through GetConnectState, and a step whose ShouldExecute
 * returns false is passed over automatically. _NextStateIndex tracks the position in the list, and
 * a per-flow map from steps to numbers feeds ProgressStage. A step with no state object leaves no
 * live step, which the public getters report as CloseDialog or CloseWindow.
 */
using System;
using System.Collections.Generic;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine
{
    /// <summary>
    /// Holds one flow at a time; calling Initialize again discards the previous list, index,
    /// progress map and live step.
    /// </summary>
    public class ConnectStateHandler
    {
        #region Fields

        /// <summary>
        /// Passed to every state object built by GetConnectState, and read here for ShowCommDevice,
        /// reconfiguration mode and express-fit mode.
        /// </summary>
        private ConnectionDialogViewModel _ConnectionDialogViewModel;
        /// <summary>
        /// Queried for connected products, the connected side and the comm device preference when a
        /// flow is chosen and when Back is routed; also handed to every state object.
        /// </summary>
        private ISession _Session;
        /// <summary>
        /// Not read by the handler itself; only forwarded to each state object's constructor.
        /// </summary>
        private IFrameWorkController _FrameworkController;

        /// <summary>
        /// The live step; null before a flow starts and after the walk reaches CloseDialog,
        /// ExitFittingSoftware or any step that GetConnectState does not map.
        /// </summary>
        private IConnectState _CurrentConnectState;

        /// <summary>
        /// Visiting order of the current flow; AddState keeps entries unique so IndexOf gives one
        /// position per step.
        /// </summary>
        private List<ConnectionStates> _ConnectionStates = new List<ConnectionStates>();
        /// <summary>
        /// Maps selected steps to a progress-bar stage; reaching a step that is not in the map
        /// leaves ProgressStage unchanged.
        /// </summary>
        private Dictionary<ConnectionStates, int> _ProgressStages = new Dictionary<ConnectionStates, int>();
        /// <summary>
        /// Position in _ConnectionStates of the step last moved to; -1 means not started, so the
        /// next GetNextState lands on index 0. It is also -1 after a jump to a step that is not in
        /// the list.
        /// </summary>
        private int _NextStateIndex;

        /// <summary>
        /// True only after Initialize with Simulate; it blocks the Back route to SelectCommDevice.
        /// </summary>
        private bool _IsSimulating;
        #endregion Fields

        #region Properties

        /// <summary>
        /// Reports CloseDialog whenever there is no live state object, so callers see a closed
        /// dialog both before a flow starts and after it runs past its last step.
        /// </summary>
        public ConnectionStates CurrentState
        {
            get
            {
                if (_CurrentConnectState == null)
                {
                    return ConnectionStates.CloseDialog;
                }

                return _CurrentConnectState.State;
            }
        }

        //-> used to identify the progress bar stage
        public int ProgressStage { get; private set; }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Only stores the three references; no flow exists until Initialize is called, so
        /// CurrentState reads CloseDialog until then.
        /// </summary>
        public ConnectStateHandler(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController)
        {
            _ConnectionDialogViewModel = connectionDialogViewModel;
            _Session = session;
            _FrameworkController = frameworkController;
        }
        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Resets every field, builds the flow for initialState and returns the step to show first.
        /// For example, Connect with no connected products and ShowCommDevice true builds the
        /// normal list, and the fallback below forces its first entry, SelectCommDevice. A window
        /// state with no case throws.
        /// </summary>
        public ConnectionStates Initialize(ConnectionWindowState initialState)
		{
            // Index -1 and a null live step make both the fallback below and the first
            // GetNextState start from the top of the list. ProgressStage is not reset here; only
            // the builders that assign it change it.
            _NextStateIndex = -1;
            _CurrentConnectState = null;
            _ConnectionStates.Clear();
            _ProgressStages.Clear();
            _IsSimulating = false;

            switch (initialState)
            {
                case ConnectionWindowState.Connect:
                    SetNormalConnectionFlow();
                    // With products already connected the normal list is still built, but the walk
                    // starts at a chosen step instead of its first entry.
                    if (_Session.HasConnectedProducts())
                    {
                        //if wireless comm device start with anti-loss check
                        if (_Session.CommDevicePreference.Value.ID == "FittingDongle:0")
                        {
                            // The index is still -1, so TryForceState sets it to DetectWireless's
                            // position and a later Continue moves on to Detect. If DetectWireless
                            // declines to execute, the inner GetNextState starts from index 0
                            // instead.
                            TryForceState(ConnectionStates.DetectWireless);
                        }
						// if transfer side or binaural to monaural, skip detecting both ears.
                        else if (_Session.IsOneSideConnectedOneSideSimulated(EarSide.BOTH_EARS))
                        {
                            // Starting at Detect passes over the earlier entries, including
                            // DetectWireless and any comm-device selection.
                            TryForceState(ConnectionStates.Detect);
                        }
                        else
                        {
                            // MonauralToBinaural is not an entry of the normal list, so IndexOf
                            // returns -1 and the next GetNextState continues from the list's first
                            // entry.
                            TryForceState(ConnectionStates.MonauralToBinaural);
                        }
                    }
                    break;

                case ConnectionWindowState.ExitFittingSoftware:
                    SetExitFittingSoftwareFlow();
                    break;

                case ConnectionWindowState.DfsCalibration:
                    // No list is built for this mode, so after the forced step the index is -1 in
                    // an empty list and the next GetNextState returns CloseDialog.
                    TryForceState(ConnectionStates.DfsCalibration);
                    break;

                // All four express-fit variants share one builder, which appends calibration and
                // AutoREM steps according to the variant.
                case ConnectionWindowState.ExpressFitBasic:
                case ConnectionWindowState.ExpressFitNoCalibration:
                case ConnectionWindowState.ExpressFitNoAutoREM:
                case ConnectionWindowState.ExpressFitFull:
                    SetExpressFitFlow(initialState);
                    break;

                case ConnectionWindowState.Reconfigure:

                    // Without connected products a reconfigure request falls back to the full
                    // normal connection list.
                    if (_Session.HasConnectedProducts())
                    {
                        SetReconfigureConnectedFlow();
                    }
                    else
                    {
                        SetNormalConnectionFlow();
                    }
                    
                    break;

                case ConnectionWindowState.Simulate:
                    // The fallback below skips Simulate, so no step is forced: Initialize returns
                    // CloseDialog for this mode and the first GetNextState picks
                    // WarningBinauralMismatch at index 0.
                    SetSimulationFlow();
                    _IsSimulating = true;
                    break;

                case ConnectionWindowState.LostConnection:

                    // Express-fit mode gets one forced step with no list, so the next GetNextState
                    // returns CloseDialog. Otherwise the normal list is built first, and
                    // LostConnection, not one of its entries, leaves the index at -1.
                    if (_ConnectionDialogViewModel.ConnectionViewModel.StateMachine.IsInExpressFitMode)
                    {
                        TryForceState(ConnectionStates.LostConnectionExpressFit);
                    }
                    else
                    {
                        SetNormalConnectionFlow();
                        TryForceState(ConnectionStates.LostConnection);
                    }

                    break;

                case ConnectionWindowState.TestModeNotConnected:
                    SetTestNotConnectedFlow();
                    break;

                case ConnectionWindowState.TestModeConnected:
                    SetTestConnectedFlow();
                    break;

                case ConnectionWindowState.FactoryReset:
                    SetFactoryResetFlow();
                    break;

                case ConnectionWindowState.FirmwareReset:
                    SetFirmwareResetFlow();
                    break;

                case ConnectionWindowState.ExplicitRead:
                    SetExplicitReadFlow();
                    break;

                default:
                    // Any ConnectionWindowState without a case throws rather than leaving an empty
                    // flow.
                    throw new Exception("Unknown initial state in ConnectStateHandler: " + initialState.ToString());
            }

            // Builders that forced nothing start at the list's first entry. The DfsCalibration and
            // express-fit lost-connection cases build no list, so Count is 0 and nothing is forced
            // here.
            if (_CurrentConnectState == null && _ConnectionStates.Count > 0 && initialState != ConnectionWindowState.Simulate)
            {
                TryForceState(_ConnectionStates[0]);
            }

            // A null live step here, as in Simulate or when a forced step skipped past the list
            // end, is reported as CloseDialog.
            if (_CurrentConnectState == null)
            {
                return ConnectionStates.CloseDialog;
            }

			return _CurrentConnectState.State;
		}

        /// <summary>
        /// Rebuilds only the Connect list. Unlike Initialize it keeps the live state object and
        /// forces no step, so the next GetNextState takes the new list's index 0 while the old
        /// step, if executed, still handles the event. The builder resets ProgressStage to 0. Other
        /// window states are ignored.
        /// </summary>
        public void ReinitializeConnectionFlow(ConnectionWindowState initialState)
		{
            // The reinitialize only applies to the Connect flow
            if (initialState == ConnectionWindowState.Connect)
            {
                _NextStateIndex = -1;
                _ConnectionStates.Clear();
                _ProgressStages.Clear();
                _IsSimulating = false;
                SetNormalConnectionFlow();
            }
        }

        /// <summary>
        /// Replaces the live step with a new object for state and returns the step actually
        /// reached, which can differ. If the new step declines to execute, GetNextState walks on,
        /// possibly past several steps; a null object gives CloseDialog. A forced jump changes
        /// ProgressStage only if that inner walk reaches a mapped step.
        /// </summary>
        public ConnectionStates TryForceState(ConnectionStates state)
		{
			ConnectionStates forcedState = ConnectionStates.CloseDialog;

			// Silently ignore forcing the state to the Missing Devices or Different Devices state
            // if we are in the middle of the binaural tp monaural on the Missing on Same Side state
            if (_CurrentConnectState != null && _CurrentConnectState.State == ConnectionStates.BinauralToMonaural)
            {
                // The caller still gets the requested value back, but the live object and the
                // index stay as they were, so CurrentState keeps reporting BinauralToMonaural.
                if (state == ConnectionStates.BinauralToMonauralDeviceDifferent ||
                    state == ConnectionStates.BinauralToMonauralDeviceMissing)
                {
                    forcedState = state;
                    return forcedState;
                }
            }

			// A new instance is built even when state equals the current step, so the previous
			// object is replaced.
			_CurrentConnectState = GetConnectState(state);

			if (_CurrentConnectState != null)
			{
                // The skip advances from _NextStateIndex as it stood before this call, not from
                // state's own position; right after Initialize that is -1, so the skip lands on
                // the list's first entry.
                if (!_CurrentConnectState.ShouldExecute())
                {
                    // The current state isn't executing (connected products no reconfigure or copy)
                    // so move ahead silently to the next state
                    GetNextState();
                }

                // The inner GetNextState may leave no live step, for example past the list end, in
                // which case CloseDialog is returned.
                if (_CurrentConnectState != null)
                {
                    if (_ConnectionStates != null)
                    {
                        // The index is re-aimed at state only when it is not already inside the
                        // list, so a forced jump mid-flow keeps the old position and the next
                        // Continue follows from there rather than from state.
                        if (_NextStateIndex < 0 || _NextStateIndex >= _ConnectionStates.Count)
                        {
                            _NextStateIndex = _ConnectionStates.IndexOf(state);
                        }
                    }

                    // After a skip this is the step the walk landed on, not the requested one.
                    forcedState = _CurrentConnectState.State;
				}
			}

			return forcedState;
		}

        /// <summary>
        /// Advances one list position, lets an executed live step redirect the move, updates
        /// ProgressStage and builds the new live step, recursing past any step whose ShouldExecute
        /// is false. The ExitFittingSoftware event yields ExitFittingSoftware and the CloseDialog
        /// event yields CloseDialog; both leave the live step null, since GetConnectState maps
        /// neither.
        /// </summary>
        public ConnectionStates GetNextState(ConnectionStateEvents stateEvent = ConnectionStateEvents.Continue, int recursiveCounter = 0)
		{
            // Avoid the risk of an infinite loop
            if (recursiveCounter > 50)
            {
                // The counter rises by one per skipped step; the longest list built here, the
                // normal connect flow, has up to 49 entries.
                throw new Exception("State Handler entered an eternal loop - aborted");
            }

			// Incremented before the event is examined, so ExitFittingSoftware and CloseDialog
			// events also consume a position.
			_NextStateIndex++;

			ConnectionStates nextState = ConnectionStates.CloseDialog;

            // ExitFittingSoftware takes priority over the list position; the CloseDialog event
            // skips the list block below entirely.
            if (stateEvent == ConnectionStateEvents.ExitFittingSoftware)
            {
                nextState = ConnectionStates.ExitFittingSoftware;
            }
            else if (stateEvent != ConnectionStateEvents.CloseDialog)
            {
                // Past the end of the list nextState stays CloseDialog, which ends the flow.
                if (_NextStateIndex < _ConnectionStates.Count)
                {
                    ConnectionStates nextConnectState = _ConnectionStates[_NextStateIndex];

                    //-> give the current state a chance to take control if we're currently executing
                    if (_CurrentConnectState != null && _CurrentConnectState.IsExecuted)
                    {
                        // Back from an executed step goes to CloseDialog or SelectCommDevice,
                        // except from the steps listed here, which receive Back through
                        // HandleStateEvent like any other event.
                        if (stateEvent == ConnectionStateEvents.Back
							&& _CurrentConnectState.State != ConnectionStates.DetectWireless
                            && _CurrentConnectState.State != ConnectionStates.FactoryPreResetInstrument
                            && _CurrentConnectState.State != ConnectionStates.FirmwarePreResetInstrument
                            && _CurrentConnectState.State != ConnectionStates.DeviceMissing
                            && _CurrentConnectState.State != ConnectionStates.ReplaceWireless
                            && _CurrentConnectState.State != ConnectionStates.NoCommDevice
                            && _CurrentConnectState.State != ConnectionStates.TDBackupTransfer
                            && _CurrentConnectState.State != ConnectionStates.TDTransfering
                            && _CurrentConnectState.State != ConnectionStates.TDTest
                            && _CurrentConnectState.State != ConnectionStates.TDRestore
                            && _CurrentConnectState.State != ConnectionStates.TDRestoring
                            && _CurrentConnectState.State != ConnectionStates.TDWarning
                            && _CurrentConnectState.State != ConnectionStates.InvalidPinWarning)
                        {
                            //-> don't allow a "Back" to the disabled Comm Device screens except for a restart from Simulation mode
                            //   that starts with a Select Comm Device screen
                            if ((_CurrentConnectState.State == ConnectionStates.SimulateMissingDevice) || _Session.HasConnectedProducts()
                                || _IsSimulating || IsInReconfigurationMode())
                            {
                                // Outside the test and reset flows CloseDialog is not a list
                                // entry, so the index below becomes -1; either way GetConnectState
                                // returns null and the dialog closes.
                                nextState = ConnectionStates.CloseDialog;
                            }
                            else
                            {
                                // We should be able to select the connect device
                                nextState = ConnectionStates.SelectCommDevice;
                            }
                        }
                        else
                        {
                            // The executed step chooses where to go, given the list's next entry
                            // as the default; it may return any step, including one that is not in
                            // the list.
                            nextState = _CurrentConnectState.HandleStateEvent(nextConnectState, stateEvent);
                        }
                    }
                    else
                    {

						// A live step that has not executed, or no live step at all, follows the
						// list order without consulting HandleStateEvent.
						nextState = nextConnectState;
                    }

                    // When the chosen step differs from the list's next entry, the index jumps to
                    // its position: with list [A, B, C] at A and A returning C, the index becomes
                    // 2. A step not in the list, such as SelectCommDevice when ShowCommDevice is
                    // false, sets it to -1, so the next Continue restarts at index 0.
                    if (nextState != nextConnectState)
                    {
                        _NextStateIndex = _ConnectionStates.IndexOf(nextState);
                    }

                    // Stages come only from the active flow's map, e.g. reaching ReadInfoSpace in
                    // the normal flow sets 2, and only while the index was inside the list.
                    if (_ProgressStages.ContainsKey(nextState))
                    {
                        ProgressStage = _ProgressStages[nextState];
                    }
                }

                // Every move builds a new state object; CloseDialog, ExitFittingSoftware and other
                // unmapped steps leave the live step null.
                _CurrentConnectState = GetConnectState(nextState);

                // The skipped step is never shown; the caller gets the step the recursion finally
                // lands on.
                if (_CurrentConnectState != null && !_CurrentConnectState.ShouldExecute())
                {
                    // The current state isn't executing (connected products no reconfigure or copy)
                    // so move ahead silently to the next state

                    // Make sure that we pass on the counter for recursive calls
                    nextState = GetNextState(ConnectionStateEvents.Continue, ++recursiveCounter);
                }
            }

			return nextState;
		}
        /// <summary>
        /// False when the view model or its state machine is null.
        /// </summary>
        private bool IsInReconfigurationMode()
        {
            return _ConnectionDialogViewModel != null && _ConnectionDialogViewModel.StateMachine != null && _ConnectionDialogViewModel.StateMachine.IsReconfigurationMode;
        }

        /// <summary>
        /// CloseWindow stands for no live step, matching CurrentState's CloseDialog.
        /// </summary>
        public ConnectionViewModelStates GetViewModelState()
        {
            ConnectionViewModelStates viewModelState = ConnectionViewModelStates.CloseWindow;

            if (_CurrentConnectState != null)
            {
                viewModelState = _CurrentConnectState.GetViewModelState();
            }

            return viewModelState;
        }

        /// <summary>
        /// Does nothing when there is no live step, so calling it after the flow has ended has no
        /// effect.
        /// </summary>
        public void ExecuteAction()
        {
            if (_CurrentConnectState != null)
            {
                _CurrentConnectState.ExecuteAction();
            }
        }

        #endregion Public Methods

        #region Private Flow Setups

        // Connect flow setups

        private void SetNormalConnectionFlow()
        {
			// SelectCommDevice is listed only under the same flag that GetConnectState checks
			// before building its object.
			if (_ConnectionDialogViewModel.StateMachine.ShowCommDevice)
			{
				AddState(ConnectionStates.SelectCommDevice);
			}

            // List order is the Continue order, and a listed step is shown only when its own
            // ShouldExecute allows it; otherwise the walk passes over it.
            AddState(ConnectionStates.NoCommDevice);
            AddState(ConnectionStates.DetectWireless);
            AddState(ConnectionStates.Detect);
            AddState(ConnectionStates.DetectDone);
            AddState(ConnectionStates.WarningDeviceSwapped);
            AddState(ConnectionStates.DeviceMissing);
            AddState(ConnectionStates.BinauralToMonauralDeviceMissing);
            AddState(ConnectionStates.WarningBinauralMismatch);
            AddState(ConnectionStates.ConnectChannels);
            AddState(ConnectionStates.SetStateMachineProperties);
            AddState(ConnectionStates.DeviceFactoryCorrupt);
            AddState(ConnectionStates.DeviceUpdateCheck);
            AddState(ConnectionStates.DeviceUpdateIgnore);
            AddState(ConnectionStates.DeviceUpdate);
            AddState(ConnectionStates.DeviceCorrupt);
            AddState(ConnectionStates.ReconfigureCheck);
            AddState(ConnectionStates.DeviceDifferent);
            AddState(ConnectionStates.BinauralToMonauralDeviceDifferent);
            AddState(ConnectionStates.ReconfigureRecommend);
			AddState(ConnectionStates.Reconfigure);
            AddState(ConnectionStates.WarningOtherMarket);
            AddState(ConnectionStates.ReadInfoSpace);
            AddState(ConnectionStates.ValidatePinCode);
            AddState(ConnectionStates.InvalidPinWarning);
            AddState(ConnectionStates.ClientDataMismatch);
            AddState(ConnectionStates.PhysicalProperties);
            AddState(ConnectionStates.AudiogramMismatch);
            AddState(ConnectionStates.AudiogramMissing);
            AddState(ConnectionStates.CreateTempProducts);
            AddState(ConnectionStates.CreateTempProductSideTransfer);
            AddState(ConnectionStates.UseConnectedFittingDataMismatch);
            AddState(ConnectionStates.FittingDateMismatch);
            AddState(ConnectionStates.TransferTempToActiveProducts);
            AddState(ConnectionStates.InitialFit);
            AddState(ConnectionStates.CompressionSelection);
			AddState(ConnectionStates.VerifyWiredDevices);
            AddState(ConnectionStates.ConnectHearingInstruments);
            AddState(ConnectionStates.SimulateMissingDevice);
            AddState(ConnectionStates.ReadAdl);
            AddState(ConnectionStates.Read);
            AddState(ConnectionStates.Save);
            AddState(ConnectionStates.RecalculateGains);
			AddState(ConnectionStates.SatisfyCheck);
            AddState(ConnectionStates.WarningMissingOptions);
            AddState(ConnectionStates.WarningProgramMismatch);
            AddState(ConnectionStates.WarningSatisfyCompletion);
            AddState(ConnectionStates.DfsCalibration);
            AddState(ConnectionStates.FirstFitDone);

            // Stage numbers do not rise in list order: DeviceUpdate sets 4 and the later
            // WarningOtherMarket sets 1, so ProgressStage follows whichever mapped step was
            // reached last, within 0 to 4.
            ProgressStage = 0;
            _ProgressStages[ConnectionStates.Detect] = 0;
            _ProgressStages[ConnectionStates.ConnectChannels] = 1;
            _ProgressStages[ConnectionStates.DeviceUpdate] = 4;
            _ProgressStages[ConnectionStates.DeviceFactoryCorrupt] = 4;
            _ProgressStages[ConnectionStates.DeviceCorrupt] = 1;
            _ProgressStages[ConnectionStates.Reconfigure] = 4;
            _ProgressStages[ConnectionStates.WarningOtherMarket] = 1;
            _ProgressStages[ConnectionStates.ReadInfoSpace] = 2;
            _ProgressStages[ConnectionStates.CreateTempProducts] = 3;
            _ProgressStages[ConnectionStates.TransferTempToActiveProducts] = 4;

        }

        /// <summary>
        /// Reconfiguring with products already connected skips detection and comm-device steps
        /// entirely.
        /// </summary>
        private void SetReconfigureConnectedFlow()
        {
            AddState(ConnectionStates.SetStateMachineProperties);
            AddState(ConnectionStates.ReconfigureCheck);
            AddState(ConnectionStates.Reconfigure);
            AddState(ConnectionStates.ConnectChannels);
            AddState(ConnectionStates.PhysicalProperties);
            AddState(ConnectionStates.ConnectHearingInstruments);
            AddState(ConnectionStates.DfsCalibration);

            // Starting at 4 with ConnectChannels mapped to 1 makes the stage go 4, 1, then 4 again
            // at ConnectHearingInstruments in list order.
            ProgressStage = 4;
            _ProgressStages[ConnectionStates.Reconfigure] = 4;
            _ProgressStages[ConnectionStates.ConnectChannels] = 1;
            _ProgressStages[ConnectionStates.ConnectHearingInstruments] = 4;
        }

        private void SetSimulationFlow()
        {
            // Simulation skips detection and comm-device steps; Initialize forces none of these,
            // so the walk starts through GetNextState.
            AddState(ConnectionStates.WarningBinauralMismatch);
            AddState(ConnectionStates.SetStateMachineProperties);
            AddState(ConnectionStates.ReconfigureCheck);
            AddState(ConnectionStates.AudiogramMissing);
            AddState(ConnectionStates.CreateTempProducts);
            AddState(ConnectionStates.UseConnectedFittingDataMismatch);

            AddState(ConnectionStates.TransferTempToActiveProducts);
            AddState(ConnectionStates.Reconfigure);
            AddState(ConnectionStates.PhysicalProperties);
            AddState(ConnectionStates.InitialFit);
            AddState(ConnectionStates.CompressionSelection);
            AddState(ConnectionStates.Save);
			AddState(ConnectionStates.WarningProgramMismatch);

            // The stage starts at 1 and becomes 2, 3 and 4 at AudiogramMissing, CreateTempProducts
            // and TransferTempToActiveProducts.
            ProgressStage = 1;
            _ProgressStages[ConnectionStates.AudiogramMissing] = 2;
            _ProgressStages[ConnectionStates.CreateTempProducts] = 3;
            _ProgressStages[ConnectionStates.TransferTempToActiveProducts] = 4;
        }

        /// <summary>
        /// Builds the common express-fit list, then adds variant steps before the final Save; e.g.
        /// ExpressFitNoAutoREM ends WarningMissingOptions, DfsCalibration, Save, and
        /// ExpressFitBasic ends WarningMissingOptions, Save.
        /// </summary>
        private void SetExpressFitFlow(ConnectionWindowState initialState)
        {
            if (_ConnectionDialogViewModel.StateMachine.ShowCommDevice)
			{
				AddState(ConnectionStates.SelectCommDevice);
			}

			AddState(ConnectionStates.NoCommDevice);
            AddState(ConnectionStates.DetectWireless);
            AddState(ConnectionStates.Detect);
            AddState(ConnectionStates.DetectDone);
            AddState(ConnectionStates.WarningBinauralMismatch);
            AddState(ConnectionStates.ConnectChannels);
            AddState(ConnectionStates.DeviceFactoryCorrupt);
            AddState(ConnectionStates.AudiogramMissing);
            AddState(ConnectionStates.ReconfigureRecommend);
            AddState(ConnectionStates.Reconfigure);
            AddState(ConnectionStates.ReadInfoSpace);
            AddState(ConnectionStates.ValidatePinCode);
            AddState(ConnectionStates.PhysicalProperties);
            AddState(ConnectionStates.InitialFit);
            AddState(ConnectionStates.CompressionSelection);
			AddState(ConnectionStates.VerifyWiredDevices);
            AddState(ConnectionStates.ConnectHearingInstruments);
            AddState(ConnectionStates.WarningMissingOptions);

            // Initialize routes only the four express-fit values here; ExpressFitBasic adds
            // nothing.
            switch (initialState)
            {
                case ConnectionWindowState.ExpressFitFull:
                    AddState(ConnectionStates.DfsCalibration);
                    AddState(ConnectionStates.AutoREM);
                    break;

                case ConnectionWindowState.ExpressFitNoAutoREM:
                    AddState(ConnectionStates.DfsCalibration);
                    break;

                case ConnectionWindowState.ExpressFitNoCalibration:
                    AddState(ConnectionStates.AutoREM);
                    break;

                case ConnectionWindowState.ExpressFitBasic:
                    break;
            }

            AddState(ConnectionStates.Save);

            ProgressStage = 0;
            _ProgressStages[ConnectionStates.Detect] = 0;
            _ProgressStages[ConnectionStates.ConnectChannels] = 1;
            _ProgressStages[ConnectionStates.Reconfigure] = 4;
            _ProgressStages[ConnectionStates.ReadInfoSpace] = 2;
            _ProgressStages[ConnectionStates.InitialFit] = 4;
        }

        // Trial Logic flow setups

        private void SetTestNotConnectedFlow()
        {
            // Detection and connection steps are followed by the TD steps; the final CloseDialog
            // entry has no state object, so reaching it leaves no live step.
            if (_ConnectionDialogViewModel.StateMachine.ShowCommDevice)
            {
                AddState(ConnectionStates.SelectCommDevice);
            }

            AddState(ConnectionStates.NoCommDevice);
            AddState(ConnectionStates.DetectWireless);
            AddState(ConnectionStates.Detect);
            AddState(ConnectionStates.DetectDone);
            AddState(ConnectionStates.WarningBinauralMismatch);
            AddState(ConnectionStates.ConnectChannels);
            AddState(ConnectionStates.SetStateMachineProperties);
            AddState(ConnectionStates.DeviceFactoryCorrupt);
            AddState(ConnectionStates.DeviceCorrupt);
            AddState(ConnectionStates.ReconfigureRecommend);
            AddState(ConnectionStates.Reconfigure);
            AddState(ConnectionStates.ReadInfoSpace);
            AddState(ConnectionStates.ValidatePinCode);
            AddState(ConnectionStates.InitialFit);
            AddState(ConnectionStates.ConnectHearingInstruments);
            AddState(ConnectionStates.TDStart);
            AddState(ConnectionStates.TDSelection);
            AddState(ConnectionStates.TDBackupTransfer);
            AddState(ConnectionStates.TDTransfering);
            AddState(ConnectionStates.TDTest);
            AddState(ConnectionStates.TDRestore);
            AddState(ConnectionStates.TDRestoring);
            AddState(ConnectionStates.CloseDialog);

            ProgressStage = 0;
            _ProgressStages[ConnectionStates.Detect] = 0;
            _ProgressStages[ConnectionStates.ConnectChannels] = 1;
            _ProgressStages[ConnectionStates.Reconfigure] = 4;
            _ProgressStages[ConnectionStates.ReadInfoSpace] = 2;
            _ProgressStages[ConnectionStates.InitialFit] = 4;
        }

        /// <summary>
        /// Connected variant with only the TD steps; it sets no progress map or stage, so
        /// ProgressStage keeps whatever value it had before Initialize.
        /// </summary>
        private void SetTestConnectedFlow()
        {
            AddState(ConnectionStates.TDStart);
            AddState(ConnectionStates.TDSelection);
            AddState(ConnectionStates.TDBackupTransfer);
            AddState(ConnectionStates.TDTransfering);
            AddState(ConnectionStates.TDTest);
            AddState(ConnectionStates.TDRestore);
            AddState(ConnectionStates.TDRestoring);
            AddState(ConnectionStates.CloseDialog);
        }

        // Factory / Firmware reset flow setups

        private void SetFactoryResetFlow()
        {
            // Reset sequence ending in CloseDialog; like the other reset and read flows it sets no
            // progress map, so ProgressStage is left as it was.
            AddState(ConnectionStates.FactoryClearSession);
            AddState(ConnectionStates.FactoryResetCommDevice);
            AddState(ConnectionStates.FactoryPreResetInstrument);
            AddState(ConnectionStates.FactoryResetSetProperties);
            AddState(ConnectionStates.ResetInstrumentPinCode);
            AddState(ConnectionStates.FactoryReset);
            AddState(ConnectionStates.CloseDialog);
        }

        /// <summary>
        /// FirmwareInfo is added in exactly one of two places, since the two connectedSide checks
        /// exclude each other, which keeps AddState from throwing on a duplicate.
        /// </summary>
        private void SetFirmwareResetFlow()
        {
			// EarSide.NO_EARS means no aid is connected. That decides both where FirmwareInfo goes
			// and whether the comm device reset step runs.
			EarSide connectedSide = _Session.GetConnectedSide();

			if (connectedSide != EarSide.NO_EARS)
			{
                AddState(ConnectionStates.FirmwareInfo);  // Potential binaural mismatch
			}

			AddState(ConnectionStates.FirmwareClearSession);

			//Only pretend we are connected to a comm device if there are no connected instruments at all
			//or if there is a connected wireless instrument
			bool iPretendIAmConnectedToCommDevice =  ( connectedSide == EarSide.NO_EARS 
                                                      || ( (connectedSide != EarSide.NO_EARS) 
                                                           && (_Session.CommDevicePreference.Value.ID == "FittingDongle:0") ) );
			// True when no aid is connected, or when one is and the preferred comm device ID
			// equals the fixed string; the preference is read only in the connected case because
			// || short-circuits.
			if (iPretendIAmConnectedToCommDevice)
			{
				AddState(ConnectionStates.FirmwareResetCommDevice);
			}

            AddState(ConnectionStates.FirmwarePreResetInstrument);
            AddState(ConnectionStates.FirmwareResetSetProperties);

            // With NO_EARS the order is FirmwareClearSession, FirmwareResetCommDevice,
            // FirmwarePreResetInstrument, FirmwareResetSetProperties, FirmwareInfo,
            // ResetInstrumentPinCode, FirmwareReset, CloseDialog.
            if (connectedSide == EarSide.NO_EARS)
			{
				AddState(ConnectionStates.FirmwareInfo);
			}

            AddState(ConnectionStates.ResetInstrumentPinCode);
            AddState(ConnectionStates.FirmwareReset);
            AddState(ConnectionStates.CloseDialog);
            
        }

        // Explicit Read flow setups

        private void SetExplicitReadFlow()
        {
            // Sets up the read, checks the PIN, reads, then closes.
            AddState(ConnectionStates.InitializeExplicitRead);
            AddState(ConnectionStates.ValidatePinCode);
            AddState(ConnectionStates.ExplicitRead);
            AddState(ConnectionStates.CloseDialog);
        }

        // Exit fitting session setups

        private void SetExitFittingSoftwareFlow()
        {
            // The ExitFittingSoftware entry has no state object, so reaching it by Continue leaves
            // no live step after the save steps.
            AddState(ConnectionStates.PreSave);
            AddState(ConnectionStates.AutoRelate);
            AddState(ConnectionStates.Save);
            AddState(ConnectionStates.ExitFittingSoftware);
        }

		#endregion Private Flow Setups

		#region Other Private Methods

		/// <summary>
		/// IndexOf finds only the first occurrence, so each step must appear at most once for jumps
		/// and forced states to map to a single position.
		/// </summary>
		private void AddState(ConnectionStates state)
        {
            if (_ConnectionStates.Contains(state))
            {
                throw new Exception("State already in connection flow list: " + state.ToString());
            }

            _ConnectionStates.Add(state);
        }

        /// <summary>
        /// Maps a step to a new state object that shares the handler's three references; a new
        /// instance is made on every call. Both BinauralToMonaural steps share one class.
        /// </summary>
        private IConnectState GetConnectState(ConnectionStates state)
        {
            switch (state)
            {
				case ConnectionStates.AudiogramMismatch:
                    return new ConnectStateAudiogramMismatch(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.AudiogramMissing:
                    return new ConnectStateAudiogramMissing(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.AutoREM:
                    return new ConnectStateAutoREM(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.BinauralToMonauralDeviceDifferent:
                case ConnectionStates.BinauralToMonauralDeviceMissing:
                    return new ConnectStateBinauralToMonaural(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.ClientDataMismatch:
                    return new ConnectStateClientDataMismatch(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.ConnectChannels:
                    return new ConnectStateConnectChannels(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.ConnectHearingInstruments:
                    return new ConnectStateConnectHearingInstruments(_ConnectionDialogViewModel, _Session, _FrameworkController);
				case ConnectionStates.CompressionSelection:
					return new ConnectStateCompressionSelection(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.CreateTempProducts:
                    return new ConnectStateCreateTempProducts(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.CreateTempProductSideTransfer:
                    return new ConnectStateCreateTempProductSideTransfer(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.Detect:
                    return new ConnectStateDetect(_ConnectionDialogViewModel, _Session, _FrameworkController);
				case ConnectionStates.DetectWireless:
					return new ConnectStateDetectWireless(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.DetectDone:
                    return new ConnectStateDetectDone(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.DeviceCorrupt:
                    return new ConnectStateDeviceCorrupt(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.DeviceDifferent:
                    return new ConnectStateDeviceDifferent(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.DeviceFactoryCorrupt:
                    return new ConnectStateDeviceFactoryCorrupt(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.DeviceMissing:
                    return new ConnectStateDeviceMissing(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.DeviceUpdate:
                    return new ConnectStateDeviceUpdate(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.DeviceUpdateIgnore:
                    return new ConnectStateDeviceUpdateIgnore(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.DeviceUpdateCheck:
                    return new ConnectStateDeviceUpdateCheck(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.DfsCalibration:
                    return new ConnectStateDfsCalibration(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.ErrorConnect:
                    return new ConnectStateErrorConnect(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.ErrorDetect:
                    return new ConnectStateErrorDetect(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.ErrorDeviceUpdate:
                    return new ConnectStateErrorDeviceUpdate(_ConnectionDialogViewModel, _Session, _FrameworkController);
				case ConnectionStates.NoCommDevice:
					return new ConnectStateNoCommDevice(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.ErrorInitialFit:
                    return new ConnectStateErrorInitialFit(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.ErrorMonauralToBinaural:
                    return new ConnectStateErrorMonauralToBinaural(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.ErrorRead:
                    return new ConnectStateErrorRead(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.ErrorReconfigure:
                    return new ConnectStateErrorReconfigure(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.ErrorSave:
                    return new ConnectStateErrorSave(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.FirstFitDone:
                    return new ConnectStateFirstFitDone(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.FittingDateMismatch:
                    return new ConnectStateFittingDateMismatch(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.InitialFit:
                    return new ConnectStateInitialFit(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.LostConnection:
                    return new ConnectStateLostConnection(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.LostConnectionExpressFit:
                    return new ConnectStateLostConnectionExpressFit(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.MonauralToBinaural:
                    return new ConnectStateMonauralToBinaural(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.Read:
                    return new ConnectStateRead(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.ReadAdl:
                    return new ConnectStateReadAdl(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.ReadInfoSpace:
                    return new ConnectStateReadInfoSpace(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.ValidatePinCode:
                    return new ConnectStateValidatePinCode(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.RecalculateGains:
                    return new ConnectStateRecalculateGains(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.Reconfigure:
                    return new ConnectStateReconfigure(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.ReconfigureCheck:
                    return new ConnectStateReconfigureCheck(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.ReconfigureRecommend:
                    return new ConnectStateReconfigureRecommend(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.ReplaceWireless:
                    return new ConnectStateReplaceWireless(_ConnectionDialogViewModel, _Session, _FrameworkController);
				case ConnectionStates.SatisfyCheck:
					return new ConnectStateSatisfyCheck(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.Save:
                    return new ConnectStateSave(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.SelectCommDevice:
                    // Returns null when comm-device selection is hidden, matching the builders
                    // that list this step only under the same flag.
                    return _ConnectionDialogViewModel.StateMachine.ShowCommDevice ? new ConnectStateSelectCommDevice(_ConnectionDialogViewModel, _Session, _FrameworkController) : null;
                case ConnectionStates.SetStateMachineProperties:
                    return new ConnectStateSetStateMachineProperties(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.SetZeroDbAudioGram:
                    return new ConnectStateSetZeroDbAudioGram(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.SimulateMissingDevice:
                    return new ConnectStateSimulateMissingDevice(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.TransferTempToActiveProducts:
                    return new ConnectStateTransferTempToActiveProducts(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.UseConnectedFittingDataMismatch:
                    return new ConnectStateUseConnected(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.VerifyWiredDevices:
                    return new ConnectStateVerifyWiredDevices(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.WarningBinauralMismatch:
                    return new ConnectStateWarningBinauralMismatch(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.WarningDb:
                    return new ConnectStateWarningDb(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.WarningDeviceSwapped:
                    return new ConnectStateWarningDeviceSwapped(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.WarningMissingOptions:
                    return new ConnectStateWarningMissingOptions(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.WarningOtherMarket:
                    return new ConnectStateWarningOtherMarket(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.WarningProgramMismatch:
                    return new ConnectStateWarningProgramMismatch(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.WarningSatisfyCompletion:
                    return new ConnectStateWarningSatifyCompleted(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.PhysicalProperties:
                    return new ConnectStatePhysicalProperties(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.TDStart:
					return new ConnectStateTDStart(_ConnectionDialogViewModel, _Session, _FrameworkController);
				case ConnectionStates.TDSelection:
					return new ConnectStateTDSelection(_ConnectionDialogViewModel, _Session, _FrameworkController);
				case ConnectionStates.TDBackupTransfer:
					return new ConnectStateTDBackupTransfer(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.TDTransfering:
                    return new ConnectStateTDTransfering(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.TDTest:
                    return new ConnectStateTDTest(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.TDRestore:
                    return new ConnectStateTDRestore(_ConnectionDialogViewModel, _Session, _FrameworkController);
				case ConnectionStates.TDRestoring:
					return new ConnectStateTDRestoring(_ConnectionDialogViewModel, _Session, _FrameworkController);
				case ConnectionStates.TDWarning:
					return new ConnectStateTDWarning(_ConnectionDialogViewModel, _Session, _FrameworkController);
				case ConnectionStates.TDConnectionLost:
					return new ConnectStateTDConnectionLost(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.PreSave:
					return new ConnectStatePreSave(_ConnectionDialogViewModel, _Session, _FrameworkController);
                case ConnectionStates.AutoRelate:
                    return new ConnectStateAutoRelate(_ConnectionDialogViewModel, _Session, _FrameworkController);
				case ConnectionStates.FactoryResetCommDevice:
					return new ConnectStateFactoryResetCommDevice(_ConnectionDialogViewModel, _Session, _FrameworkController);
				case ConnectionStates.FirmwareResetCommDevice:
					return new ConnectStateFirmwareResetCommDevice(_ConnectionDialogViewModel, _Session, _FrameworkController);
				case ConnectionStates.FactoryPreResetInstrument:
					return new ConnectStateFactoryPreResetInstrument(_ConnectionDialogViewModel, _Session, _FrameworkController);
				case ConnectionStates.FirmwarePreResetInstrument:
					return new ConnectStateFirmwarePreResetInstrument(_ConnectionDialogViewModel, _Session, _FrameworkController);
				case ConnectionStates.FactoryResetSetProperties:
					return new ConnectStateFactoryResetSetProperties(_ConnectionDialogViewModel, _Session, _FrameworkController);
				case ConnectionStates.FirmwareResetSetProperties:
					return new ConnectStateFirmwareResetSetProperties(_ConnectionDialogViewModel, _Session, _FrameworkController);
				case ConnectionStates.ResetInstrumentPinCode:
					return new ConnectStateResetInstrumentPinCode(_ConnectionDialogViewModel, _Session, _FrameworkController);
				case ConnectionStates.InvalidPinWarning:
					return new ConnectStateInvalidPinWarning(_ConnectionDialogViewModel, _Session, _FrameworkController);
				case ConnectionStates.FirmwareReset:
					return new ConnectStateFirmwareReset(_ConnectionDialogViewModel, _Session, _FrameworkController);
				case ConnectionStates.FirmwareInfo:
					return new ConnectStateFirmwareInfo(_ConnectionDialogViewModel, _Session, _FrameworkController);
				case ConnectionStates.FactoryReset:
					return new ConnectStateFactoryReset(_ConnectionDialogViewModel, _Session, _FrameworkController);
				case ConnectionStates.InitializeExplicitRead:
					return new ConnectStateInitializeExplicitRead(_ConnectionDialogViewModel, _Session, _FrameworkController);
				case ConnectionStates.ExplicitRead:
					return new ConnectStateExplicitRead(_ConnectionDialogViewModel, _Session, _FrameworkController);
				case ConnectionStates.FirmwareClearSession:
					return new ConnectStateFirmwareClearSession(_ConnectionDialogViewModel, _Session, _FrameworkController);
				case ConnectionStates.FactoryClearSession:
					return new ConnectStateFactoryClearSession(_ConnectionDialogViewModel, _Session, _FrameworkController);

                // A null result is never recursed past in GetNextState, so CloseDialog,
                // ExitFittingSoftware and any unmapped step stop the walk.
                default:
                    return null;
            }
        }

        #endregion Other Private Methods

    }
}
