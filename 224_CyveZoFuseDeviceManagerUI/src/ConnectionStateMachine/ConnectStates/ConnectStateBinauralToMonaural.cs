/*
 * Drops one side of a binaural fitting when the state machine names a side in
 * BinauralToMonauralNeededSide. It removes that side's fitting through the framework controller
 * and its entry from the connection view model, then posts the next event itself. HandleStateEvent
 * resets the side to NO_EARS, so the state does not run again on the next pass.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateBinauralToMonaural : IConnectState
    {
        public ConnectStateBinauralToMonaural(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController) : base(connectionDialogViewModel, session, frameworkController)
        {
        }
        public override ConnectionStates State => ConnectionStates.BinauralToMonaural;

        public override bool ShouldExecute()
        {
            return (this.StateMachine.BinauralToMonauralNeededSide != EarSide.NO_EARS);
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.Connect;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();

            EarSide binauralSideToErase = this.StateMachine.BinauralToMonauralNeededSide;
            FrameworkController.RemoveFittingForSide(binauralSideToErase, true);
            ConnectionViewModel.RemoveSide(binauralSideToErase);
            // In simulation mode, or while any side is still connected, the dialog closes; with
            // nothing connected, a Continue event moves the flow to its default next state.
            if (this.StateMachine.IsSimulationMode || Session.GetConnectedSide() != EarSide.NO_EARS)
                this.StateMachine.SetNextState(ConnectionStateEvents.CloseDialog);
            else
                this.StateMachine.SetNextState(ConnectionStateEvents.Continue);
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            this.StateMachine.BinauralToMonauralNeededSide = EarSide.NO_EARS;
            return defaultNextState;
        }
    }
}
