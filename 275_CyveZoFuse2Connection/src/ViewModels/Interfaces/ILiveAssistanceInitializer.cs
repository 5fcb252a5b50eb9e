using CyveZo.Fuse2.StateMachineCore;
using System;

namespace CyveZo.Fuse2.Connection.ViewModels.Interfaces;

/// <summary>
/// Interface for initializing live assistance from a state machine context
/// </summary>
public interface ILiveAssistanceInitializer : IDisposable
{
    /// <summary>
    /// Accepts the general IFuseContext rather than IConnectionContext.
    /// </summary>
    void Initialize(IFuseContext context);
}
