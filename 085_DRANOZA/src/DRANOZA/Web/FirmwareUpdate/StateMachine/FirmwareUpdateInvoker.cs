using DRANOZA.Web.Interfaces;
using DRANOZA.Web.Machine;
using System;
using System.Threading.Tasks;

namespace DRANOZA.Web.FirmwareUpdate.StateMachine;

public class FirmwareUpdateInvoker : IFirmwareUpdateInvoker, IContextProvider<FirmwareUpdateContext>
{
    private readonly IServiceProvider _ServiceProvider;
    public FirmwareUpdateContext Context { get; private set; }

    public FirmwareUpdateInvoker(IServiceProvider serviceProvider)
    {
        _ServiceProvider = serviceProvider;
    }

    public Task BeginFirmwareUpdate()
    {
        if (Context != null)
            Context.Terminated -= ContextTerminated;
        Context = new FirmwareUpdateContext(_ServiceProvider);
        Context.Terminated += ContextTerminated;
        return Context.Begin();
    }

    private void ContextTerminated()
    {
        Context.Terminated -= ContextTerminated;
        Context = null;
    }
}
