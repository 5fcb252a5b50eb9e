/*
 * Performs the factory reset on the instrument for the restore side and shows the FactoryReset
 * view. Once the reset reports back, the PIN-skip flag is cleared. Failed, Back and StartOver all
 * return to the communication device step.
 */
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateFactoryReset : IConnectState
    {
        public override ConnectionStates State { get { return ConnectionStates.FactoryReset; } }

        public ConnectStateFactoryReset(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController)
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
            // The false argument is the only difference from the firmware reset state, which calls
            // ResetInstrument with true.
            StateMachine.FrameworkController.ResetInstrument(StateMachine.RestoreSide, false);
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            // Cleared on every event, so the next run of ValidatePinCode.ShouldExecute checks the
            // PIN instead of skipping it.
            StateMachine.SkipPinValidation = false;
            ConnectionStates retState = defaultNextState;

            switch (connectionStateEvent)
            {
                case ConnectionStateEvents.Failed:
                case ConnectionStateEvents.Back:
                case ConnectionStateEvents.StartOver:
                    retState = ConnectionStates.FactoryResetCommDevice;
                    break;
            }
            return retState;
        }
    }
}
