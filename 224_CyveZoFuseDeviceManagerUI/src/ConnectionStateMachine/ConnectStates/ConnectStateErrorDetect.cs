/*
 * Error state for failed device detection. Unlike the connect error, it keeps the Connect view and
 * asks the view model to show the detection failure after the base action. HandleErrorStateEvent
 * picks the next state whatever event arrives.
 */
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateErrorDetect : IConnectState
    {
        public override ConnectionStates State
        {
            get { return ConnectionStates.ErrorDetect; }
        }

        public ConnectStateErrorDetect(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {
        }

        public override bool ShouldExecute()
        {
            // Always true, so the state that moves here decides entry.
            return true;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.Connect;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
            // Called after base.ExecuteAction, so the failure message is set after the shared
            // state setup.
            this.ConnectionViewModel.ShowFailedDeviceDetection();
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            // The default next state and the event are not used.
            return HandleErrorStateEvent();
        }
    }
}
