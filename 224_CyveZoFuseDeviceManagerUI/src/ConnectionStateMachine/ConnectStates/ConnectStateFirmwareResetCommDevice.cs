/*
 * Shows the ResetInstrumentCommDevice view during a firmware reset. It always runs and forwards
 * every event to the default next state.
 */
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateFirmwareResetCommDevice : IConnectState
    {
        public override ConnectionStates State { get { return ConnectionStates.FirmwareResetCommDevice; } }

        public ConnectStateFirmwareResetCommDevice(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {
        }

        public override bool ShouldExecute()
        {
            return true;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.ResetInstrumentCommDevice;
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
