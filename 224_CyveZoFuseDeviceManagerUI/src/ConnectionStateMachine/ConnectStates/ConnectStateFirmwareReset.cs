/*
 * Resets the instrument's firmware for the restore side and keeps the FirmwareInfo view on screen.
 * On any event it clears the PIN-skip flag. Failed, Back and StartOver return to the firmware info
 * state.
 */
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateFirmwareReset : IConnectState
    {
        public override ConnectionStates State { get { return ConnectionStates.FirmwareReset; } }

        public ConnectStateFirmwareReset(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {
        }

        public override bool ShouldExecute()
        {
            return true;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.FirmwareInfo;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
            // Passing true here is what separates this state from the factory reset state, which
            // passes false.
            StateMachine.FrameworkController.ResetInstrument(StateMachine.RestoreSide, true);
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            // Cleared on every event, so ValidatePinCode runs its PIN check again on its next
            // pass.
            StateMachine.SkipPinValidation = false;
            ConnectionStates retState = defaultNextState;

            switch (connectionStateEvent)
            {
                case ConnectionStateEvents.Failed:
                case ConnectionStateEvents.Back:
                case ConnectionStateEvents.StartOver:
                    retState = ConnectionStates.FirmwareInfo;
                    break;
            }
            return retState;
        }
    }
}
