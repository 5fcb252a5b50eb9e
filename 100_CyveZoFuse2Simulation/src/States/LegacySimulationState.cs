/*
 * Hands the run to the legacy system instead of showing a view. On activation, it passes the left
 * and right products from the context parameters to the system state service and then ends the
 * simulation context. It builds no transitions, so activation is all the state does.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.ContextClient.Support;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.Simulation.States
{
	public class LegacySimulationState : FuseState<ISimulationContext>
	{
		private readonly ISystemStateService _SystemStateService;

		public LegacySimulationState(
			ISimulationContext context, 
			ICyveZoLogger logger, 
			ISystemStateService systemStateService)
			: base(context, logger)
		{
			_SystemStateService = systemStateService;
		}

		protected override SortedSet<Transition> BuildTransitions() => null;

		protected override async Task HandleStateActivation()
		{
			await base.HandleStateActivation().ConfigureAwait(false);
			// Each product is null when its parameter entry is null, so a request with only one
			// side set still reaches the service.
			await _SystemStateService.RequestLegacySystem(new LegacyRequestArguments
			{
				LeftProduct = Context.Parameters["LeftProduct"]?.GetValueAs<Fuse3.DomainSupport.Interfaces.IProduct>(),
				RightProduct = Context.Parameters["RightProduct"]?.GetValueAs<Fuse3.DomainSupport.Interfaces.IProduct>()
			}).ConfigureAwait(false);
			await Context.RequestTermination();
		}
	}
}
