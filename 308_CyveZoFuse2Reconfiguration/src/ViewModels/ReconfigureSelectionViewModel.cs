/*
 * View model for the reconfiguration selection screen, built on
 * ReConfigurationSelectionBaseViewModel. It reads its concerned side from
 * ReconfigureSelectionSide, which PreReconfigurationSuperState stores. On continue it raises an
 * action with the selected calibrations and the covered side, then runs the base continue logic;
 * on exit it requests termination first.
 */
using System.Threading.Tasks;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Reconfiguration.ViewModels.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Reconfiguration.ViewModels
{
	public class ReconfigureSelectionViewModel
		: CyveZo
			.Fuse2
			.StatemachinePresentation
			.ViewModels
			.ReConfigurationSelectionBaseViewModel,
		IReconfigureSelectionViewModel
	{
		public ReconfigureSelectionViewModel(
			IStringServiceManager stringService,
			ICyveZoDialogService cyvezoDialogService,
			IStateMachineScreenLayout screenLayout,
			IAudiogramChartAndInstrumentContentProvider sideContentProvider,
			IFittingAPISessionPropertiesHandler sessionHandler,
			IFittingAPIHostHandler hostHandler,
			IStatemachinePresentationFactory presentationFactory,
			IFittingAPIReconfigurationHandler reconfigurationHandler
		)
			: base(
				stringService,
				cyvezoDialogService,
				screenLayout,
				sideContentProvider,
				sessionHandler,
				hostHandler,
				presentationFactory,
				reconfigurationHandler
			) { }

		protected override ObjectName GetHeaderTitle()
		{
			return base.GetString(RuntimeStrings.Reconfiguration);
		}

		/// <summary>
		/// Calibration keys are added only for non-null selections, while ReconfigureSide is added
		/// in every case and stays None when neither side is selected. ReconfigureSelectionState
		/// then ends the flow because no calibration key is present.
		/// </summary>
		protected override async Task OnContinue()
		{
			var concernedSide = EarSide.None;
			var parameters = new ParameterCollection();

			if (RightSelectedCalibration != null)
			{
				parameters.Add("RightDeviceCalibration", RightSelectedCalibration);
				concernedSide.Include(EarSide.Right);
			}

			if (LeftSelectedCalibration != null)
			{
				parameters.Add("LeftDeviceCalibration", LeftSelectedCalibration);
				concernedSide.Include(EarSide.Left);
			}

			parameters.Add("ReconfigureSide", concernedSide);
			await Context.RaiseActionPerformed(parameters);
			await base.OnContinue();
		}

		protected override async Task OnExit()
		{
			await this.Context.RequestTermination();
			await base.OnExit();
		}

		/// <summary>
		/// Expects ReconfigureSelectionSide to hold an EarSide, as stored by
		/// PreReconfigurationSuperState before the selection state is entered.
		/// </summary>
		protected override void SetConcernedSide()
		{
			base.ConcernedSide = Context.Parameters["ReconfigureSelectionSide"].GetValueAs<EarSide>();
		}

		/// <summary>
		/// String service keys passed to GetString; only Reconfiguration is read in this class.
		/// </summary>
		private static class RuntimeStrings
		{
			public const string Reconfiguration = "7817";
			public const string ConfigurationMismatch = "7583";
		}
	}
}
