/*
 * Handles ear sides the user chose to use "as connected" when a fitting-data mismatch is found. It
 * runs only if such a side is set and that side has a wrong product ID or a non-fresh instrument.
 * ExecuteAction prepares the view model for that side. The user's answer then adds the side to the
 * state machine's InitialFit, Save or ReadDevice side flags, which later states read.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateUseConnected : IConnectState
    {
        #region Properties
        public override ConnectionStates State
        {
            get
            {
                return ConnectionStates.UseConnectedFittingDataMismatch;
            }
        }
        #endregion

        #region Constructors

        public ConnectStateUseConnected(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController):
            base(connectionDialogViewModel, session, frameworkController)
        {
        }
        #endregion

        #region Methods
        public override bool ShouldExecute()
        {
            // No side was chosen to use as connected, so there is nothing to resolve.
            if ( StateMachine.UseConnectedSide == EarSide.NO_EARS)
            {
                return false;
            }

            // A wrong product on both ears, or on exactly the chosen side, forces the state.
            // Example: chosen LEFT_EAR with wrong product RIGHT_EAR does not match, so control
            // falls through to the freshness check.
            EarSide wrongProduct = Validator.WrongProductId(StateMachine.RightProduct, StateMachine.LeftProduct);
            if (  (wrongProduct == EarSide.BOTH_EARS)
                ||(wrongProduct == StateMachine.UseConnectedSide) 
                )
            {
                return true;
            }

            // With both ears chosen, one non-fresh instrument on either side is enough to run the
            // state.
            if ( StateMachine.UseConnectedSide == EarSide.BOTH_EARS)
            {
                return !Validator.GetIsFreshInstrument(EarSide.RIGHT_EAR, true) ||
                       !Validator.GetIsFreshInstrument(EarSide.LEFT_EAR, true);
            }
            else
            {
                return !Validator.GetIsFreshInstrument(StateMachine.UseConnectedSide, true);
            }
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.Connect;
        }

        public override void ExecuteAction()
        {
            Logger.NlogUserWait(State.ToString());
            base.ExecuteAction();
            ConnectionViewModel.PrepareUseConnected(StateMachine.UseConnectedSide, StateMachine.SkipPinValidation);
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            Logger.NlogUserContinue(State.ToString());

            ConnectionStates returnState = defaultNextState;
            switch (connectionStateEvent)
            {
                case ConnectionStateEvents.InitialFit:
                    // The chosen side is added to the sides needing an initial fit. Its temporary
                    // products are filtered out of the pending set and cleared from the session.
                    StateMachine.InitialFitNeededSide = StateMachine.InitialFitNeededSide.GetCombinedSide(StateMachine.UseConnectedSide);

                    StateMachine.TempProductsNeededSide = StateMachine.TempProductsNeededSide.GetFilteredSide(StateMachine.UseConnectedSide);
                    Session.ClearTempProducts(StateMachine.UseConnectedSide);
                    break;
                case ConnectionStateEvents.SynchronizeTempToInstrument:
                    // Save is only flagged when the session reports that it can load from the
                    // host. Otherwise the event passes through with no side marked.
                    if (Session.CanLoadFromHost())
                    {
                        StateMachine.SaveNeededSide = StateMachine.SaveNeededSide.GetCombinedSide(StateMachine.UseConnectedSide);
                    }
                    break;
                case ConnectionStateEvents.ReadDevice:
                    // All three handled events still return the default next state; they only
                    // change the shared side flags.
                    StateMachine.ReadDeviceNeededSide = StateMachine.ReadDeviceNeededSide.GetCombinedSide(StateMachine.UseConnectedSide);
                    break;
            }

            return returnState;
        }
        #endregion
    }
}
