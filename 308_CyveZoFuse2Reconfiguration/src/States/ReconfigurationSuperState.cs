/*
 * Super state at milestone 300 around the reconfigure step; activation runs the base logic and
 * performs the current active transition. Its targets are ReconfigureState, then
 * ReconfigurationFailedState when Context.Parameters has ReconfigurationFailed, then
 * PostReconfigurationSuperState. ReconfigureState and ReconfigurationFailedState both return here.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.Reconfiguration.States
{
	[Milestone(300)]
	public class ReconfigurationSuperState : FuseState<IReconfigurationContext>
    {
        public ReconfigurationSuperState(IReconfigurationContext context, ICyveZoLogger logger) 
			: base(context, logger)
        {}

        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1)
                {
                    Condition = Transition.Always,
                    State = typeof(ReconfigureState),
                    TrailLog = "Reconfigure"
                },
                new Transition(2)
                {
                    Condition = IsReconfigurationFailed,
                    State = typeof(ReconfigurationFailedState),
                    TrailLog = "Reconfiguration failed"
                },
                new Transition(3)
                {
                    Condition = Transition.Always,
                    State = typeof(PostReconfigurationSuperState),
                    TrailLog = "Continue after reconfiguration"

                }
            };
        }

		protected override async Task HandleStateActivation()
		{
			await base.HandleStateActivation().ConfigureAwait(false);
			await PerformCurrentActiveTransition().ConfigureAwait(false);
		}

		/// <summary>
		/// Only the presence of the key counts and the stored value is not read, so a
		/// ReconfigurationFailed entry of false would still report failure. ReconfigureViewModel
		/// adds the key only for a result other than Success.
		/// </summary>
		private bool IsReconfigurationFailed()
		{
			return Context.Parameters.Has("ReconfigurationFailed");
		}
    }
}
