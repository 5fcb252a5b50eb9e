/*
 * Drives the per-ear calibration selection screen that comes before reconfiguration, on top of a
 * shared selection base that holds the choices. Initialization adds a secondary footer with a
 * Cancel item. It also gives the region context an exit action and a check that always allows
 * exit, so leaving from outside takes the same termination request as Cancel. Continue forwards
 * the side selections that exist as named parameters, Exit signals a step back, and the ear side
 * comes from the DetectedSide parameter.
 */
using System.Collections.Generic;
using System.Windows.Input;
using System.Threading.Tasks;
using DRANOZA.Fitting.Preferences;
using Prism.Commands;
using CyveZo.Fuse2.ExpressFit.ViewModels.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.ExpressFit.ViewModels
{
	public class ReconfigureSelectionViewModel : ReConfigurationSelectionBaseViewModel, IReconfigureSelectionViewModel, IRegionContextAware<IExpressFitRegionContext>
	{
		private readonly IFittingAPIConnectionHandler _ConnectionHandler;
		public override bool IncludeHeader
		{
			// This is always false, so the layout gets no header, and GetHeaderTitle returns null
			// to match.
			get { return false; }
		}
		public IExpressFitRegionContext RegionContext { get; set; }

		public ReconfigureSelectionViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, IStateMachineScreenLayout screenLayout, IAudiogramChartAndInstrumentContentProvider sideContentProvider, IFittingAPISessionPropertiesHandler sessionHandler, IFittingAPIHostHandler hostHandler, IStatemachinePresentationFactory presentationFactory, IFittingAPIConnectionHandler connectionHandler, IFittingAPIReconfigurationHandler reconfigurationHandler)
			: base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, sessionHandler, hostHandler, presentationFactory, reconfigurationHandler)
		{
			_ConnectionHandler = connectionHandler;
		}

		public override async Task InitializeAsync()
		{
			await base.InitializeAsync();
			ScreenLayout.InitializeSecondaryFooter(GetSecondaryFooterItems());
			// RegionContext must be assigned before InitializeAsync runs, or this line throws a
			// NullReferenceException.
			RegionContext.ExitExpressFitAction = OnCancel;
			RegionContext.CanExitExpressFitFunction = () => { return true; };
		}

		protected override ObjectName GetHeaderTitle()
		{
			return null;
		}

		protected override async Task OnContinue()
		{
			// The base step runs first, and the parameters are then read from the selections left
			// on the base properties.
			await base.OnContinue();
			ParameterCollection parameters = new ParameterCollection();
			
			// Only sides with a selection are added. When neither side has one, an empty
			// collection is still raised, not null.
			if (RightSelectedCalibration != null)
			{
				parameters.Add("RightDeviceCalibration", RightSelectedCalibration);
			}

			if (LeftSelectedCalibration != null)
			{
				parameters.Add("LeftDeviceCalibration", LeftSelectedCalibration);
			}

			await Context.RaiseActionPerformed(parameters);
		}

		protected override Task OnExit()
		{
			IsBusy = true;
			// IsBusy is set before raising and is not cleared here. Back=true sets this action
			// apart from Continue, whose parameters carry calibrations.
			return Context.RaiseActionPerformed(new ParameterCollection() { { "Back", true } });
		}

		protected override void SetConcernedSide()
		{
			// Expects the previous state to have supplied DetectedSide. The value becomes
			// ConcernedSide, which the base class reads.
			ConcernedSide = Context.Parameters["DetectedSide"].GetValueAs<EarSide>();
		}
		private IList<IBindableUIElementViewModel> GetSecondaryFooterItems()
		{
			IList<IBindableUIElementViewModel> footerItems = new List<IBindableUIElementViewModel>();
			// The command delegate is synchronous, so the task from OnCancel is passed to Await
			// instead of being awaited.
			ICommand cmdCancel = new DelegateCommand(() => { OnCancel().Await(); });
			footerItems.Add(PresentationFactory.CreateFooterItem(cmdCancel, GetString(RuntimeStrings.Cancel)));
			return footerItems;
		}
		private Task OnCancel()
		{
			// Shared by the Cancel footer item and the region context's exit action, so both paths
			// end the same way.
			return Context.RequestTermination();
		}

		private static class RuntimeStrings
		{
			public const string Cancel = "2190";
		}
	}
}
