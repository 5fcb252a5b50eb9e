/*
 * Shows ConfirmationView and, on activation, removes any "Back" entry left in the shared context
 * parameters before the base activation runs. Its single transition always leads to
 * StartSuperState.
 */
namespace CyveZo.Fuse2.HITest.States
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using CyveZo.Fuse2.StatemachinePresentation.States;
    using Fuse2.StateMachineCore;
    using CyveZo.Fuse3.Logging.Interfaces;
    using Prism.Regions;

    public class ConfirmationState : BaseViewState<IHITestContext>
    {
        #region Constructors

        public ConfirmationState(IHITestContext context, ICyveZoLogger logger, IRegionManager regionManager) : base(context, logger, regionManager)
        {
        }
        #endregion

        #region Protected Methods
        protected override SortedSet<Transition> BuildTransitions()
        {
            SortedSet<Transition> transitions = new SortedSet<Transition>();

            transitions.Add(new Transition() { Condition = Transition.Always, State = typeof(StartSuperState), TrailLog = "Going to DeviceTest StartSuperState" });

            return transitions;
        }

        protected override string ViewName()
        {
            return "ConfirmationView";
        }

        protected override Task HandleStateActivation()
        {
            // The null check comes first because the parameters may be absent; removing the flag
            // here means later reads of the same shared parameters, in this or the following
            // state, no longer find an earlier Back request.
            if (Context.Parameters != null && Context.Parameters.Has("Back"))
            {
                Context.Parameters.Remove("Back");
            }

            return base.HandleStateActivation();
        }
        #endregion
    }
}
