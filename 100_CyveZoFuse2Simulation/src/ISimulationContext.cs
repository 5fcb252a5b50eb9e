/*
 * Extends IFuseContext with disposal, an asynchronous start from a parameter collection, and the
 * start of a fitting-type change flagged by menu origin.
 */
using System;
using System.Threading.Tasks;
using CyveZo.Fuse2.StateMachineCore;

namespace CyveZo.Fuse2.Simulation
{
    public interface ISimulationContext : IFuseContext, IDisposable
    {
        Task InitiateSimulation(ParameterCollection parameters);
        Task BeginChangeFittingType(bool isRequestedFromMenu);
    }
}
