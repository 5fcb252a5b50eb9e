/*
 * Shows the satisfy-completion warning when the state machine's ShowSatisfyCompletion flag is set,
 * and is skipped otherwise. ExecuteAction adds nothing to the base action, and every event,
 * whatever the user picks in the warning, leads to the default next state.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateWarningSatifyCompleted : IConnectState
    {
        public ConnectStateWarningSatifyCompleted(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController) : base(connectionDialogViewModel, session, frameworkController)
        {
        }

        public override ConnectionStates State => ConnectionStates.WarningSatisfyCompletion;

        public override bool ShouldExecute()
        {
            // The flag is only read here; nothing in this state clears it.
            return this.StateMachine.ShowSatisfyCompletion;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            // The warning is set up here, when the view state is requested, with EarSide.NO_EARS
            // rather than a specific side.
            InitializeWarning(WarningStates.SatisfyCompletion, EarSide.NO_EARS);
            return ConnectionViewModelStates.Warning;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            // The event is not inspected, so the warning cannot change the route on its own.
            return defaultNextState;
        }
    }
}
