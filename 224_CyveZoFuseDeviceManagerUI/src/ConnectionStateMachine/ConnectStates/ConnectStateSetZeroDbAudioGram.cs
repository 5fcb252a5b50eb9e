/*
 * Pass-through state gated by the StateMachine.SetZeroDbAudiogram flag. When the flag is set, it
 * logs a user wait, runs the base action and raises Continue itself. HandleStateEvent logs the
 * continue and returns the default next state. This class never changes the flag.
 */
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Support;


namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateSetZeroDbAudioGram : IConnectState
    {
        public override ConnectionStates State
        {
            get { return ConnectionStates.SetZeroDbAudioGram; }
        }

        public ConnectStateSetZeroDbAudioGram(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {
     
        }

        public override bool ShouldExecute()
        {
            // The flag is read but not cleared here.
            return this.StateMachine.SetZeroDbAudiogram;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.Connect;
        }

        public override void ExecuteAction()
        {
            Logger.NlogUserWait(State.ToString());
            base.ExecuteAction();
            // The state advances itself at once and does not wait for the user.
            this.StateMachine.SetNextState(ConnectionStateEvents.Continue);
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            Logger.NlogUserContinue(State.ToString());
            // The event is ignored.
            return defaultNextState;
        }
    }
}
