/*
 * Asks for the PIN code before an instrument reset by reusing the PIN lock rules of
 * ConnectStateValidatePinCode. The state runs only when no firmware corruption is recorded. Its
 * view reports the trial PIN status for both ears and, unlike the base, does not fill in product
 * images or names. Failed or Back closes the dialog instead of going to error detection.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateResetInstrumentPinCode : ConnectStateValidatePinCode
    {
        public override ConnectionStates State { get { return ConnectionStates.ResetInstrumentPinCode; } }

        public ConnectStateResetInstrumentPinCode(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {
        }

        public override bool ShouldExecute()
        {
            // The && operator short-circuits, so while a corrupted side is recorded the base check
            // never runs. That also skips the base check's changes to the session PIN flags and to
            // SkipPinValidation.
            return StateMachine.FirmwareCorruptedSide == EarSide.NO_EARS && base.ShouldExecute(); ;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            if (ConnectionDialogViewModel != null && ConnectionDialogViewModel.ConnectionValidatePinCodeViewModel != null)
            {
                this.ConnectionDialogViewModel.ConnectionValidatePinCodeViewModel.Initialize();
                // The trial PIN status is taken for BOTH_EARS here, whereas the base takes it for
                // the current PIN validation side.
                this.ConnectionDialogViewModel.ConnectionValidatePinCodeViewModel.IsTrialPin = Validator.IsDeviceLockedByTrialPin(EarSide.BOTH_EARS);
            }
            return ConnectionViewModelStates.ResetInstrumentPinCode;
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            ConnectionStates retState = defaultNextState;
            switch (connectionStateEvent)
            {
                case ConnectionStateEvents.Failed:
                case ConnectionStateEvents.Back:
                    retState = ConnectionStates.CloseDialog;
                    break;
            }
            return retState;
        }
    }
}
