using System.Threading.Tasks;

namespace CyveZo.Fuse2.StateMachineCore
{
    /// <summary>
    /// The context of a state machine: its parameters, its current state and the requests that move it.
    /// </summary>
    public interface IFuseContext
    {
        ParameterCollection Parameters { get; }

        IFuseState CurrentState { get; }

        IFuseState PreviousState { get; }

        Task TransitionToState(Transition transition);

        Task RaiseActionPerformed(ParameterCollection parameters);

        Task RequestTermination();
    }
}
