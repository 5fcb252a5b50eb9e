/*
 * Thin entry point that lets callers start the receiver-connection-lost flow through
 * IReceiverConnectionLostInvoker. It forwards to the injected context's
 * InitiateReceiverConnectionLoss and returns that task.
 */
using System.Threading.Tasks;
using CyveZo.Fuse2.ContextClient;

namespace CyveZo.Fuse2.ReceiverConnectionLost;

public class ReceiverConnectionLostInvoker : IReceiverConnectionLostInvoker
{
    private IReceiverConnectionLostContext _ReceiverConnectionLostContext;

    public ReceiverConnectionLostInvoker(IReceiverConnectionLostContext receiverConnectionLostContex)
    {
        _ReceiverConnectionLostContext = receiverConnectionLostContex;
    }

    public Task BeginReceiverConnectionLost() => _ReceiverConnectionLostContext.InitiateReceiverConnectionLoss();
}
