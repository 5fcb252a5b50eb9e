/*
 * Super state entered on a lost connection. It does no work of its own: on activation it only asks
 * the base class to perform its active transition. It offers two targets: LostConnectionState
 * under an Always condition, and TestExitWithoutRestoreWarningState when the context parameters
 * hold the WarningRequired key. TestReconnectState adds that key and
 * TestExitWithoutRestoreWarningState removes it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.HITest.States
{
    [Milestone(600)]
    public class LostConnectionSuperState : FuseState<IHITestContext>
    {
        private IFittingAPIConnectionHandler _ConnectionHandler;
        private IFittingAPISessionPropertiesHandler _SessionHandler;
        private IFittingAPIConnectionValidation _ConnectionValidator;

        public LostConnectionSuperState(IHITestContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPISessionPropertiesHandler sessionHandler, IFittingAPIConnectionValidation connectionValidator)
           : base(context, logger)
        {
            _ConnectionHandler = connectionHandler;
            _SessionHandler = sessionHandler;
            _ConnectionValidator = connectionValidator;
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1)
                {
                    Condition = Transition.Always,
                    State = typeof(LostConnectionState),
                    TrailLog = $"Going to {nameof(LostConnectionState)}",
                },
                new Transition(2)
                {
                    Condition = ShouldWarn,
                    State = typeof(TestExitWithoutRestoreWarningState),
                    TrailLog = $"Going to {nameof(TestExitWithoutRestoreWarningState)}",
                }
            };
        }

        protected override Task HandleStateActivation()
        {
            return base.PerformCurrentActiveTransition();
        }

        /// <summary>
        /// Checks only that the key is present, not its value. TestReconnectState stores true under
        /// it, and the warning state removes it when the user accepts and exits.
        /// </summary>
        private bool ShouldWarn()
        {
            return Context.Parameters.Has(Constants.WarningRequired);
        }
    }
}
