/*
 * Context for the connection-loss state machine, disposable, with one asynchronous start method.
 */
using CyveZo.Fuse2.StateMachineCore;
using System;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Connection.ConnectLostStateMachine;

public interface IConnectionLostContext : IFuseContext, IDisposable
{
    Task InitiateConnectionLoss();
}
