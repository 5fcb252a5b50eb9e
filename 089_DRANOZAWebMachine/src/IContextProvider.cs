using System.Threading.Tasks;

namespace DRANOZA.Web.Machine;

/// <summary>
/// Provides access to a shared context.
/// </summary>
/// <typeparam name="TContext">The type of the context.</typeparam>
public interface IContextProvider<out TContext> where TContext : BaseContext
{
    /// <summary>
    /// Gets the context.
    /// </summary>
    TContext Context { get; }
}

/// <summary>
/// Represents a state in a stateful machine with a context.
/// </summary>
/// <typeparam name="TContext">The type of the context.</typeparam>
public interface IMachineState<out TContext> where TContext : BaseContext
{
    /// <summary>
    /// Gets the context.
    /// </summary>
    TContext Context { get; }

    /// <summary>
    /// Activates the state.
    /// </summary>
    Task Activate();

    /// <summary>
    /// Handles an action performed while in this state.
    /// </summary>
    Task HandleActionPerformed();
}
