/*
 * The terminal express fit state. It has no transitions. On activation it clears the session's
 * auto-fit flag, runs the base activation, and then asks the context to terminate the flow.
 */
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    [Milestone(0)]
    public class ExpressFitCompletedState : FuseState<IExpressFitContext>
    {
        private IFittingAPISessionPropertiesHandler _SessionHandler;

        public ExpressFitCompletedState(IExpressFitContext context, ICyveZoLogger logger,IFittingAPISessionPropertiesHandler sessionHandler):base(context,logger)
        {
            _SessionHandler= sessionHandler;
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            // A null set means there are no outgoing transitions, so the flow can only end through
            // the termination requested on activation.
            return null;
        }

        protected override async Task HandleStateActivation()
        {
            // Cleared first, so the session is already out of auto-fit before the base activation
            // and the termination request run.
            _SessionHandler.IsInAutoFit = false;
            await base.HandleStateActivation().ConfigureAwait(false);
            await Context.RequestTermination();
        }
    }
}
