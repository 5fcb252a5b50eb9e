using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using NLog;
using CyveZo.Nibelung.Core;

namespace CyveZo.Nibelung.Communication
{
    /// <summary>
    /// Used with the associated communication methods to stop events being executed while the 
    /// reader thread is handling other events. The async methods released the sync threads before
    /// the events are able to be run, so those events can run while the reader thread is trying to
    /// read the next message and therefore the events get executed at the wrong time. The solution
    /// is to capture those events and execute them afterwards.
    /// </summary>
    internal sealed class EventThrottler : IEventThrottler
    {
        /// <summary>
        /// With throttling on, events are held by type and run in first-queued order once
        /// throttling is switched off.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// A blocked caller waits at most this long and then returns whether or not its event has
        /// run.
        /// </summary>
        private static readonly TimeSpan MaxInvokeEventWaitTime = TimeSpan.FromSeconds(120);
        private bool _throttleEvents;
        private int _eventIndex;
        private readonly object _eventLock;
        private readonly ConcurrentDictionary<string, ActionEvent> _events;

        public EventThrottler(bool throttleEvents)
        {
            _throttleEvents = throttleEvents;
            _eventLock = new object();
            _events = new ConcurrentDictionary<string, ActionEvent>();
            Logger.Debug("Starting Connection Event Throttler");
        }

        /// <summary>
        /// Determines if events are throttled. When throttling is switched off, all queued events
        /// are executed in the order they were queued.
        /// </summary>
        public bool ThrottleEvents
        {
            get { return _throttleEvents; }
            // Only a real change has any effect, so setting false while already off does not
            // flush.
            set
            {
                if (_throttleEvents != value)
                {
                    Logger.Debug(value ? "Enable Event Throttling" : "Disable Event Throttling");
                    lock (_eventLock)
                    {
                        _throttleEvents = value;
                    }
                    if (!_throttleEvents)
                    {
                        FlushEvents();
                    }
                }
            }
        }

        public void InvokeEvent(string eventType, Action eventAction, bool blockUntilExecuted)
        {
            if (eventAction == null) throw new ArgumentNullException(nameof(eventAction));
            if (!_throttleEvents)
            {
                Logger.Debug("Invoking event directly: {0}", eventType);
                eventAction.Invoke();
                return;
            }
            Logger.Debug("Throttling event: {0}", eventType);
            // Created only when the caller blocks; FlushEvents or Dispose sets it, then disposes
            // it.
            ManualResetEvent waitEvent = blockUntilExecuted ? new ManualResetEvent(false) : null;
            bool queued;
            lock (_eventLock)
            {
                // Keyed by event type, so a second event of the same type replaces the queued one
                // and keeps only the newer action, with a newer order number. A blocked caller
                // whose event is replaced is left waiting until the timeout.
                queued = _throttleEvents;
                if (queued)
                {
                    _events[eventType] = new ActionEvent(eventAction, waitEvent, _eventIndex++);
                }
            }
            if (!queued)
            {
                waitEvent?.Dispose();
                Logger.Debug("Invoking event directly: {0}", eventType);
                eventAction.Invoke();
                return;
            }
            if (blockUntilExecuted)
            {
                Logger.Debug("Block waiting for event to be released: {0}", eventType);
                // The return value is ignored, so a timeout and a normal release look the same to
                // the caller.
                try
                {
                    waitEvent.WaitOne(MaxInvokeEventWaitTime);
                }
                catch (ObjectDisposedException)
                {
                    // The handle is only disposed after it has been set.
                }
                Logger.Debug("Unblocking event: {0}", eventType);
            }
        }

        private void FlushEvents()
        {
            Logger.Debug("Flushing queued events");
            // Takes a snapshot and empties the queue under the lock, so events queued while this
            // loop runs are not lost or run twice.
            foreach (var kvp in GetEventListSafe().OrderBy(e => e.Value.Order))
            {
                try
                {
                    Logger.Debug("Flushing throttled event: {0}", kvp.Key);
                    kvp.Value.Action.Invoke();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Exception executing throttled event: {0}", kvp.Key);
                }
                // The waiter is set even if the action threw, and the handle is disposed after
                // that.
                kvp.Value.WaitEvent?.SafeSet();
                kvp.Value.Dispose();
            }
        }

        private System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, ActionEvent>> GetEventListSafe()
        {
            lock (_eventLock)
            {
                var events = _events.ToList();
                _events.Clear();
                return events;
            }
        }

        public void Dispose()
        {
            // Queued actions are dropped without running; only their waiters are released.
            foreach (var kvp in GetEventListSafe())
            {
                try
                {
                    kvp.Value.WaitEvent?.SafeSet();
                    kvp.Value.Dispose();
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }

        private sealed class ActionEvent : IDisposable
        {
            public Action Action { get; }
            public EventWaitHandle WaitEvent { get; }
            public int Order { get; }

            public ActionEvent(Action action, EventWaitHandle waitEvent, int order)
            {
                Action = action;
                WaitEvent = waitEvent;
                Order = order;
            }

            public void Dispose()
            {
                WaitEvent?.Dispose();
            }
        }
    }
}
