/*
 * Base class for the simulation's states that show a view. It exposes the system state service to
 * subclasses and sends each external action either to Back handling or to the state's current
 * active transition. Subclasses supply the transitions and the view name, and they may override
 * OnBackRequested.
 */
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.States;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UICommon.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.Simulation.States
{
	public abstract class SimulationViewState : BaseViewState<ISimulationContext>
	{
		private readonly IWebpageActionRequest _WebpageActionRequest;

		protected ISystemStateService SystemStateService { get; }

		protected SimulationViewState(
			ISimulationContext context, 
			ICyveZoLogger logger, 
			IRegionManager regionManager,
			ISystemStateService systemStateService, 
			IWebpageActionRequest webpageActionRequest)
			: base(context, logger, regionManager)
		{
			SystemStateService = systemStateService;
			_WebpageActionRequest = webpageActionRequest;
		}

		protected override async Task OnExternalActionPerformed(ParameterCollection parameters)
		{
			// A null parameter collection makes the comparison false, so it takes the transition
			// path rather than counting as Back.
			if (parameters?.Has("Back") == true)
			{
				await OnBackRequested(parameters);
			}
			else
			{
				await PerformCurrentActiveTransition().ConfigureAwait(false);
			}
		}

		/// <summary>
		/// By default, Back navigates the web page to the index and ends the simulation context.
		/// The termination task is returned to the caller rather than awaited here.
		/// </summary>
		protected virtual Task OnBackRequested(ParameterCollection parameters)
		{
			_WebpageActionRequest.NavigateTo(WebNavigation.Index, false, null);

			return Context.RequestTermination();
		}
	}
}
