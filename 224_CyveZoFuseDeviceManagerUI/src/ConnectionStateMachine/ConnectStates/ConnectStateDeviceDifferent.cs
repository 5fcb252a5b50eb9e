/*
 * Handles the state where a device on one side differs from what is expected. The state is entered
 * only while StateMachine.DeviceDifferentSide names a side. ExecuteAction logs a user wait and has
 * the connection view model show the wrong-device prompt for that side. HandleStateEvent turns the
 * user's answer into updates of shared state-machine side fields and picks the next state.
 * Whatever the answer, DeviceDifferentSide is reset to NO_EARS afterwards, so ShouldExecute will
 * not enter this state again until something sets it.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateDeviceDifferent : IConnectState
    {
        public override ConnectionStates State
        {
            get { return ConnectionStates.DeviceDifferent; }
        }

        public ConnectStateDeviceDifferent(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {
        }

        public override bool ShouldExecute()
        {
            // A value other than NO_EARS means an earlier step flagged a differing device, and
            // that flag is the only entry condition.
            return this.StateMachine.DeviceDifferentSide != EarSide.NO_EARS;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.Connect;
        }

        public override void ExecuteAction()
        {
            Logger.NlogUserWait(State.ToString());
            base.ExecuteAction();
            this.ConnectionViewModel.PrepareWrongDevice(this.StateMachine.DeviceDifferentSide);
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            Logger.NlogUserContinue(State.ToString());
            // Every event keeps the caller's default next state, except Retry and events not
            // listed below.
            var stateEvent = defaultNextState;
            switch (connectionStateEvent)
            {
                case ConnectionStateEvents.Retry:
                    // Retry ignores the default and goes back to detection.
                    stateEvent = ConnectionStates.Detect;
                    break;
                case ConnectionStateEvents.BinauralToMonauralSession:
                    this.StateMachine.BinauralToMonauralNeededSide = this.StateMachine.DeviceDifferentSide;
                    break;
                case ConnectionStateEvents.SimulateMissingDevice:
                    this.StateMachine.SimulatingOneSide = this.StateMachine.DeviceDifferentSide;
                    this.FrameworkController.DeviceManager.ClearDevice(this.StateMachine.DeviceDifferentSide);
                    break;
                case ConnectionStateEvents.UseConnected:
                    // UseConnected adds the differing side to UseConnectedSide. The part of it
                    // left after filtering by WrongSerialSide is added to TempProductsNeededSide.
                    this.StateMachine.UseConnectedSide = this.StateMachine.UseConnectedSide.GetCombinedSide(this.StateMachine.DeviceDifferentSide);
                    var sideWithMatchingSerial = this.StateMachine.DeviceDifferentSide.GetFilteredSide(this.StateMachine.WrongSerialSide);
                    this.StateMachine.TempProductsNeededSide = this.StateMachine.TempProductsNeededSide.GetCombinedSide(sideWithMatchingSerial);
                    break;
            }
            // This runs for every event, including unlisted ones, so the flag is used up once the
            // user answers.
            this.StateMachine.DeviceDifferentSide = EarSide.NO_EARS;
            return stateEvent;
        }
    }
}
