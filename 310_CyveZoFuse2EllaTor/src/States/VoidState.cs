/*
 * State whose transition builder returns null and whose activation runs the base activation, then
 * removes the IsFirstFitNavigationDone entry from the shared context parameters.
 */
using System;
using System.Collections.Generic;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.EllaTor.States;

public class VoidState : SystemState
{
    public VoidState(ISystemContext context, ICyveZoLogger logger) : base(context, logger)
    {
    }

    protected override SortedSet<Transition> BuildTransitions()
    {
        return null;
    }

    protected override async System.Threading.Tasks.Task HandleStateActivation()
    {
        // Context must implement IFuseContext, or the cast throws InvalidCastException.
        await base.HandleStateActivation();
        ((IFuseContext)Context).Parameters.Remove("IsFirstFitNavigationDone");
    }
}
