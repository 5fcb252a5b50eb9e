/*
 * Terminal state: BuildTransitions returns null, and activation runs the base logic and then calls
 * Context.RequestTermination.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.Reconfiguration.States
{
    public class ReconfigurationCompletedState : FuseState<IReconfigurationContext>
	{
        public ReconfigurationCompletedState(IReconfigurationContext context, ICyveZoLogger logger)
            : base(context, logger)
        {
        }

        protected override async Task HandleStateActivation()
        {
            // ConfigureAwait(false) lets the rest, RequestTermination included, continue without
            // the captured synchronization context.
            await base.HandleStateActivation().ConfigureAwait(false);
            await Context.RequestTermination();
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            return null;
        }
    }
}
