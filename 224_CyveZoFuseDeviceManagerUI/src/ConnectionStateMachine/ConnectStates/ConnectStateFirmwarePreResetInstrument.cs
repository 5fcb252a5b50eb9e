/*
 * Starts a pre-reset of the instruments on the state machine's restore side and then moves on to
 * the firmware info state whatever the outcome. It always executes and shows the FirmwareInfo view
 * while the pre-reset runs.
 */
namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateFirmwarePreResetInstrument : IConnectState
    {
        #region Public Constructors

        public ConnectStateFirmwarePreResetInstrument(ViewModels.ConnectionDialogViewModel connectionDialogViewModel, Domain.Interfaces.ISession session, FrameWorkController.Interfaces.IFrameWorkController frameworkController) : base(connectionDialogViewModel, session, frameworkController)
        {
        }

        #endregion

        #region Public Properties

        public override Common.ConnectionStates State => Common.ConnectionStates.FirmwarePreResetInstrument;

        #endregion

        #region Public Methods

        public override bool ShouldExecute()
        {
            return true;
        }

        public override Common.ConnectionViewModelStates GetViewModelState()
        {
            return Common.ConnectionViewModelStates.FirmwareInfo;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
            // The call goes through the state machine's FrameworkController rather than the one
            // passed to this constructor, and RestoreSide chooses which ears are pre-reset.
            StateMachine.FrameworkController.DoPreReset(StateMachine.RestoreSide, false);
        }

        public override Common.ConnectionStates HandleStateEvent(Common.ConnectionStates defaultNextState, Common.ConnectionStateEvents connectionStateEvent)
        {
            Common.ConnectionStates nextState = defaultNextState;

            // Success and failure both lead to FirmwareInfo, so a failed pre-reset does not stop
            // the flow. Other events fall back to the default next state.
            if (connectionStateEvent == Common.ConnectionStateEvents.PreResetInstrumentSucceeded ||
                connectionStateEvent == Common.ConnectionStateEvents.PreResetInstrumentFailed)
            {
                nextState = Common.ConnectionStates.FirmwareInfo;
            }
            else
            {
                nextState = defaultNextState;
            }

            return nextState;
        }
        #endregion
    }
}
