/*
 * Runs the pre-reset on the instrument before a factory reset, showing the FactoryReset view. The
 * restore side and the corrupted side both come from shared state on the state machine. Failed or
 * Back falls back to the communication device step of the factory reset.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateFactoryPreResetInstrument : IConnectState
    {
        public override ConnectionStates State { get { return ConnectionStates.FactoryPreResetInstrument; } }

        public ConnectStateFactoryPreResetInstrument(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController)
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
            // The second argument is true only when exactly one ear is corrupt. For example,
            // LEFT_EAR gives true, while NO_EARS or BOTH_EARS gives false.
            StateMachine.FrameworkController.DoPreReset(StateMachine.RestoreSide, StateMachine.FirmwareCorruptedSide != EarSide.NO_EARS && StateMachine.FirmwareCorruptedSide != EarSide.BOTH_EARS);
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            ConnectionStates retState = defaultNextState;

            switch (connectionStateEvent)
            {
                case ConnectionStateEvents.Failed:
                case ConnectionStateEvents.Back:
                    // A failure and Back take the same path, so the user gets the communication
                    // device step again instead of leaving the dialog.
                    retState = ConnectionStates.FactoryResetCommDevice;
                    break;
                default:
                    retState = defaultNextState;
                    break;
            }
            return retState;
        }
    }
}
