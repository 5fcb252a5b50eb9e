/*
 * A pass-through step before saving that shows the ExitFittingSoftware view. It always runs and
 * moves to the default next state on every event.
 */
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStatePreSave : IConnectState
    {

        public override ConnectionStates State { get { return ConnectionStates.PreSave; } }

        public ConnectStatePreSave(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {
        }

        public override bool ShouldExecute()
        {
            return true;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.ExitFittingSoftware;
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            return defaultNextState;
        }
    }
}
