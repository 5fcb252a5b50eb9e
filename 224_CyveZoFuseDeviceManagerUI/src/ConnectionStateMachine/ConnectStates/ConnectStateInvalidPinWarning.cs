/*
 * Shows a warning when a pin-locked device on the sides due for pin validation rejects the
 * client's pin code, and lets the user go back to pin entry. ShouldExecute makes this decision
 * from the state machine and the validator. GetViewModelState fills the warning view with product
 * images and names for both ears. A Back event routes to ValidatePinCode.
 */
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateInvalidPinWarning : IConnectState
    {
        #region Public Constructors

        public ConnectStateInvalidPinWarning(ViewModels.ConnectionDialogViewModel connectionDialogViewModel, Domain.Interfaces.ISession session, FrameWorkController.Interfaces.IFrameWorkController frameworkController) : base(connectionDialogViewModel, session, frameworkController)
        {
        }

        #endregion

        #region Public Properties

        public override Common.ConnectionStates State => Common.ConnectionStates.InvalidPinWarning;

        #endregion

        #region Public Methods

        public override bool ShouldExecute()
        {
            Fuse.Common.EarSide sides = StateMachine.GetPinValidationSide();

            // The checks short-circuit in order. Nothing is asked of the validator when pin
            // validation is skipped or no side needs it, and factory-corrupt sides suppress the
            // warning before the lock and pin checks run. For example, a locked left ear with an
            // invalid client pin, no skip and no corruption makes this true.
            return !StateMachine.SkipPinValidation && sides != Fuse.Common.EarSide.NO_EARS
                    && !Validator.GetFactoryCorruptside().ContainsSide(sides)
                    && Validator.IsDeviceLockedByPinCode(sides)
                    && !Validator.IsClientPinCodeValid(sides);
        }

        public override Common.ConnectionViewModelStates GetViewModelState()
        {
            // Both ears are filled even if only one needs the warning. If either view model is
            // null, the fields keep their old values and the state is still returned.
            if (ConnectionDialogViewModel != null && ConnectionDialogViewModel.ConnectionInvalidPinWarningViewModel != null)
            {

                ConnectionDialogViewModel.ConnectionInvalidPinWarningViewModel.RightProductPicturePath = StateMachine.GetProductImage(Fuse.Common.EarSide.RIGHT_EAR);
                ConnectionDialogViewModel.ConnectionInvalidPinWarningViewModel.LeftProductPicturePath = StateMachine.GetProductImage(Fuse.Common.EarSide.LEFT_EAR);
                ConnectionDialogViewModel.ConnectionInvalidPinWarningViewModel.RightProductName = StateMachine.GetProductName(Fuse.Common.EarSide.RIGHT_EAR);
                ConnectionDialogViewModel.ConnectionInvalidPinWarningViewModel.LeftProductName = StateMachine.GetProductName(Fuse.Common.EarSide.LEFT_EAR);
            }

            return Common.ConnectionViewModelStates.InvalidPinWarning;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
        }

        public override Common.ConnectionStates HandleStateEvent(Common.ConnectionStates defaultNextState, Common.ConnectionStateEvents connectionStateEvent)
        {
            Common.ConnectionStates nextState = defaultNextState;

            if (connectionStateEvent == Common.ConnectionStateEvents.Back)
            {
                // Back returns to pin code validation; every other event keeps the default next
                // state.
                nextState = Common.ConnectionStates.ValidatePinCode;
            }
            return nextState;
        }
        #endregion
    }
}
