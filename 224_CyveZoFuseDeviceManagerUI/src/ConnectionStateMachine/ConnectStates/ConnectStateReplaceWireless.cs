/*
 * Prompts the user to replace the wireless device on the side stored on the state machine, showing
 * the Connect view. How Back is handled depends on how far the connection had got. DevicesDetected
 * moves to DetectDone, and any other event takes the default next state.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateReplaceWireless : IConnectState
    {
        public override ConnectionStates State { get { return ConnectionStates.ReplaceWireless; } }

        public ConnectStateReplaceWireless(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {
        }

        public override bool ShouldExecute()
        {
            return true;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.Connect;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
            ConnectionViewModel.PrepareReplaceWireless(StateMachine.ReplaceWirelessSide);
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            ConnectionStates retState = defaultNextState;

            switch (connectionStateEvent)
            {
                case ConnectionStateEvents.Back:
                    // Back is checked in order. First, a reconnection in progress turns into a
                    // lost connection on that same side. Otherwise, if the session still has
                    // connected products, the dialog closes. Otherwise the user returns to
                    // choosing a communication device.
                    if (StateMachine.ReconnectingSide != EarSide.NO_EARS)
                    {
                        StateMachine.LostConnectionSide = StateMachine.ReconnectingSide;
                        retState = ConnectionStates.LostConnection;
                    }
                    else if (Session.HasConnectedProducts())
                    {
                        retState = ConnectionStates.CloseDialog;
                    }
                    else
                    {
                        retState = ConnectionStates.SelectCommDevice;
                    }
                    break;
                case ConnectionStateEvents.DevicesDetected:
                    retState = ConnectionStates.DetectDone;
                    break;
            }

            return retState;
        }
    }
}
