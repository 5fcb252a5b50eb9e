/*
 * Context for the connection-lost states: a disposable Fuse context with one asynchronous method.
 */
using CyveZo.Fuse2.StateMachineCore;
using System;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.ReceiverConnectionLost
{
    public interface IReceiverConnectionLostContext : IFuseContext, IDisposable
    {
        Task InitiateReceiverConnectionLoss();
    }
}
