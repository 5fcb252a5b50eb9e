/*
 * Chooses where to load a patient from. The DefaultHostProvider preference selects either a
 * standalone state or a Noah state, and an unconditional launch-pad transition follows as the
 * route for a canceled or failed load. On activation the state clears the no-patient flag and then
 * performs its transition.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.EllaTor.States
{
    public class PatientDatabaseSelectionState : SystemState
    {
        private readonly IConfigMan _ConfigMan;

        public PatientDatabaseSelectionState(ISystemContext context, IConfigMan configMan, ICyveZoLogger logger) : base(context,logger)
        {
            _ConfigMan = configMan;
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            int index = 0;

            // The value is compared case-insensitively with standalone, sa and 1. Any other value,
            // including null, selects the Noah path.
            var hostProvider = _ConfigMan.GetApplicationPreference("DefaultHostProvider");
            if (hostProvider != null)
            {
                if (hostProvider.Equals("standalone", StringComparison.OrdinalIgnoreCase)
                    || hostProvider.Equals("sa", StringComparison.OrdinalIgnoreCase)
                    || hostProvider.Equals("1", StringComparison.OrdinalIgnoreCase))
                {
                    // Passing index by ref lets each helper take the current value and advance it,
                    // so the first transition gets 0 and the launch-pad transition gets 1.
                    return new SortedSet<Transition>()
                    {
                        GetStandAloneTransition(ref index),
                        GetInitializtionTransition(ref index)
                    };
                }
            }

            return new SortedSet<Transition>
            {
                GetNoahTransition(ref index),
                GetInitializtionTransition(ref index)
            };
        }

        private Transition GetStandAloneTransition(ref int index)
        {
            return new Transition(index++)
            {
                Condition = Transition.Always, State = typeof(StandAloneState),
                TrailLog = "Load patient from StandAlone"
            };
        }

        private Transition GetNoahTransition(ref int index)
        {
            return new Transition(index++)
            {
                Condition = Transition.Always, State = typeof(NoahState),
                TrailLog = "Load patient from Noah", ShouldReEvaluationCondition = false
            };
        }

        private Transition GetInitializtionTransition(ref int index)
        {
            return new Transition(index++)
                {
                    Condition = Transition.Always, State = typeof(LaunchPadNoPatientState),
                    TrailLog = "Load patient canceled or failed"
                };
        }

        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);

            // The indexer can return null here. When the parameter exists it is set to false, so
            // ShouldLoadPatient in InitializationState treats the launch as one with a patient.
            var dataLoadState = Context.Parameters["IsNoPatientLaunch"];
            if (dataLoadState != null)
                dataLoadState.Value = false;
            
            await this.PerformCurrentActiveTransition();
        }
    }
}
