/*
 * Super state at milestone 400 that follows ReconfigurationSuperState and that DFSCalibrationState
 * returns to. Activation runs the base logic and then immediately performs the current active
 * transition. Its two transitions, to DFSCalibrationState and to ReconfigurationCompletedState,
 * both use Transition.Always and differ only in their numbers, 1 and 2, and in their trail logs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.Reconfiguration.States
{
    [Milestone(400)]
    public class PostReconfigurationSuperState : FuseState<IReconfigurationContext>
	{
		#region Private Fields

		private IFittingAPIConnectionValidation _ConnectionValidator;
		private IFittingAPISatisfyHandler _SatisfyHandler;
		private IFittingAPISessionPropertiesHandler _SessionHandler;

		#endregion

		#region Constructors & Destructors

		public PostReconfigurationSuperState(
			IReconfigurationContext context,
			ICyveZoLogger logger,
			IFittingAPIConnectionValidation connectionValidator,
			IFittingAPISatisfyHandler satisfyHandler,
			IFittingAPISessionPropertiesHandler sessionHandler)
			: base(context, logger)
		{
			this._ConnectionValidator = connectionValidator;
			_SatisfyHandler = satisfyHandler;
			_SessionHandler = sessionHandler;
		}

		#endregion

		#region Type Methods

		/// <summary>
		/// Both conditions are Transition.Always, so nothing in this class tells the DFS
		/// calibration path from completion apart except the transition numbers given to the
		/// SortedSet.
		/// </summary>
		protected override SortedSet<Transition> BuildTransitions()
		{
			return new SortedSet<Transition>
				   {
					   new Transition(1)
					   {
						   Condition = Transition.Always,
						   State = typeof(DFSCalibrationState),
						   TrailLog = "Prompt for DFS calibration"
					   },
					   new Transition(2)
					   {
						   Condition = Transition.Always,
						   State = typeof(ReconfigurationCompletedState),
						   TrailLog = "Reconfiguration Completed"
					   },
				   };
		}

		protected override async Task HandleStateActivation()
		{
			await base.HandleStateActivation();
			await base.PerformCurrentActiveTransition();
		}

		#endregion
	}
}
