/*
 * Inherits all behaviour of ConnectStateSetStateMachineProperties under its own
 * FirmwareResetSetProperties state. It differs only in reporting the FirmwareInfo view, so the
 * firmware screen stays shown during this step.
 */
namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateFirmwareResetSetProperties : ConnectStateSetStateMachineProperties
    {
        #region Public Constructors

        public ConnectStateFirmwareResetSetProperties(ViewModels.ConnectionDialogViewModel connectionDialogViewModel, Domain.Interfaces.ISession session, FrameWorkController.Interfaces.IFrameWorkController frameworkController) : base(connectionDialogViewModel, session, frameworkController)
        {
        }

        public override Common.ConnectionStates State => Common.ConnectionStates.FirmwareResetSetProperties;

        #endregion

        #region Public Methods

        public override Common.ConnectionViewModelStates GetViewModelState()
        {
            return Common.ConnectionViewModelStates.FirmwareInfo;
        }

        #endregion
    }
}
