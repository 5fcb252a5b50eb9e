/*
 * Handles the error state for a failed initial fit. It runs unconditionally, shows the Warning
 * view with the FailedConnection warning for no particular ear, and defers the next-state decision
 * to HandleErrorStateEvent.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using System.Security.Policy;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{	
	public class ConnectStateErrorInitialFit : IConnectState
	{
		public override ConnectionStates State => ConnectionStates.ErrorInitialFit;

		public ConnectStateErrorInitialFit(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController) : base(connectionDialogViewModel, session, frameworkController)	{
		}

		public override bool ShouldExecute()
		{
			return true;
		}
		public override ConnectionViewModelStates GetViewModelState()		
		{		
			// The warning shown here is FailedConnection, the same one ConnectStateErrorSave uses,
			// rather than a fit-specific value.
			InitializeWarning(WarningStates.FailedConnection, EarSide.NO_EARS);
			return ConnectionViewModelStates.Warning;
		}
		public override void ExecuteAction()
		{
			base.ExecuteAction();			
		}
		public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
		{
			// The default next state and the event are not consulted here.
			return HandleErrorStateEvent();
		}
	}
}
