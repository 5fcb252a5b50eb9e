/*
 * Shows the communication-interface selection step as the start of a fresh connection attempt.
 * Entering the state resets the state machine's shared properties, and the state always runs. User
 * wait and continue are logged around the step, and Back leaves the dialog.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateSelectCommDevice : IConnectState
    {
        #region Properties
        public override ConnectionStates State
        {
            get
            {
                return ConnectionStates.SelectCommDevice;
            }
        }
        #endregion

        #region Constructors
        public ConnectStateSelectCommDevice(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController) : 
            base(connectionDialogViewModel, session, frameworkController)
        {
        }
        #endregion

        #region Methods
        public override bool ShouldExecute()
        {
            // ShouldExecute has a side effect here: every evaluation clears the state machine's
            // shared properties before returning true. Later states that read those properties
            // then start from their reset values.
            StateMachine.ResetProperties();
            return true;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.CommunicationInterface;
        }

        public override void ExecuteAction()
        {
            // Logged before the base action so that the wait entry comes before anything the base
            // action does.
            Logger.NlogUserWait(State.ToString());
            base.ExecuteAction();
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            Logger.NlogUserContinue(State.ToString());
            ConnectionStates returnState = defaultNextState;
            // Back from the first selection step closes the whole dialog rather than moving to an
            // earlier state. Every other event follows the default.
            if (connectionStateEvent == ConnectionStateEvents.Back)
            {
                returnState = ConnectionStates.CloseDialog;
            }
            return returnState;
        }

        #endregion
    }
}
