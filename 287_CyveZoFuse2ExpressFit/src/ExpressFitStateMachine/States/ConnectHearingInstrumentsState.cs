/*
 * Shows ConnectHearingInstrumentsView and then moves to ConnectionSuperState through one
 * transition marked Transition.Always.
 */
using System.Collections.Generic;
using Prism.Regions;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    public class ConnectHearingInstrumentsState : ExpressFitViewState
    {
        public ConnectHearingInstrumentsState(IExpressFitContext context, ICyveZoLogger logger, IRegionManager regionManager, ISyneNia navigation)
            : base(context, logger, regionManager, navigation)
        {
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            // This is the only transition and it has no trail text, so whatever the user does in
            // this view, the flow continues into ConnectionSuperState.
            var transitions = new SortedSet<Transition> {
                                                            new Transition(1)
                                                            {
                                                                Condition = Transition.Always,
                                                                State = typeof (ConnectionSuperState),
                                                            },
                                                        };
            return transitions;
        }

        /// <summary>
        /// The view name returned here selects what the base state displays.
        /// </summary>
        protected override string ViewName()
        {
            return "ConnectHearingInstrumentsView";
        }
    }
}
