/*
 * Closes out a simulation. Activation ends the simulation context, clears the undo/redo history
 * and then reactivates the fitting session. No transitions are built, so activation is the last
 * thing this state does.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.States;
using CyveZo.Fuse2.UICommon.Interfaces;
using CyveZo.Fuse2.UndoRedoService.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.Simulation.States
{
	public class SimulationCompletedState : SimulationViewState
	{
		private ISystemStateService _SystemStateService;
		private IUndoRedoService _UndoRedoService;

		public SimulationCompletedState(
			ISimulationContext context, 
			ICyveZoLogger logger, 
			IRegionManager regionManager,
			ISystemStateService systemStateService,
			IUndoRedoService undoRedoService,
			IWebpageActionRequest webpageActionRequest)
			: base(context, logger, regionManager, systemStateService, webpageActionRequest)
		{
			_SystemStateService = systemStateService;
			_UndoRedoService = undoRedoService;
		}

		protected override SortedSet<Transition> BuildTransitions() => null;

		/// <summary>
		/// Unlike LegacySimulationState, this override does not call base.HandleStateActivation.
		/// Because the clear runs before ActivateFittingSession, the fitting session is reactivated
		/// with an empty undo/redo history.
		/// </summary>
		protected override async Task HandleStateActivation()
		{
			await Context.RequestTermination();
			_UndoRedoService.Clear();
			await SystemStateService.ActivateFittingSession();
		}

		protected override string ViewName() => "SimulationCompletedView";
	}
}
