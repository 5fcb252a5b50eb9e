/*
 * A system state that passes its context and logger to the base class and defines no transitions.
 */
using System.Collections.Generic;

using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.EllaTor.States
{
    public class PlayGroundState : SystemState
    {
        public PlayGroundState(ISystemContext context, ICyveZoLogger logger) : base(context, logger)
        {
            
        }
        protected override SortedSet<Transition> BuildTransitions()
        {
            // Null, rather than an empty SortedSet, is returned here.
            return null;
        }
    }
}
