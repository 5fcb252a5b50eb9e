/*
 * Error state for a failed connection. It always runs when reached and shows the FailedConnection
 * warning with no side. The shared HandleErrorStateEvent picks the next state, whatever event or
 * default is passed in.
 */
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateErrorConnect : IConnectState
    {
        public override ConnectionStates State
        {
            get { return ConnectionStates.ErrorConnect; }
        }

        public ConnectStateErrorConnect(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {
        }

        public override bool ShouldExecute()
        {
            // Always true, so entry depends only on the state that moves here.
            return true;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            // The warning is set up while the view state is requested, not in ExecuteAction, so it
            // is in place before the Warning view is chosen.
            this.InitializeWarning(WarningStates.FailedConnection, CyveZo.Fuse.Common.EarSide.NO_EARS);
            return ConnectionViewModelStates.Warning;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            // Both arguments are ignored.
            return HandleErrorStateEvent();
        }
    }
}
