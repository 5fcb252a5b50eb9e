/*
 * Marks the point reached once devices have been detected; ReplaceWireless moves here on
 * DevicesDetected. It shows the Connect view and passes every event on to the default next state.
 */
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateDetectDone : IConnectState
    {
        public override ConnectionStates State
        {
            get
            {
                return ConnectionStates.DetectDone;
            }
        }

        public ConnectStateDetectDone(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {
        }

        public override bool ShouldExecute()
        {
            // Always false, so this state is reached only by an explicit transition to DetectDone,
            // never by its own check.
            return false;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.Connect;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            return defaultNextState;
        }
    }
}
