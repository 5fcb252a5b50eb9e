/*
 * Turns the reconfiguration result reported to ReconfigureBaseViewModel into an action on the
 * context, tagging failures with ReconfigurationFailed for the check in ReconfigurationSuperState.
 */
using System.Threading.Tasks;
using CyveZo.Fuse2.Reconfiguration.ViewModels.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse2.Reconfiguration.ViewModels
{
	public class ReconfigureViewModel : ReconfigureBaseViewModel, IReconfigureViewModel
	{
		public ReconfigureViewModel(
			IStringServiceManager stringService,
			ICyveZoDialogService cyvezoDialogService,
			IStateMachineScreenLayout screenLayout,
			IInstrumentSideContentProvider sideContentProvider,
			IFittingAPIConnectionValidation connectionValidator,
			IFittingAPIReconfigurationHandler reconfigureHandler,
			IStatemachinePresentationFactory presentationFactory
		)
			: base(
				stringService,
				cyvezoDialogService,
				screenLayout,
				sideContentProvider,
				connectionValidator,
				reconfigureHandler,
				presentationFactory
			) { }

		/// <summary>
		/// Any status other than Success builds a collection holding ReconfigurationFailed set to
		/// true; on Success the collection stays null, and null is what gets raised.
		/// </summary>
		protected override void OnReconfigurationCompleted(
			CommunicationStatusMessage reconfigurationResult
		)
		{
			ParameterCollection reconfigureParam = null;

			if (reconfigurationResult != CommunicationStatusMessage.Success)
			{
				reconfigureParam = new ParameterCollection();
				reconfigureParam.Add("ReconfigurationFailed", true);
			}

			// This override is synchronous, so the raised action is waited on through the Await
			// extension instead of await.
			Context.RaiseActionPerformed(reconfigureParam).Await();
		}
	}
}
