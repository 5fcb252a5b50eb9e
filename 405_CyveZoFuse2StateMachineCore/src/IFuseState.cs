using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.StateMachineCore
{
    /// <summary>
    /// A state of a state machine, as its context drives it.
    /// </summary>
    public interface IFuseState : IDisposable
    {
        SortedSet<Transition> Transitions { get; }

        /// <summary>
        /// The transition that entered this state.
        /// </summary>
        Transition ActivatingTransition { get; set; }

        Task Initialize();

        Task Activate();

        Task Exit();

        Task ActionPerformed(ParameterCollection parameters);
    }
}
