/*
 * Reads device data for the ears collected in StateMachine.ReadDeviceNeededSide, a value other
 * states such as the fitting-date step add to. It is skipped when that side is NO_EARS. When it
 * runs, it shows a progress view and starts ReadDevices. On the resulting event it clears progress
 * and either follows the default state or, on failure, goes to ErrorRead.
 */
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateRead : IConnectState
    {   
		public override ConnectionStates State => ConnectionStates.Read;

		public ConnectStateRead(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController) : base(connectionDialogViewModel, session, frameworkController) {
        }

        public override bool ShouldExecute()
        {
            // Only the side is checked here; this state never clears ReadDeviceNeededSide, so the
            // value stays as it was after the read.
            return StateMachine.ReadDeviceNeededSide != CyveZo.Fuse.Common.EarSide.NO_EARS;
        }
        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.Connect;
        }
        public override void ExecuteAction()
        {            
			base.ExecuteAction();
            ConnectionViewModel.PrepareProgress(true);
            // MonauralToBinauralSide is passed alongside the read side, so the read also receives
            // that setting from the state machine.
            ConnectionViewModel.ProgressViewModel.ReadDevices(StateMachine.ReadDeviceNeededSide, StateMachine.MonauralToBinauralSide);
		}
        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {            
            // Cleared before routing, so the error state starts without leftover progress data.
            ConnectionViewModel.ClearProgressData();
            var nextState = defaultNextState;
            if (connectionStateEvent == ConnectionStateEvents.Failed)
            {
                nextState = ConnectionStates.ErrorRead;
            }
            return nextState;
        }
    }
}
