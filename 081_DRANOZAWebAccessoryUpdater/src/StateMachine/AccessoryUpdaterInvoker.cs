using DRANOZA.Web.Invokers;
using DRANOZA.Web.Machine;
using System;
using System.Threading.Tasks;

namespace DRANOZA.Web.AccessoryUpdater.StateMachine;

public class AccessoryUpdaterInvoker : IAccessoryUpdaterInvoker, IContextProvider<AccessoryUpdaterContext>
{
    private readonly IServiceProvider _ServiceProvider;
    public AccessoryUpdaterContext Context { get; private set; }

    public AccessoryUpdaterInvoker(IServiceProvider serviceProvider)
    {
        _ServiceProvider = serviceProvider;
    }

    /// <summary>
    /// Each call replaces Context with a new one; the earlier context's Terminated handler is
    /// detached from it first.
    /// </summary>
    public Task BeginAccessoryUpdater()
    {
        if (Context != null)
            Context.Terminated -= ContextTerminated;
        Context = new AccessoryUpdaterContext(_ServiceProvider);
        Context.Terminated += ContextTerminated;
        return Context.Begin();
    }

    /// <summary>
    /// Detaches before clearing, so a terminated context no longer holds a reference back to this
    /// invoker.
    /// </summary>
    private void ContextTerminated()
    {
        Context.Terminated -= ContextTerminated;
        Context = null;
    }
}
