/*
 * First super state of the HI test flow. Initialize brings the session properties in line with the
 * device, then records the connected side, and the simulated side too when one side is simulated,
 * as context parameters. Only after that does it run the base initialization. On activation it
 * performs the current active transition. Both transitions are unconditional, and order 1 goes to
 * ConfirmationState before order 2 goes to TestSuperState.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.HITest.Common;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;

namespace CyveZo.Fuse2.HITest.States
{
    [Milestone(300)]
    public class StartSuperState : FuseState<IHITestContext>
    {
        private IFittingAPISessionPropertiesHandler _SessionProperties;

        public StartSuperState(IHITestContext context, ICyveZoLogger logger, IFittingAPISessionPropertiesHandler sessionProperties) : base(context, logger)
        {
            _SessionProperties = sessionProperties;
        }

        public override async Task Initialize()
        {
            // Awaited first, so that the side queries below read values already synchronized with
            // the device.
            await _SessionProperties.SynchronizeWithDevice();
            
            var connectedSide = _SessionProperties.GetConnectedSide();
            Context.Parameters.Add(HITestParameters.ConnectedSide, connectedSide);
            
            // SimulatedSide is stored only in the one-connected, one-simulated case; otherwise the
            // parameter is absent, not null.
            if(_SessionProperties.IsOneSideConnectedOneSideSimulated())
            {
                Context.Parameters.Add(HITestParameters.SimulatedSide, _SessionProperties.GetSimulatedSide());
            }
            await base.Initialize();
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            var transitions = new SortedSet<Transition>();
            // Both transitions use Transition.Always, so their order numbers 1 and 2 alone decide
            // which one comes first.
            transitions.Add(new Transition(1)
            {
                Condition = Transition.Always,
                State = typeof(ConfirmationState),
                TrailLog = "Going to TestDevice ConfirmationState"
            });
            transitions.Add(new Transition(2)
            {
                Condition = Transition.Always,
                State = typeof(TestSuperState),
                TrailLog = "Going to TestDevice TestSuperState"
            });

            return transitions;
        }

        protected override Task HandleStateActivation()
        {
            return base.PerformCurrentActiveTransition();
        }
    }
}
