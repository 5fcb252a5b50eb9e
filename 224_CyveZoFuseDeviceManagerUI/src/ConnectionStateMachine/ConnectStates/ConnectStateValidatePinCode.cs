/*
 * Decides whether the connection flow must stop for PIN code entry, and fills the PIN view model
 * with product images, names and the trial PIN flag. ShouldExecute first invalidates any stored
 * PIN validity that no longer matches the detected device. It then asks the state machine which
 * side needs a check and the validator whether that side is locked. It also keeps the shared
 * SkipPinValidation flag up to date. A failure leads to ErrorDetect.
 * ConnectStateResetInstrumentPinCode reuses this logic.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateValidatePinCode : IConnectState
    {
        public override ConnectionStates State { get { return ConnectionStates.ValidatePinCode; } }

        public ConnectStateValidatePinCode(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {
        }

        public override bool ShouldExecute()
        {
            bool retVal = false;
            // The stored right-side validity is reset when there is no active product, or when its
            // serial number differs from the fully detected device. If no detected device is
            // present, a non-null active product keeps its flag. The left side below follows the
            // same rule.
            if (Session.ActiveProductRight == null || (Session.ActiveProductRight != null && StateMachine.FrameworkController.DeviceManager.RightFullDetectedDevice.HasValue && Session.ActiveProductRight.SerialNumber != StateMachine.FrameworkController.DeviceManager.RightFullDetectedDevice.Value.SerialNumber))
                this.Session.IsPinValidRight = false;

            if (Session.ActiveProductLeft == null || (Session.ActiveProductLeft != null && StateMachine.FrameworkController.DeviceManager.LeftFullDetectedDevice.HasValue && Session.ActiveProductLeft.SerialNumber != StateMachine.FrameworkController.DeviceManager.LeftFullDetectedDevice.Value.SerialNumber))
                this.Session.IsPinValidLeft = false;

            var pinSide = StateMachine.GetPinValidationSide();
            // A check on both ears always clears an earlier skip, so it is evaluated in full.
            if (pinSide == EarSide.BOTH_EARS)
            {
                StateMachine.SkipPinValidation = false;
            }

            // The check applies only if it is not being skipped, a side is selected, that side is
            // not factory corrupt, the device is locked by a PIN and the client's PIN is not
            // valid. The conditions are evaluated in that order and short-circuit.
            if (!StateMachine.SkipPinValidation && pinSide != EarSide.NO_EARS &&
                !Validator.GetFactoryCorruptside().ContainsSide(pinSide) &&
                Validator.IsDeviceLockedByPinCode(pinSide) && !Validator.IsClientPinCodeValid(pinSide))
            {
                if (!Validator.IsDeviceLockedByTrialPin(pinSide))
                {
                    // A non-trial lock is prompted only outside express fit, test and restore
                    // modes. For example, with LEFT_EAR locked, no trial PIN and test mode on, the
                    // result is false and SkipPinValidation is left unchanged.
                    if (!StateMachine.IsInExpressFitMode && !StateMachine.IsInTestMode && !StateMachine.IsInRestoreMode)
                    {
                        retVal = true;
                    }
                }
                else
                {
                    // A trial PIN lock is prompted in every mode.
                    retVal = true;
                }
            }
            else
            {
                // The skip is set only when the outer condition fails. After that, later calls
                // return false until a BOTH_EARS check, or the factory or firmware reset states,
                // clear the flag.
                StateMachine.SkipPinValidation = true;
            }

            return retVal;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            if (ConnectionDialogViewModel != null && ConnectionDialogViewModel.ConnectionValidatePinCodeViewModel != null)
            {
                this.ConnectionDialogViewModel.ConnectionValidatePinCodeViewModel.Initialize();
                this.ConnectionDialogViewModel.ConnectionValidatePinCodeViewModel.RightProductPicturePath = StateMachine.GetProductImage(EarSide.RIGHT_EAR);
                this.ConnectionDialogViewModel.ConnectionValidatePinCodeViewModel.LeftProductPicturePath = StateMachine.GetProductImage(EarSide.LEFT_EAR);
                this.ConnectionDialogViewModel.ConnectionValidatePinCodeViewModel.RightProductName = StateMachine.GetProductName(EarSide.RIGHT_EAR);
                this.ConnectionDialogViewModel.ConnectionValidatePinCodeViewModel.LeftProductName = StateMachine.GetProductName(EarSide.LEFT_EAR);
                // The trial flag is read for the current PIN validation side, which is the same
                // side ShouldExecute checked.
                this.ConnectionDialogViewModel.ConnectionValidatePinCodeViewModel.IsTrialPin = Validator.IsDeviceLockedByTrialPin(StateMachine.GetPinValidationSide());

            }
            return ConnectionViewModelStates.ValidatePinCode;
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
                case ConnectionStateEvents.Failed:
                    retState = ConnectionStates.ErrorDetect;
                    break;
            }
            return retState;
        }
    }
}
