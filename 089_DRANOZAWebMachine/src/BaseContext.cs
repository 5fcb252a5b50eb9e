/*
 * Holds a state machine's shared data: named parameters and the current, previous and initial
 * state instances. Subclasses start the machine through Begin, and states move it on through
 * SetCurrentState. RaiseActionPerformed merges incoming parameters, then lets the current state
 * evaluate its transitions.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DRANOZA.Web.Machine;

public abstract class BaseContext(IServiceProvider serviceProvider)
{
    public List<StateParameter> Parameters { get; } = new();
    protected IServiceProvider ServiceProvider { get; private set; } = serviceProvider;
    public IMachineState<BaseContext>? CurrentState { get; protected set; }
    public IMachineState<BaseContext>? InitialState { get; protected set; }
    public IMachineState<BaseContext>? PreviousState { get; protected set; }

    protected internal Task SetCurrentState(StateTransition transition)
    {
        // Going back to the previous state's type swaps the two instances instead of resolving a
        // new one, so the earlier instance keeps its transitions' IsActive flags.
        if (transition.State == PreviousState?.GetType())
        {
            // Reentrance, so switch states
            (CurrentState, PreviousState) = (PreviousState, CurrentState);
        }
        else
        {
            // Next State
            var newState = ServiceProvider.ResolveState(transition.State, this);

            // Only the first transition finds both slots empty, and that state is also kept as
            // InitialState.
            if (PreviousState == null && CurrentState == null)
            {
                // Initializing the states
                InitialState = CurrentState = newState;
            }
            else
            {
                // Next state
                PreviousState = CurrentState;
                CurrentState = newState;
            }
        }

        return CurrentState.Activate();
    }

    public Task RaiseActionPerformed(List<StateParameter>? parameters = null)
    {
        MergeParameters(parameters);

        return CurrentState?.HandleActionPerformed() ?? Task.CompletedTask;
    }

    private void MergeParameters(List<StateParameter>? parameters)
    {
        if (parameters == null)
            return;

        foreach (var parameter in parameters)
        {
            // Parameters match by name: merging [a=2, b=3] into [a=1] gives [a=2, b=3], with a
            // keeping its position.
            var searchResult = Parameters.FindIndex(p => p.Name == parameter.Name);

            if (searchResult >= 0)
                Parameters[searchResult] = parameter;
            else
                Parameters.Add(parameter);
        }
    }

    public virtual Task Terminate()
    {
        Terminated?.Invoke();
        return Task.CompletedTask;
    }

    public event Action? Terminated;
    public abstract Task Begin();
}
