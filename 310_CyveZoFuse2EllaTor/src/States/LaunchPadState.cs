/*
 * Marks a start from the launch pad without a patient: on activation it adds two true flags to the
 * shared context parameters, then performs its only transition, which always leads to shell
 * initialization.
 */
using System.Collections.Generic;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.EllaTor.States;
using System.Threading.Tasks;

public class LaunchPadState : SystemState
{
    public LaunchPadState(ISystemContext context, ICyveZoLogger logger)
        : base(context, logger)
    {
    }

    protected override SortedSet<Transition> BuildTransitions()
    {
        var id = 0;
        var transitions = new SortedSet<Transition>
        {
            new Transition(id++)
            {
                Condition = Transition.Always,
                State = typeof(ShellInitializationState),
                TrailLog = "Initializing Shell"
            }
        };

        return transitions;
    }

    protected override Task HandleStateActivation()
    {
        Context.Parameters.Add("StartFromLaunchPad", true);
        Context.Parameters.Add("IsNoPatientLaunch", true);
        // The flags are added before the transition runs, so the states that follow can read them.
        return PerformCurrentActiveTransition();
    }
}
