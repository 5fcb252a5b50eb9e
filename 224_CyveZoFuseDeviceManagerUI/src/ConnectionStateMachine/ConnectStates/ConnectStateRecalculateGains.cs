/*
 * Recalculates gains for StateMachine.RecalculateGainSide and moves on without user input.
 * ShouldExecute enters only when that side is not NO_EARS. ExecuteAction calls Session.ReCalculate
 * with false as the second argument and then raises Continue itself. HandleStateEvent returns the
 * default next state.
 */
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateRecalculateGains : IConnectState
    {
        public override ConnectionStates State
        {
            get { return ConnectionStates.RecalculateGains; }
        }

        public ConnectStateRecalculateGains(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {
        }

        public override bool ShouldExecute()
        {
            // RecalculateGainSide is not reset in this class.
            return this.StateMachine.RecalculateGainSide != CyveZo.Fuse.Common.EarSide.NO_EARS;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.Connect;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
            this.Session.ReCalculate(this.StateMachine.RecalculateGainSide, false);
            // The state fires Continue right after the recalculation, so the dialog never waits
            // here.
            this.StateMachine.SetNextState(ConnectionStateEvents.Continue);
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            // Every event follows the default next state.
            return defaultNextState;
        }
    }
}
