using System;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;

namespace CyveZo.Fuse2.UICommon.PubSubEvents;
/// <summary>
/// Represents a contract for relaying domain events from the Fitting Framework API to the UX event bus.
/// </summary>
public interface IDomainEventRelay : IDisposable
{
    /// <summary>
    /// Gets a value indicating whether the relay has been initialized and is ready to forward events.
    /// </summary>
    bool IsInitialized { get; }

    /// <summary>
    /// Initializes the relay by subscribing to events on the provided <see cref="IFittingAPIDomainEventHandler"/>.
    /// </summary>
    /// <param name="domainEventHandler">The domain event handler whose events are relayed.</param>
    void Initialize(IFittingAPIDomainEventHandler domainEventHandler);
}
