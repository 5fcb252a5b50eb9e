/*
 * Shows the test device view and ends or backs out of the flow after an external action. On
 * activation any Back entry is removed from the context parameters, so only a Back set afterwards
 * counts. When an action arrives without Back the flow is terminated. With Back, the
 * HITestTestDevice navigation item is disabled and deselected before the context goes back. The
 * one transition leads to TestSuperState.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.States;
using Prism.Regions;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;

namespace CyveZo.Fuse2.HITest.States
{
    public class TestDeviceState : BaseViewState<IHITestContext>
    {
        private readonly IFittingAPITestDeviceHandler _TestDeviceHandler;
        private readonly ISystemStateService _SystemStateService;
        private readonly ISyneNia _Navigation;

        public TestDeviceState(IHITestContext context, ICyveZoLogger logger, IRegionManager regionManager, IFittingAPITestDeviceHandler testDeviceHandler, ISystemStateService systemStateService, ISyneNia navigation)
            : base(context, logger, regionManager)
        {
            _TestDeviceHandler = testDeviceHandler;
            _SystemStateService = systemStateService;
            _Navigation = navigation;
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1)
                {
                    Condition = Transition.Always,
                    State = typeof(TestSuperState),
                    TrailLog = "Going to TestSuperState"
                }
            };
        }

        protected override string ViewName()
        {
            return "TestDeviceView";
        }

        protected override Task HandleStateActivation()
        {
            // With null parameters the conditional call yields null, the coalescing gives false,
            // and nothing is removed.
            if (Context.Parameters?.HasValue("Back") ?? false)
            {
                Context.Parameters.Remove("Back");
            }

            return base.HandleStateActivation();
        }

        protected override async Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            // The action's own parameters are not consulted; the decision rests only on the
            // context parameters.
            if (!IsBackRequested())
            {
                await Context.RequestTermination();
            }
            else
            {
                var navigationItem = _Navigation.GetNavigationItem("HITestTestDevice");

                // A missing navigation item is skipped, so going back still happens.
                if (navigationItem != null)
                {
                    navigationItem.IsEnabled = false;
                    navigationItem.IsSelected = false;
                }

                // Nothing runs after this await, so not resuming on the captured context has no
                // effect within this method.
                await Context.GoBack().ConfigureAwait(false);
            }
        }

        private bool IsBackRequested()
        {
            return Context.Parameters?.HasValue("Back") ?? false;
        }
    }
}
