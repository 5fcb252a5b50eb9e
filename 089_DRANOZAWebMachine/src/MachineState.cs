/*
 * Base class for states: the constructor fills Transitions through BuildTransitions, and each
 * action re-checks them in ascending order. The context switches to the first transition whose
 * conditions hold.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DRANOZA.Web.Machine;

public abstract class MachineState<TContext> : IMachineState<TContext> where TContext : BaseContext
{
    public TContext Context { get; internal set; }
    public SortedSet<StateTransition> Transitions { get; protected set; } = new();

    private StateTransition? _ActiveTransition;

    protected MachineState(TContext context)
    {
        Context = context;
        BuildTransitions();
    }

    public abstract void BuildTransitions();


    public virtual Task HandleActionPerformed()
    {
        return EvaluateTransitions();
    }

    public virtual Task Activate()
    {
        return Task.CompletedTask;
    }

    protected async Task EvaluateTransitions()
    {
        _ActiveTransition = null;

        foreach (var transition in Transitions)
        {
            var isAvailable = await IsAvailable(transition);

            if (isAvailable)
            {
                _ActiveTransition = transition;
                break;
            }
        }

        if (_ActiveTransition != null)
        {
            // A non-reentrant transition turns itself off once taken, so it cannot fire again from
            // this state instance, for example after the context swaps back to it.
            _ActiveTransition.IsActive = _ActiveTransition.IsReentrant;

            await Context.SetCurrentState(_ActiveTransition);
        }
    }

    internal static async Task<bool> IsAvailable(StateTransition transition)
    {
        // A transition is available only if IsActive and at least one condition is true; the sync
        // condition runs only if the async one is missing or false, and with neither set the
        // result is false.
        return transition.IsActive
            && (await (transition.AsyncCondition?.Invoke() ?? Task.FromResult(false)) || transition.Condition?.Invoke() == true);
    }
}
