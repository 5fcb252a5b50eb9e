/*
 * A connection state that always runs, switches the dialog to the AutoREM view and adds nothing to
 * the base action; whatever event arrives, control passes to the default next state.
 */
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateAutoREM : IConnectState
    {
        public ConnectStateAutoREM(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController) : base(connectionDialogViewModel, session, frameworkController)
        { }

        public override ConnectionStates State => ConnectionStates.AutoREM;

        public override bool ShouldExecute()
        {
            // There is no precondition, so the state runs whenever the machine reaches it.
            return true;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.AutoREM;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            // The event is ignored, so even a failure event leads to the default next state.
            return defaultNextState;
        }
    }
}
