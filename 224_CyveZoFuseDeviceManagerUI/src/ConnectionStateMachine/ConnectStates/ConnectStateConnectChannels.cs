/*
 * A connection state that always runs and asks the connection view model to connect channels while
 * the connect view stays on screen. A Failed event routes to ErrorConnect, and every other event
 * follows the default next state.
 */
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateConnectChannels : IConnectState
    {
       public ConnectStateConnectChannels(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController) : base(connectionDialogViewModel, session, frameworkController) {}
        public override ConnectionStates State => ConnectionStates.ConnectChannels;

        public override bool ShouldExecute()
        {
            // Unconditional, so this step is never skipped when the machine reaches it.
            return true;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.Connect;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
            ConnectionViewModel.ConnectChannels();
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            ConnectionStates retVal = defaultNextState;
            // Only Failed changes the route; the other event values are not told apart here.
            if(connectionStateEvent == ConnectionStateEvents.Failed)
            {
                retVal = ConnectionStates.ErrorConnect;
            }
            return retVal;
        }

        
    }
}
