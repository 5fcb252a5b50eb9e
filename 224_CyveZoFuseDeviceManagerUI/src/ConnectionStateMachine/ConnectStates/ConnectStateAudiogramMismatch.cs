/*
 * Handles the connection step for an audiogram mismatch between the session and the connected
 * devices. ShouldExecute asks the validator which side mismatches and narrows it with the client
 * data mismatch side; the state runs only if a side remains. ExecuteAction hands that side to the
 * view model. ShouldExecute must run first, because ExecuteAction reads the side it stores. Any
 * later event applies the device audiogram for the side chosen on the state machine, then moves on
 * to the default next state.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateAudiogramMismatch : IConnectState
    {
        /// <summary>
        /// Written by ShouldExecute and read by ExecuteAction; it keeps its last value until
        /// ShouldExecute runs again.
        /// </summary>
        private EarSide _AudiogramMismatchedSide;

        public override ConnectionStates State
        {
            get
            {
                return ConnectionStates.AudiogramMismatch;
            }
        }

        public ConnectStateAudiogramMismatch(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {
        }

        public override bool ShouldExecute()
        {
            _AudiogramMismatchedSide = Validator.AudiogramMismatch();
            // The filtered result, not the raw validator side, decides whether the state runs and
            // which side is shown.
            _AudiogramMismatchedSide = _AudiogramMismatchedSide.GetFilteredSide(StateMachine.ClientDataMismatchSide);

            return _AudiogramMismatchedSide != EarSide.NO_EARS;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.Connect;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();

            Logger.NlogUserWait(State.ToString());
            ConnectionViewModel.PrepareAudiogramMismatch(_AudiogramMismatchedSide);
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            Logger.NlogUserContinue(State.ToString());

            // NO_EARS means no device audiogram side has been chosen, so nothing is applied. The
            // event type is ignored, so every event leaves through the default next state.
            if (StateMachine.UseDeviceAudiogramSide != EarSide.NO_EARS)
            {
                FrameworkController.ChooseDeviceAudiogram(StateMachine.UseDeviceAudiogramSide);
            }

            return defaultNextState;
        }
    }
}
