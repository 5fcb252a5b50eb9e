/*
 * Shows BinauralMismatchView, and on a "Try Again" sends the flow back to
 * InitiateExpressFitSuperState.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Regions;
using CyveZo.Fuse2.ExpressFit.Common;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    public class BinauralMismatchState : ExpressFitViewState
    {
        public BinauralMismatchState(IExpressFitContext context, ICyveZoLogger logger, IRegionManager regionManager, ISyneNia navigation)
            : base(context, logger, regionManager, navigation)
        {
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            // The only transition, marked Transition.Always, so a retry restarts from the
            // express-fit initiation super state.
            var transitions = new SortedSet<Transition> {
                                                            new Transition(1)
                                                            {
                                                                Condition = Transition.Always,
                                                                State = typeof (InitiateExpressFitSuperState),
                                                                TrailLog = "Try Again requested"
                                                            },
                                                        };
            return transitions;
        }

        protected override string ViewName()
        {
            return "BinauralMismatchView";
        }

        /// <summary>
        /// LeftProduct and RightProduct are removed from the shared context parameters before the
        /// base handles the action. That way the restart through InitiateExpressFitSuperState does
        /// not find the product entries from the mismatched attempt; removal happens on every
        /// external action, whatever the parameters.
        /// </summary>
        protected override Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            Context.Parameters.RemoveThese(ExpressFitParameter.LeftProduct, ExpressFitParameter.RightProduct);
            return base.OnExternalActionPerformed(parameters);
        }
    }
}
