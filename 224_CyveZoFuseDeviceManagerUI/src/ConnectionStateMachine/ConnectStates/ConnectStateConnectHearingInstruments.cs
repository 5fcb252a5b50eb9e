/*
 * Connects hearing instruments with progress shown in the connect view, and maps a Failed event to
 * ErrorConnect. Progress data is cleared whenever an event is handled, whether the step succeeded
 * or failed.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateConnectHearingInstruments : IConnectState
    {
        public ConnectStateConnectHearingInstruments(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController) : base(connectionDialogViewModel, session, frameworkController) { }

        public override ConnectionStates State => ConnectionStates.ConnectHearingInstruments;
        public override bool ShouldExecute()
        {
            // The detected side is filtered first against the session's connected side and then
            // against SimulatingOneSide; the state runs only if the result is not NO_EARS.
            return (((this.StateMachine.GetDetectedSide().GetFilteredSide(Session.GetConnectedSide())).GetFilteredSide(this.StateMachine.SimulatingOneSide)) != EarSide.NO_EARS);
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.Connect;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
            ConnectionViewModel.PrepareProgress(true);
            ConnectionViewModel.ProgressViewModel.ConnectStageTwo();
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            ConnectionViewModel.ClearProgressData();
            ConnectionStates retVal = defaultNextState;
            if(connectionStateEvent == ConnectionStateEvents.Failed)
            {
                retVal = ConnectionStates.ErrorConnect;
            }
            return retVal;
        }

        
    }
}
