using System;

namespace CyveZo.Nibelung.Communication
{
    /// <summary>
    /// An interface that allows event throttling.
    /// Event throttling can be used when the remote host write characteristics.
    /// Event throttling allows to update the attribute database without
    /// notifying layers about a changed attribute database.
    /// </summary>
    public interface IEventThrottler : IDisposable
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="IEventThrottler"/> is throttling events.
        /// </summary>
        /// <value>
        ///   <c>true</c> if throttling events; otherwise, <c>false</c>.
        /// </value>
        bool ThrottleEvents { get; set; }

        /// <summary>
        /// Invokes the event. The event may be throttled if ThrottleEvents are set to true.
        /// </summary>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="eventAction">The event action.</param>
        /// <param name="blockUntilExecuted">if set to <c>true</c> [block until executed].</param>
        void InvokeEvent(string eventType, Action eventAction, bool blockUntilExecuted);
    }
}
