/*
 * Pauses the connection flow when the validator reports a side without an audiogram, shows that
 * prompt in the connect view, and turns the user's choice into state-machine flags or a new target
 * state. ShouldExecute must run before ExecuteAction, because it caches the missing side in a
 * field that ExecuteAction then passes to the view model. HandleStateEvent changes the target
 * state only for ExitFittingSoftware.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateAudiogramMissing : IConnectState
    {
        /// <summary>
        /// Written only by ShouldExecute; it holds NO_EARS or the side the validator reported, and
        /// ExecuteAction reads it afterwards.
        /// </summary>
        private EarSide _AudiogramMissingSide;

        public ConnectStateAudiogramMissing(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController) : base(connectionDialogViewModel, session, frameworkController)
        {
        }

        public override ConnectionStates State => ConnectionStates.AudiogramMissing;

        public override bool ShouldExecute()
        {
            _AudiogramMissingSide = Validator.AudiogramMissing();

            // NO_EARS means no side is reported missing, so the state is skipped.
            return _AudiogramMissingSide != EarSide.NO_EARS;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.Connect;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
            Logger.NlogUserWait(State.ToString());
            ConnectionViewModel.PrepareAudiogramMissing(_AudiogramMissingSide);
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            Logger.NlogUserContinue(State.ToString());
            // Insitu and ZeroDbAudiogram only set flags on the state machine and still move on to
            // the default next state, as do events not listed.
            ConnectionStates retVal = defaultNextState;
            switch (connectionStateEvent)
            {
                case ConnectionStateEvents.Insitu:                    
                {
                    StateMachine.FirstFit = false;
                    StateMachine.InsituStart = true;
                    break;
                }
                case ConnectionStateEvents.ExitFittingSoftware:
                {
                    retVal = ConnectionStates.ExitFittingSoftware;                   
                    break;
                }
                case ConnectionStateEvents.ZeroDbAudiogram:
                {
                    StateMachine.SetZeroDbAudiogram = true;
                    break;
                }
            }

            return retVal;
        }
    }
}
