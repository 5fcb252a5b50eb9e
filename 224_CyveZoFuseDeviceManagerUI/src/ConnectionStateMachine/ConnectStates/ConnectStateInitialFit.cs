/*
 * Runs an initial fit on the ears that need one and routes a failure to ErrorInitialFit.
 * ShouldExecute starts from the detected side and passes it through GetFilteredSide with the
 * session's activated product side and then the device-corrupt side. It merges the result into
 * StateMachine.InitialFitNeededSide and runs when that accumulated value is not NO_EARS.
 * ExecuteAction opens the progress view and simulates products for that side, and HandleStateEvent
 * clears progress data before choosing the next state.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateInitialFit : IConnectState
    {        
		public override ConnectionStates State => ConnectionStates.InitialFit;
		public ConnectStateInitialFit(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController) : base(connectionDialogViewModel, session, frameworkController)
        {
        }

        public override bool ShouldExecute()
        {
            var initialFitNeededSide = StateMachine.GetDetectedSide();
            initialFitNeededSide = initialFitNeededSide.GetFilteredSide(Session.GetActivatedProductSide());
            initialFitNeededSide = initialFitNeededSide.GetFilteredSide(StateMachine.DeviceCorruptSide);
            // The return tests the merged StateMachine value, not the local result, so a side
            // stored there by an earlier pass can keep this state runnable even when this pass
            // finds none.
            StateMachine.InitialFitNeededSide = StateMachine.InitialFitNeededSide.GetCombinedSide(initialFitNeededSide);
            return StateMachine.InitialFitNeededSide != CyveZo.Fuse.Common.EarSide.NO_EARS;
        }
        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.Connect;
        }
        public override void ExecuteAction()
        {		
			base.ExecuteAction();
            ConnectionViewModel.PrepareProgress(true);
            // SimulateProducts receives the accumulated side, not just what this pass detected.
            ConnectionViewModel.ProgressViewModel.SimulateProducts(StateMachine.InitialFitNeededSide);			
		}
        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {            
            // Progress data is cleared on every event, success or failure, before routing.
            ConnectionViewModel.ClearProgressData();        
            var nextState = defaultNextState;
            // Only Failed diverts to ErrorInitialFit; any other event follows defaultNextState.
            if (connectionStateEvent == ConnectionStateEvents.Failed)
            {
                nextState = ConnectionStates.ErrorInitialFit;
            }
            return nextState;
        }
    }
}
