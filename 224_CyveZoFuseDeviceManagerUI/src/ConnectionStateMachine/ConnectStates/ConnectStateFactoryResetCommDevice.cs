/*
 * Sits at the start of the factory reset flow, where several reset states return after a failure.
 * Back closes the dialog, Failed stays in this same state so the step can be retried, and any
 * other event continues to the default next state.
 */
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateFactoryResetCommDevice : IConnectState
    {
        public override ConnectionStates State { get { return ConnectionStates.FactoryResetCommDevice; } }

        public ConnectStateFactoryResetCommDevice(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {
        }

        public override bool ShouldExecute()
        {
            return true;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.FactoryReset;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            ConnectionStates retState = defaultNextState;
            switch (connectionStateEvent)
            {
                case ConnectionStateEvents.Back:
                    retState = ConnectionStates.CloseDialog;
                    break;
                case CyveZo.Fuse.DeviceManager.UI.Common.ConnectionStateEvents.Failed:
                    // A failure returns this very state rather than leaving it, so the user stays
                    // on this step.
                    retState = ConnectionStates.FactoryResetCommDevice;
                    break;
                case ConnectionStateEvents.Continue:
                default:
                    retState = defaultNextState;
                    break;

            }
            return retState;
        }
    }
}
