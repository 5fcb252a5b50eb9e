/*
 * Performs the device reconfiguration when StateMachine.ReconfigurationNeededSide names an ear.
 * ExecuteAction raises IsReconfiguring before starting ConnectionViewModel.Reconfigure.
 * HandleStateEvent then resets the needed side and the flag, clears progress and notifies the view
 * model. A failure leads to ErrorReconfigure. A success marks the reconfiguration completed and,
 * outside simulation mode, jumps to ConnectChannels instead of the default next state.
 */
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateReconfigure : IConnectState
    {        
		public override ConnectionStates State => ConnectionStates.Reconfigure;
		public ConnectStateReconfigure(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController) : base(connectionDialogViewModel, session, frameworkController) {
        }

        public override bool ShouldExecute()
        {
            return StateMachine.ReconfigurationNeededSide != CyveZo.Fuse.Common.EarSide.NO_EARS;
        }
        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.Connect;
        }
        public override void ExecuteAction()
        {			
            base.ExecuteAction();            
            // Set before Reconfigure is called so the flag is already true while the
            // reconfiguration runs; it is reset in HandleStateEvent.
            StateMachine.IsReconfiguring = true;
            ConnectionViewModel.Reconfigure();
		}
        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            // Reset on every event, including Failed, so ShouldExecute returns false afterward
            // unless something sets the side again.
            StateMachine.ReconfigurationNeededSide = CyveZo.Fuse.Common.EarSide.NO_EARS;
            StateMachine.IsReconfiguring = false;
            ConnectionViewModel.ClearProgressData();
            ConnectionViewModel.HandleReconfigurationCompleted();
            var nextState = defaultNextState;
            if (connectionStateEvent == ConnectionStateEvents.Failed)
            {
                nextState = ConnectionStates.ErrorReconfigure;
            }
            else
            {
                // Only the success path sets IsReconfigurationCompleted; a failed event leaves it
                // as it was.
                StateMachine.IsReconfigurationCompleted = true;
                // In simulation mode the default next state is kept; otherwise the flow goes to
                // ConnectChannels.
                if (!StateMachine.IsSimulationMode)
                {
                    nextState = ConnectionStates.ConnectChannels;
                }
            }
            return nextState;
        }
    }
}
