/*
 * Reads the hearing instruments on whichever side is connected and routes a failed read to the
 * ErrorRead state. ShouldExecute always returns true, so this state is never skipped when reached.
 */
namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    #region Public Classes

    public class ConnectStateExplicitRead : IConnectState
    {
        #region Public Constructors

        public ConnectStateExplicitRead(ViewModels.ConnectionDialogViewModel connectionDialogViewModel, Domain.Interfaces.ISession session, FrameWorkController.Interfaces.IFrameWorkController frameworkController) : base(connectionDialogViewModel, session, frameworkController)
        {
        }

        #endregion

        #region Public Properties

        public override Common.ConnectionStates State => Common.ConnectionStates.ExplicitRead;

        #endregion

        #region Public Methods

        public override bool ShouldExecute()
        {
            //We need to read the device sometime.
            return true;
        }

        public override Common.ConnectionViewModelStates GetViewModelState()
        {
            return Common.ConnectionViewModelStates.ExplicitRead;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
            // The side is taken from the session when the action runs, so it reflects whichever
            // ears are connected at that moment.
            FrameworkController.ReadHearingInstruments(Session.GetConnectedSide(), Fuse.Common.EarSide.NO_EARS, false);
        }

        public override Common.ConnectionStates HandleStateEvent(Common.ConnectionStates defaultNextState, Common.ConnectionStateEvents connectionStateEvent)
        {
            // Progress data is cleared for every event, Failed included, before the next state is
            // chosen. Events other than Failed keep the caller's default next state.
            ConnectionViewModel.ClearProgressData();

            Common.ConnectionStates nextState = defaultNextState;

            if (connectionStateEvent == Common.ConnectionStateEvents.Failed)
            {
                nextState = Common.ConnectionStates.ErrorRead;
            }
            return nextState;
        }

        #endregion
    }

    #endregion
}
