/*
 * Handles the error state for a failed save. It always runs, shows the FailedConnection warning
 * with no ear singled out in the Warning view, and delegates the next-state choice to
 * HandleErrorStateEvent.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using System.Security.Policy;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{	
	public class ConnectStateErrorSave : IConnectState
	{
		public override ConnectionStates State => ConnectionStates.ErrorSave;

		public ConnectStateErrorSave(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController) : base(connectionDialogViewModel, session, frameworkController)	{
		}

		public override bool ShouldExecute()
		{
            return true;
        }
		public override ConnectionViewModelStates GetViewModelState()
		{
			// FailedConnection is also the warning raised by ConnectStateErrorInitialFit.
			InitializeWarning(WarningStates.FailedConnection, EarSide.NO_EARS);
			return ConnectionViewModelStates.Warning;
		}
		public override void ExecuteAction()
		{
			base.ExecuteAction();
		}
		/// <summary>
		/// Every event goes through HandleErrorStateEvent, and the passed default state is dropped.
		/// </summary>
		public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
		{ 
			return HandleErrorStateEvent();
        }
	}
}
