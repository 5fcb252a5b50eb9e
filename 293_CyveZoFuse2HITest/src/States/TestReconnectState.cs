/*
 * View state that shows TestReconnectView. On activation it sets WarningRequired in the context
 * parameters before the base activation runs. Its single transition always leads to
 * TestSuperState.
 */
#nullable enable
using Prism.Regions;
using CyveZo.Fuse2.HITest.Views;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.States;
using CyveZo.Fuse3.Logging.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.HITest.States
{
    public class TestReconnectState : BaseViewState<IHITestContext>
    {
        public TestReconnectState(
            IHITestContext context, ICyveZoLogger logger, IRegionManager regionManager)
            : base(context, logger, regionManager)
        { }

        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1)
                {
                    Condition = Transition.Always,
                    State = typeof(TestSuperState),
                    TrailLog = $"Going to {nameof(TestSuperState)}",
                },
            };
        }

        protected override string ViewName() => nameof(TestReconnectView);

        protected override Task HandleStateActivation()
        {
            // This flag is what later lets LostConnectionSuperState route to
            // TestExitWithoutRestoreWarningState. It is added before base activation so it is in
            // place whatever that activation starts. A null Parameters collection skips it without
            // error.
            Context.Parameters?.Add(Constants.WarningRequired, value: true);
            return base.HandleStateActivation();
        }
    }
}
