/*
 * Applies simulation for one side chosen earlier, when the device-missing or device-different
 * state sets SimulatingOneSide. The state runs only when that side is set. It passes the side to
 * SetActiveProductsStateForSessionMisMatch and then continues without user input.
 */
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateSimulateMissingDevice : IConnectState
    {
        public override ConnectionStates State
        {
            get { return ConnectionStates.SimulateMissingDevice; }
        }

        public ConnectStateSimulateMissingDevice(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {
        }

        public override bool ShouldExecute()
        {
            // Set by the SimulateMissingDevice event in the device-missing and device-different
            // states.
            return this.StateMachine.SimulatingOneSide != CyveZo.Fuse.Common.EarSide.NO_EARS;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.Connect;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();

            this.FrameworkController.SetActiveProductsStateForSessionMisMatch(this.StateMachine.SimulatingOneSide);
            // Continue is raised here, so the dialog does not wait on the user.
            this.StateMachine.SetNextState(ConnectionStateEvents.Continue);
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            // SimulatingOneSide is not reset by this class.
            return defaultNextState;
        }
    }
}
