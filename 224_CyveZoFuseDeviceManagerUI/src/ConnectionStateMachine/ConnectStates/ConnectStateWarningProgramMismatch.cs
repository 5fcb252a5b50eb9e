/*
 * Shows the program-mismatch warning when the state machine's mismatch flag is set. The warning
 * content is initialized when the view is chosen, and the next state is the default.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateWarningProgramMismatch : IConnectState
    {
        #region Properties
        public override ConnectionStates State
        {
            get
            {
                return ConnectionStates.WarningProgramMismatch;
            }
        }
        #endregion

        #region Constructors
        public ConnectStateWarningProgramMismatch(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController):
            base(connectionDialogViewModel, session, frameworkController)
        {

        }
        #endregion

        #region Methods
        public override bool ShouldExecute()
        {
            // No validation happens here; the decision depends entirely on the flag held in the
            // state machine's shared state.
            return StateMachine.ShowProgramMisMatchMessage;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            // Choosing the view prepares the ProgramMisMatch warning as a side effect.
            InitializeWarning(WarningStates.ProgramMisMatch);
            return ConnectionViewModelStates.Warning;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            // The event is ignored, so even Back or Failed follows the default route.
            return defaultNextState;
        }
        #endregion
    }
}
