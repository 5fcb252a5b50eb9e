/*
 * Runs when the state machine names a target side in TempProductsNeededToSide, and asks the
 * connection view model to create temporary products for that side. A Failed event routes to
 * ErrorInitialFit rather than ErrorConnect, and any other event takes the default next state.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateCreateTempProductSideTransfer : IConnectState
    {
        public ConnectStateCreateTempProductSideTransfer(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController) : base(connectionDialogViewModel, session, frameworkController) { }

        public override ConnectionStates State => ConnectionStates.CreateTempProductSideTransfer;

        public override bool ShouldExecute()
        {
            // NO_EARS means no side transfer is pending, so the state is skipped.
            return this.StateMachine.TempProductsNeededToSide != EarSide.NO_EARS;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.Connect;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
            // The side is read from the state machine again here, not cached by ShouldExecute, so
            // it reflects the value at execution time.
            ConnectionViewModel.CreateTempProductSideTransfer(this.StateMachine.TempProductsNeededToSide);
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            ConnectionStates retVal = defaultNextState;
            if (connectionStateEvent == ConnectionStateEvents.Failed)
            {
                retVal = ConnectionStates.ErrorInitialFit;
            }
            return retVal;
        }        
    }
}
