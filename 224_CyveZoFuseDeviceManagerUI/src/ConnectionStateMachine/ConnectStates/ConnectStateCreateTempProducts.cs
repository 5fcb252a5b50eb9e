/*
 * Creates temporary products through the connection view model when TempProductsNeededSide names a
 * side, and sends a Failed event to ErrorInitialFit. The side is only checked here and is not
 * passed to CreateTempProducts.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateCreateTempProducts : IConnectState
    {
       public ConnectStateCreateTempProducts(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController) : base(connectionDialogViewModel, session, frameworkController) { }

        public override ConnectionStates State => ConnectionStates.CreateTempProducts;

        public override bool ShouldExecute()
        {
            // Any value other than NO_EARS, including both ears, makes the state run.
            return this.StateMachine.TempProductsNeededSide!=EarSide.NO_EARS;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.Connect;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
            ConnectionViewModel.CreateTempProducts();
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            ConnectionStates retVal = defaultNextState;
            // Events other than Failed keep the default next state.
            if(connectionStateEvent == ConnectionStateEvents.Failed)
            {
                retVal = ConnectionStates.ErrorInitialFit;
            }
            return retVal;
        }

        
    }
}
