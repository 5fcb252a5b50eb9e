/*
 * Shows the firmware mismatch view as an end point with no transitions. After the base has handled
 * an external action, whether back or forward, it asks the context to terminate.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism;
using Prism.Regions;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    public class FirmwareUpdateMismatchState : ExpressFitViewState
    {
        public FirmwareUpdateMismatchState(IExpressFitContext context, ICyveZoLogger logger, IRegionManager regionManager, ISyneNia navigation)
            : base(context, logger, regionManager, navigation)
        { }

        protected override SortedSet<Transition> BuildTransitions() => null;
        protected override string ViewName() => "FirmwareUpdateMismatchView";

        protected override async Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            await base.OnExternalActionPerformed(parameters).ConfigureAwait(false);
            // Termination is requested only once the base handling has finished, and it happens on
            // both paths.
            await Context.RequestTermination();
        }        
    }
}
