/*
 * Entry super state of the reconfiguration flow, with milestone 100, the lowest Milestone value in
 * use. Activation runs the base logic, opens ReconfigurationMainView in a region chosen from
 * session state, then takes its only transition, unconditionally, to PreReconfigurationSuperState.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Prism.Regions;

using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.Reconfiguration.States
{
    [Milestone(100)]
    public class InitiateReconfigurationSuperState : FuseState<IReconfigurationContext>
	{
		#region Private Fields

		private readonly IRegionManager _RegionManager;
		private readonly IFittingAPISessionPropertiesHandler _SessionHandler;

		#endregion

		public InitiateReconfigurationSuperState(
			IReconfigurationContext context,
			ICyveZoLogger logger,
			IRegionManager regionManager,
			IFittingAPISessionPropertiesHandler sessionHandler
		)
			: base(context, logger)
		{
			_RegionManager = regionManager;
			_SessionHandler = sessionHandler;
		}

		protected override SortedSet<Transition> BuildTransitions()
		{
			return new SortedSet<Transition>
                   {
                       new Transition(1)
                       {
                           Condition = Transition.Always,
                           State = typeof(PreReconfigurationSuperState),
                           TrailLog = "Begin Reconfiguration"
                       },
                   };
		}

		protected override async Task HandleStateActivation()
		{
			await base.HandleStateActivation();
			// Null is passed as the navigation parameters, and the view is requested before the
			// transition runs.
			_RegionManager.NavigateTo("ReconfigurationMainView").In(GetRegionName(), null);
			await base.PerformCurrentActiveTransition();
		}

		#region Private Methods

		private string GetRegionName()
		{
			// ?? binds tighter than ?:, so a null handler yields false and picks ShellContent;
			// only a present handler that reports IsTAInSession as true picks MainSystemContent.
			return _SessionHandler?.IsTAInSession ?? false ? "MainSystemContent" : "ShellContent";
		}

		#endregion
	}
}
