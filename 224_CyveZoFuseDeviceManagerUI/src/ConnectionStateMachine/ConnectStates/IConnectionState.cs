/*
 * Holds the concrete states of the connection dialog's state machine, each derived from
 * IConnectState through its base constructor and overrides. Every state names its ConnectionStates
 * value and offers a guard (ShouldExecute), the view to show (GetViewModelState), an entry action
 * run after the base action (ExecuteAction), and an event handler that maps a dialog event to the
 * next state, starting from the default it is given. States share data only through StateMachine,
 * Session and the view models. Flags and side masks written by one state are read by another's
 * guard; for example, DeviceUpdateCheck sets the flags that gate DeviceUpdate and
 * DeviceUpdateIgnore.
 */
namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    #region Namespaces

    using System.Windows;
    using Common;
    using CyveZo.Fuse.Common;
    using Domain.Interfaces;
    using FrameWorkController.Interfaces;
    using ViewModels;
    using Support;

    #endregion
    
    /// <summary>
    /// Shown when a device side was flagged as corrupt; records on StateMachine which sides need
    /// saving, temporary products or an initial fit, depending on how the user chooses to recover.
    /// </summary>
    public class ConnectStateDeviceCorrupt : IConnectState
    {
        #region Public Properties

        public override ConnectionStates State { get { return ConnectionStates.DeviceCorrupt; } }

        #endregion

        #region Constructors And Finalizer

        public ConnectStateDeviceCorrupt(ConnectionDialogViewModel connectionDialogViewModel, ISession session,
                                         IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {
        }

        #endregion

        #region Public Methods

        //Overrides of the Base class
        public override bool ShouldExecute()
        {
            // Runs only when at least one side is marked corrupt and a reconfiguration has not
            // already been completed.
            return StateMachine.DeviceCorruptSide != EarSide.NO_EARS && !StateMachine.IsReconfigurationCompleted;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.Connect;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
            Logger.NlogUserWait(State.ToString());
            // Passes the corrupt side mask to the view model so it can set up the corrupted-data
            // choices for those sides.
            ConnectionViewModel.PrepeareFittingDataCorrupted(StateMachine.DeviceCorruptSide);
        }

        /// <summary>
        /// Every handled recovery choice except StartResetToFactory first adds the corrupt side to
        /// SaveNeededSide and then returns defaultNextState unchanged. Events not listed only log
        /// and return the default.
        /// </summary>
        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            Logger.NlogUserContinue(State.ToString());
            var nextState = defaultNextState;
            switch (connectionStateEvent)
            {
                case ConnectionStateEvents.SynchronizeTempToInstrument:
                    StateMachine.SaveNeededSide = StateMachine.SaveNeededSide.GetCombinedSide(StateMachine.DeviceCorruptSide);
                    // WrongProductId compares the right and left products; a result of NO_EARS
                    // means it reported no mismatched side.
                    var wrongSide = Validator.WrongProductId(StateMachine.RightProduct, StateMachine.LeftProduct);
                    if (wrongSide != EarSide.NO_EARS)
                    {
                        // When the mismatched side is part of the corrupt mask, that side gets
                        // temporary products. What is left of the corrupt mask, after filtering by
                        // the session's activated side and then by the mismatched side, is added
                        // to InitialFitNeededSide.
                        if (StateMachine.DeviceCorruptSide.ContainsSide(wrongSide))
                        {
                            StateMachine.TempProductsNeededSide = StateMachine.TempProductsNeededSide.GetCombinedSide(wrongSide);

                            var deviceCorruptSide = StateMachine.DeviceCorruptSide;
                            deviceCorruptSide = deviceCorruptSide.GetFilteredSide(Session.GetActivatedProductSide());
                            deviceCorruptSide = deviceCorruptSide.GetFilteredSide(wrongSide);
                            StateMachine.InitialFitNeededSide = StateMachine.InitialFitNeededSide.GetCombinedSide(deviceCorruptSide);
                        }
                        else if (wrongSide.ContainsSide(StateMachine.DeviceCorruptSide))
                        {
                            StateMachine.TempProductsNeededSide = StateMachine.TempProductsNeededSide.GetCombinedSide(StateMachine.DeviceCorruptSide);
                        }
                    }
                    else
                    {
                        // With no mismatch, the target goes into TempProductsNeededToSide, a
                        // different property from the TempProductsNeededSide used in the branches
                        // above. A binaural session targets the corrupt side, and a monaural
                        // session targets the side opposite the activated product.
                        if (Session.IsBinaural)
                        {
                            //at this state one side definatly was corrupted
                            StateMachine.TempProductsNeededToSide = StateMachine.TempProductsNeededToSide.GetCombinedSide(StateMachine.DeviceCorruptSide);
                        }
                        else
                        {
                            var activeSide = Session.GetActivatedProductSide();
                            StateMachine.TempProductsNeededToSide = StateMachine.TempProductsNeededToSide.GetCombinedSide(activeSide.GetOppositeSide());
                        }
                    }
                    break;
                // Same save marking and side comparison as SynchronizeTempToInstrument, but
                // without the NO_EARS check, without queuing any initial fit and without the
                // binaural or monaural fallback.
                case ConnectionStateEvents.UseSession:
                    StateMachine.SaveNeededSide = StateMachine.SaveNeededSide.GetCombinedSide(StateMachine.DeviceCorruptSide);
                    wrongSide = Validator.WrongProductId(StateMachine.RightProduct, StateMachine.LeftProduct);
                    if (StateMachine.DeviceCorruptSide.ContainsSide(wrongSide))
                    {
                        StateMachine.TempProductsNeededSide = StateMachine.TempProductsNeededSide.GetCombinedSide(wrongSide);
                    }
                    else if (wrongSide.ContainsSide(StateMachine.DeviceCorruptSide))
                    {
                        StateMachine.TempProductsNeededSide = StateMachine.TempProductsNeededSide.GetCombinedSide(StateMachine.DeviceCorruptSide);
                    }
                    break;
                // The corrupt side is marked for both saving and initial fit.
                case ConnectionStateEvents.InitialFit:
                    StateMachine.SaveNeededSide = StateMachine.SaveNeededSide.GetCombinedSide(StateMachine.DeviceCorruptSide);
                    StateMachine.InitialFitNeededSide = StateMachine.InitialFitNeededSide.GetCombinedSide(StateMachine.DeviceCorruptSide);
                    var contextProductSide = Session.GetActivatedProductSide();
                    // When the session's active product covers one side and that side is exactly
                    // the corrupt one, the active products are cleared so the initial fit does not
                    // start from the corrupt data.
                    if (contextProductSide.IsMonaural() && contextProductSide == StateMachine.DeviceCorruptSide)
                    {
                        Session.ClearActiveProducts();
                    }
                    break;
                // Reset to factory skips all side bookkeeping, raises ResetToFactoryStart and ends
                // the dialog whatever the default next state was.
                case ConnectionStateEvents.StartResetToFactory:
                    StateMachine.ResetToFactoryStart = true;
                    nextState = ConnectionStates.CloseDialog;
                    return nextState;

            }
            return nextState;
        }

        #endregion
    }

    /// <summary>
    /// Runs the device update that DeviceUpdateCheck requested, showing progress while it runs.
    /// </summary>
    public class ConnectStateDeviceUpdate : IConnectState
    {
        #region Public Properties

        public override ConnectionStates State { get { return ConnectionStates.DeviceUpdate; } }
        #endregion

        #region Constructors And Finalizer

        public ConnectStateDeviceUpdate(ConnectionDialogViewModel connectionDialogViewModel, ISession session,
                                        IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {
        }

        #endregion

        #region Public Methods

        //Overrides of the Base class
        public override bool ShouldExecute()
        {
            // Reads the flag that DeviceUpdateCheck's handler sets, and that DeviceUpdateCheck's
            // guard resets on each of its evaluations.
            return StateMachine.DeviceUpdateNeeded;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.Connect;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
            // Switches the view into progress mode before the progress view model starts the
            // update.
            ConnectionViewModel.PrepareProgress(true);
            ConnectionViewModel.ProgressViewModel.DeviceUpdate();
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            // Progress data is cleared for every event, whether the update succeeded or not.
            ConnectionViewModel.ClearProgressData();
            var nextState = defaultNextState;


            // Both branches overwrite the default, so defaultNextState is never returned here:
            // only DeviceUpdateCompleted leads back to Detect, and any other event leads to
            // ErrorDeviceUpdate.
            if (connectionStateEvent == ConnectionStateEvents.DeviceUpdateCompleted)
            {
                //check if this is a fresh fitting fatabase in again need to reset session...
                if (!Session.HaveProductsSerialNumber())
                {
                    // When the session has no product serial numbers, DetectIgnoreSession is set
                    // before control goes back to Detect.
                    StateMachine.DetectIgnoreSession = true;
                }
                nextState = ConnectionStates.Detect;
            }
            else
            {
                nextState = ConnectionStates.ErrorDeviceUpdate;
            }
            return nextState;
        }

        #endregion
    }

    /// <summary>
    /// Handles the case where the user chose to skip a pending device update; gated by
    /// DeviceUpdateIgnoreNeeded from DeviceUpdateCheck.
    /// </summary>
    public class ConnectStateDeviceUpdateIgnore : IConnectState
    {
        #region Public Properties

        public override ConnectionStates State { get { return ConnectionStates.DeviceUpdateIgnore; } }
        #endregion

        #region Constructors And Finalizer

        public ConnectStateDeviceUpdateIgnore(ConnectionDialogViewModel connectionDialogViewModel, ISession session,
                                        IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {
        }

        #endregion

        #region Public Methods

        //Overrides of the Base class
        public override bool ShouldExecute()
        {
            return StateMachine.DeviceUpdateIgnoreNeeded;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.Connect;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
            ConnectionViewModel.PerformIgnoreDeviceUpdate();
        }

        /// <summary>
        /// Any event clears the progress data and follows the default transition.
        /// </summary>
        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            ConnectionViewModel.ClearProgressData();
            return defaultNextState;
        }

        #endregion
    }

    /// <summary>
    /// Decides whether any side needs a device update and records the user's answer as flags for
    /// the DeviceUpdate and DeviceUpdateIgnore states.
    /// </summary>
    public class ConnectStateDeviceUpdateCheck : IConnectState
    {
        #region Data Members

        /// <summary>
        /// Output flag from Validator.DeviceUpdateNeeded; it is written in ShouldExecute and only
        /// read in ExecuteAction, so ShouldExecute must run first on the same instance.
        /// </summary>
        private bool _DeviceUpdateRequired;

        /// <summary>
        /// Side mask that needs the update; NO_EARS means no update, and like the flag above it is
        /// filled by ShouldExecute.
        /// </summary>
        private EarSide _DeviceUpdateSide;

        #endregion

        #region Public Properties
        public override ConnectionStates State { get { return ConnectionStates.DeviceUpdateCheck; } }

        #endregion

        #region Constructors And Finalizer

        public ConnectStateDeviceUpdateCheck(ConnectionDialogViewModel connectionDialogViewModel, ISession session,
                                             IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {
        }
        #endregion

        #region Public Methods

        //Overrides of the Base class
        public override bool ShouldExecute()
        {
            // Both flags are reset on every evaluation, even when this state then does not run.
            // This keeps an earlier answer from still enabling the DeviceUpdate or
            // DeviceUpdateIgnore states.
            StateMachine.DeviceUpdateNeeded = false;
            StateMachine.DeviceUpdateIgnoreNeeded = false;
            _DeviceUpdateSide = Validator.DeviceUpdateNeeded(out _DeviceUpdateRequired);
            // Apart from the side check, this reduces to: not in reconfiguration mode, or
            // reconfiguration already completed. So an update is never offered in the middle of a
            // reconfiguration.
            return _DeviceUpdateSide != EarSide.NO_EARS &&
                   (!StateMachine.IsReconfigurationMode || StateMachine.IsReconfigurationMode && StateMachine.IsReconfigurationCompleted);
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.Connect;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
            // Uses the values cached by ShouldExecute rather than asking the validator again.
            ConnectionViewModel.PrepareDeviceUpdate(_DeviceUpdateRequired, _DeviceUpdateSide);
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            var nextState = defaultNextState;
            switch (connectionStateEvent)
            {
                // The two answers set the flags so that at most one of them is true. Any other
                // event leaves both false, as reset by the guard, and goes to the default state.
                case ConnectionStateEvents.DeviceUpdateNeeded:
                    StateMachine.DeviceUpdateNeeded = true;
                    StateMachine.DeviceUpdateIgnoreNeeded = false;
                    break;
                case ConnectionStateEvents.IgnoreDeviceUpdate:
                    StateMachine.DeviceUpdateNeeded = false;
                    StateMachine.DeviceUpdateIgnoreNeeded = true;
                    break;
            }
            return nextState;
        }

        #endregion
    }

    /// <summary>
    /// Offers the directionality settings screen during an initial fit.
    /// </summary>
    public class ConnectStateDirectionality : IConnectState
    {
        #region Public Properties
        public override ConnectionStates State { get { return ConnectionStates.Directionality; } }

        #endregion
        #region Constructors And Finalizer

        public ConnectStateDirectionality(ConnectionDialogViewModel connectionDialogViewModel, ISession session,
                                          IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {
        }
        #endregion

        #region Public Methods

        //Overrides of the Base class
        public override bool ShouldExecute()
        {
            // All four conditions must hold: the validator asks for the prompt, no side is
            // reconnecting, some side still needs an initial fit, and not both sides need a device
            // read.
            return Validator.ShouldPromptForBassChange() && StateMachine.ReconnectingSide == EarSide.NO_EARS && StateMachine.InitialFitNeededSide != EarSide.NO_EARS &&
                   StateMachine.ReadDeviceNeededSide != EarSide.BOTH_EARS;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            // This getter has a side effect: it prepares the directionality properties before the
            // view switches to them.
            ConnectionDirectionalityViewModel.SetUpDirectionalityProps();
            return ConnectionViewModelStates.Directionality;
        }

        public override void ExecuteAction()
        {
            // The wait entry is logged before the base action here, and the matching continue
            // entry is logged when any event arrives.
            Logger.NlogUserWait(State.ToString());
            base.ExecuteAction();
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            Logger.NlogUserContinue(State.ToString());
            return defaultNextState;
        }
        #endregion
    }

    /// <summary>
    /// Error screen for a failed monaural-to-binaural change; its guard always passes.
    /// </summary>
    public class ConnectStateErrorMonauralToBinaural : IConnectState
    {
        #region Public Properties
        public override ConnectionStates State { get { return ConnectionStates.ErrorMonauralToBinaural; } }

        #endregion
        #region Constructors And Finalizer

        public ConnectStateErrorMonauralToBinaural(ConnectionDialogViewModel connectionDialogViewModel, ISession session,
                                                   IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {
        }
        #endregion

        #region Public Methods

        //Overrides of the Base class
        public override bool ShouldExecute()
        {
            return true;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.Connect;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
            ConnectionViewModel.PrepareMonauralToBinauralFailed();
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            // Both the given default and the event are ignored; the shared error handling decides
            // the next state.
            return HandleErrorStateEvent();
        }
        #endregion
    }

    /// <summary>
    /// Confirms a completed first fit; gated by the FirstFit flag on StateMachine.
    /// </summary>
    public class ConnectStateFirstFitDone : IConnectState
    {
        #region Public Properties
        public override ConnectionStates State { get { return ConnectionStates.FirstFitDone; } }

        #endregion
        #region Constructors And Finalizer

        public ConnectStateFirstFitDone(ConnectionDialogViewModel connectionDialogViewModel, ISession session,
                                        IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {
        }
        #endregion

        #region Public Methods

        //Overrides of the Base class
        public override bool ShouldExecute()
        {
            return StateMachine.FirstFit;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.Connect;
        }

        public override void ExecuteAction()
        {
            Logger.NlogUserWait(State.ToString());
            base.ExecuteAction();
            ConnectionViewModel.PrepareFirstFitDone();
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            Logger.NlogUserContinue(State.ToString());
            return defaultNextState;
        }
        #endregion
    }

    /// <summary>
    /// Handles a lost connection on one or both sides: it sets the fitting dongle LEDs, shows the
    /// disconnect view and routes the user's choice.
    /// </summary>
    public class ConnectStateLostConnection : IConnectState
    {
        #region Public Properties

        public override ConnectionStates State { get { return ConnectionStates.LostConnection; } }

        #endregion
        #region Constructors And Finalizer

        public ConnectStateLostConnection(ConnectionDialogViewModel connectionDialogViewModel, ISession session,
                                          IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {
        }
        #endregion

        #region Public Methods

        //Overrides of the Base class
        public override bool ShouldExecute()
        {
            // The guard also stores the disconnected side on StateMachine as a side effect, so the
            // later calls can use it.
            StateMachine.LostConnectionSide = Session.GetDisconnectedSide();
            return StateMachine.LostConnectionSide != EarSide.NO_EARS;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            // Images and names are filled for both sides, whichever side was lost.
            DisconnectViewModel.RightProductPicturePath = StateMachine.GetProductImage(EarSide.RIGHT_EAR);
            DisconnectViewModel.LeftProductPicturePath = StateMachine.GetProductImage(EarSide.LEFT_EAR);
            DisconnectViewModel.RightProductName = StateMachine.GetProductName(EarSide.RIGHT_EAR);
            DisconnectViewModel.LeftProductName = StateMachine.GetProductName(EarSide.LEFT_EAR);
            return ConnectionViewModelStates.Disconnect;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
            StateMachine.ResetProperties();
            // The disconnected side is read again after ResetProperties, so the rest of this
            // method works with the current value.
            StateMachine.LostConnectionSide = Session.GetDisconnectedSide();
            StateMachine.ReconnectingSide = EarSide.NO_EARS;
            StateMachine.InitialState = ConnectionWindowState.Connect;
            ConnectionViewModel.LostConnection();
            // When only one side is lost, any side still connected, taken as the connected mask
            // filtered by the lost side, shows solid green. If no such side remains, the LED of
            // the opposite side is switched off. When both sides are lost, this step is skipped.
            if (StateMachine.LostConnectionSide != EarSide.BOTH_EARS)
            {
                var con = Session.GetConnectedSide().GetFilteredSide(StateMachine.LostConnectionSide);
                if (con != EarSide.NO_EARS)
                {
                    FrameworkController.DeviceManager.FittingDongleSetLedStatus(con, FittingDongleStatus.GreenSolid);
                }
                else
                {
                    FrameworkController.DeviceManager.FittingDongleSetLedStatus(StateMachine.LostConnectionSide.GetOppositeSide(),
                         FittingDongleStatus.LedOff);
                }
            }

            // The lost side always blinks red, whichever branch ran above.
            FrameworkController.DeviceManager.FittingDongleSetLedStatus(StateMachine.LostConnectionSide,
                FittingDongleStatus.RedBlink);
            DisconnectViewModel.Initialize(StateMachine.LostConnectionSide);
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            var nextState = defaultNextState;
            switch (connectionStateEvent)
            {
                case ConnectionStateEvents.ReplaceInstruments:
                    // Only when the preferred comm device ID equals the literal "FittingDongle:0"
                    // does replacing go through wireless detection for the lost side; any other
                    // device goes back to normal detection.
                    if (Session.CommDevicePreference.Value.ID == "FittingDongle:0")
                    {
                        StateMachine.ReplaceWirelessSide = StateMachine.LostConnectionSide;
                        nextState = ConnectionStates.DetectWireless;
                    }
                    else
                    {
                        nextState = ConnectionStates.Detect;
                    }
                    break;
                case ConnectionStateEvents.Cancel:
                    // Cancel clears the lost device in the device manager and drops the matching
                    // device from the view model, once for each side contained in the lost mask.
                    FrameworkController.DeviceManager.ClearDevice(StateMachine.LostConnectionSide);
                    if (StateMachine.LostConnectionSide.ContainsSide(EarSide.RIGHT_EAR))
                    {
                        ConnectionViewModel.RightDevice = null;
                    }
                    if (StateMachine.LostConnectionSide.ContainsSide(EarSide.LEFT_EAR))
                    {
                        ConnectionViewModel.LeftDevice = null;
                    }
                    // If a single side was lost and the session still has connected products, the
                    // flow goes to DeviceMissing. Otherwise a mixed connected/simulated pair is
                    // marked as a session mismatch before the dialog closes.
                    if (StateMachine.LostConnectionSide.IsMonaural() && Session.HasConnectedProducts())
                    {
                        nextState = ConnectionStates.DeviceMissing;
                    }
                    else
                    {
                        if (Session.IsOneSideConnectedOneSideSimulated(EarSide.BOTH_EARS))
                        {
                            FrameworkController.SetActiveProductsStateForSessionMisMatch(EarSide.BOTH_EARS);
                        }
                        nextState = ConnectionStates.CloseDialog;
                    }
                    break;
                case ConnectionStateEvents.DetectNormally:
                    nextState = ConnectionStates.Detect;
                    break;
                case ConnectionStateEvents.CloseDialog:
                    nextState = ConnectionStates.CloseDialog;
                    break;
                // Both refresh outcomes go to NoCommDevice; they differ only in the
                // ReconnectingSide value set below.
                case ConnectionStateEvents.ComDeviceRefreshReconnect:
                case ConnectionStateEvents.ComDeviceRefreshReconnectFailed:
                    nextState = ConnectionStates.NoCommDevice;
                    break;
            }
            // The red blink set on entry stays on only when moving to DeviceMissing or
            // NoCommDevice; for every other next state the lost side's LED is turned off.
            if (nextState != ConnectionStates.DeviceMissing &&
                nextState != ConnectionStates.NoCommDevice) FrameworkController.DeviceManager.FittingDongleSetLedStatus(StateMachine.LostConnectionSide,FittingDongleStatus.LedOff);
            // The lost side becomes the reconnecting side unless the reconnect attempt failed. The
            // lost side is then cleared for every event, so the next guard evaluation reads it
            // again from the session. A non-empty ReconnectingSide also keeps Directionality from
            // running.
            StateMachine.ReconnectingSide = connectionStateEvent == ConnectionStateEvents.ComDeviceRefreshReconnectFailed
                            ? EarSide.NO_EARS
                            : StateMachine.LostConnectionSide;
            StateMachine.LostConnectionSide = EarSide.NO_EARS;
            return nextState;
        }
        #endregion
    }

    /// <summary>
    /// Lost-connection variant that shows a failed automatic-fit warning instead of the disconnect
    /// view.
    /// </summary>
    public class ConnectStateLostConnectionExpressFit : IConnectState
    {
        #region Public Properties
        public override ConnectionStates State { get { return ConnectionStates.LostConnectionExpressFit; } }

        #endregion
        #region Constructors And Finalizer

        public ConnectStateLostConnectionExpressFit(ConnectionDialogViewModel connectionDialogViewModel, ISession session,
                                                    IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {
        }
        #endregion

        #region Public Methods

        //Overrides of the Base class
        public override bool ShouldExecute()
        {
            // Same side effect as the guard in the plain lost-connection state: the disconnected
            // side is stored for the handler below.
            StateMachine.LostConnectionSide = Session.GetDisconnectedSide();
            return StateMachine.LostConnectionSide != EarSide.NO_EARS;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            // The warning is set up as part of choosing the view, before the Warning view state is
            // returned.
            InitializeWarning(WarningStates.FailedAutoFit);
            return ConnectionViewModelStates.Warning;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            // For any event, the lost side's LED is turned off before the shared error handling
            // chooses the next state. The stored lost side is not cleared here, unlike in
            // ConnectStateLostConnection.
            FrameworkController.DeviceManager.FittingDongleSetLedStatus(StateMachine.LostConnectionSide, FittingDongleStatus.LedOff);
            return HandleErrorStateEvent();
        }
        #endregion
    }

    /// <summary>
    /// Offers the change from a monaural to a binaural fitting; its guard always passes.
    /// </summary>
    public class ConnectStateMonauralToBinaural : IConnectState
    {
        #region Public Properties
        public override ConnectionStates State { get { return ConnectionStates.MonauralToBinaural; } }

        #endregion
        #region Constructors And Finalizer

        public ConnectStateMonauralToBinaural(ConnectionDialogViewModel connectionDialogViewModel, ISession session,
                                              IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {
        }
        #endregion

        #region Public Methods

        //Overrides of the Base class
        public override bool ShouldExecute()
        {
            return true;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.Connect;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
            ConnectionViewModel.PrepareMonauralToBinaural();
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            var nextState = defaultNextState;
            // Continue closes the dialog, DetectNormally restarts detection and DevicesDetected
            // goes straight to DetectDone. Any other event keeps the default next state.
            switch (connectionStateEvent)
            {
                case ConnectionStateEvents.Continue:
                    nextState = ConnectionStates.CloseDialog;
                    break;
                case ConnectionStateEvents.DetectNormally:
                    nextState = ConnectionStates.Detect;
                    break;
                case ConnectionStateEvents.DevicesDetected:
                    nextState = ConnectionStates.DetectDone;
                    break;
            }
            return nextState;
        }

        #endregion
    }
}
