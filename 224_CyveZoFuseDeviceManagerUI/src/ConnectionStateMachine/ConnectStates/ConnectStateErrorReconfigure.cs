/*
 * Handles the error state that ConnectStateReconfigure routes to on a Failed event. It always
 * runs, shows the FailedReconfigure warning for no particular ear in the Warning view, and lets
 * HandleErrorStateEvent pick the next state.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using System.Security.Policy;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{	
	public class ConnectStateErrorReconfigure : IConnectState
	{
		public override ConnectionStates State => ConnectionStates.ErrorReconfigure;

		public ConnectStateErrorReconfigure(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController) : base(connectionDialogViewModel, session, frameworkController)	{
		}

		/// <summary>
		/// Returns true without looking at any side, so this state does not depend on
		/// ReconfigurationNeededSide.
		/// </summary>
		public override bool ShouldExecute()
		{   
			return true;
		}
		public override ConnectionViewModelStates GetViewModelState()
		{		
			// EarSide.NO_EARS: the warning applies to the whole connection, not one ear.
			InitializeWarning(WarningStates.FailedReconfigure, EarSide.NO_EARS);
			return ConnectionViewModelStates.Warning;
		}
		public override void ExecuteAction()
		{
			base.ExecuteAction();			
		}
		/// <summary>
		/// Event and default state are not used, so routing rests only on HandleErrorStateEvent.
		/// </summary>
		public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
		{
			return HandleErrorStateEvent();
        }
	}
}
