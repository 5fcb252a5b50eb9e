/*
 * Asks the user about reconfiguring the ears in StateMachine.ReconfigureCheckSide and is skipped
 * when that side is NO_EARS. ExecuteAction logs a wait and hands the side and both desired
 * conversions to the view model. HandleStateEvent logs the continue, always calls
 * SetReconfigurationParameters, and then either follows the default state or closes the dialog
 * when the event is ReconfigurationNotNeeded.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateReconfigureCheck : IConnectState
    {
		public override ConnectionStates State => ConnectionStates.ReconfigureCheck;
		public ConnectStateReconfigureCheck(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController) : base(connectionDialogViewModel, session, frameworkController) {
        }

        public override bool ShouldExecute()
        {
            return StateMachine.ReconfigureCheckSide != EarSide.NO_EARS;			
        }
        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.Connect;
        }
        public override void ExecuteAction()
        {            
            Support.Logger.NlogUserWait(State.ToString());
            base.ExecuteAction();
            // The right conversion is passed before the left, matching PrepareReconfiguration's
            // parameter order.
            ConnectionViewModel.PrepareReconfiguration(StateMachine.ReconfigureCheckSide, StateMachine.RightDesiredConversion, StateMachine.LeftDesiredConversion);
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {            
            Support.Logger.NlogUserContinue(State.ToString());
            // Called for every event, including ReconfigurationNotNeeded, before the next state is
            // chosen.
            StateMachine.SetReconfigurationParameters();

            var nextState = defaultNextState;
            // Only ReconfigurationNotNeeded changes the route, to CloseDialog; all other events,
            // Failed included, follow defaultNextState.
            if (connectionStateEvent == ConnectionStateEvents.ReconfigurationNotNeeded)
            {
                nextState = ConnectionStates.CloseDialog;
            }
            return nextState;
        }
    }
}
