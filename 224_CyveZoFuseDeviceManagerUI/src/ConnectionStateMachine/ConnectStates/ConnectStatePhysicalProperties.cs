/*
 * Reconfigures the physical properties of the devices when the session's products and the
 * connection view model's products disagree, or when a reconfiguration has finished. ExecuteAction
 * marks the state machine as reconfiguring and prepares the view model. HandleStateEvent clears
 * that flag and the needed side, clears the progress data and completes the view model's work,
 * whatever event arrives. A failure routes to ErrorReconfigure.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Support;


namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    internal class ConnectStatePhysicalProperties : IConnectState
    {
        public override ConnectionStates State { get { return ConnectionStates.PhysicalProperties; } }

        public ConnectStatePhysicalProperties(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {
        }

        public override bool ShouldExecute()
        {

            // Because && binds tighter than ||, IsReconfigurationCompleted on its own makes this
            // true. The product checks count only when ReadOnConnect is false and no read is
            // pending. Example: not completed, LeftProduct set, ActiveProductLeft null,
            // ReadOnConnect false and ReadDeviceNeededSide NO_EARS gives true. The same case with
            // ReadOnConnect true gives false.
            return StateMachine.IsReconfigurationCompleted ||
                                  ((ConnectionViewModel.LeftProduct != null && Session.ActiveProductLeft == null) ||
                                   (ConnectionViewModel.RightProduct != null && Session.ActiveProductRight == null) ||
                                   Session.HasNoActiveProducts() ||
                                   Session.TempActiveProductLeft != null ||
                                   Session.TempActiveProductRight != null) &&
                                   !Session.ReadOnConnect && StateMachine.ReadDeviceNeededSide==EarSide.NO_EARS;

        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.Connect;
        }

        public override void ExecuteAction()
        {
            Logger.NlogUserWait(State.ToString());
            base.ExecuteAction();
            // Raised here and lowered in HandleStateEvent, so it stays true for as long as the
            // screen waits for the user.
            StateMachine.IsReconfiguring = true;
            ConnectionViewModel.PreparePhysicalProperties();
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            Logger.NlogUserContinue(State.ToString());

            // This cleanup runs before the event is examined, so a failure also leaves the
            // reconfiguration state reset.
            StateMachine.ReconfigurationNeededSide = EarSide.NO_EARS;
            StateMachine.IsReconfiguring = false;
            ConnectionViewModel.ClearProgressData();
            ConnectionViewModel.HandlePhysicalPropertiesCompleted();

            ConnectionStates retState = defaultNextState;
            switch (connectionStateEvent)
            {
                case ConnectionStateEvents.Failed:
                    // Any other event keeps the default next state.
                    retState = ConnectionStates.ErrorReconfigure;
                    break;


                default:
                    if (StateMachine.IsSimulationMode)
                    {
                        retState = defaultNextState;
                    }
                    break;
            }

            return retState;
        }
}
}
