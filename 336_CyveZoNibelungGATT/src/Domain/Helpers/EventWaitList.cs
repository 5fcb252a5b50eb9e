using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyveZo.Nibelung.Core;

namespace CyveZo.Nibelung.GATT.Domain.Helpers
{
    /// <summary>
    /// Broadcasts one event argument to every thread currently waiting; a signal with no waiters is
    /// dropped.
    /// </summary>
    internal sealed class EventWaitList<T> : IDisposable where T : class
    {
        private class SafeCommandWaitEvent<U> : IDisposable
            where U : class
        {
            #region Fields

            private U _eventArgs;
            private readonly ManualResetEventSlim _waitEvent;

            #endregion

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="SafeCommandWaitEvent{U}" /> class.
            /// </summary>
            public SafeCommandWaitEvent()
            {
                _waitEvent = new ManualResetEventSlim();
            }

            #endregion

            #region Methods

            /// <summary>
            /// Waits for event to occur with timeout and reports back argument.
            /// </summary>
            /// <param name="timeout">The timeout.</param>
            /// <param name="cancellationToken">The cancellation token.</param>
            /// <returns>The signalled argument, or null if none was received.</returns>
            public U WaitGet(TimeSpan timeout, CancellationToken cancellationToken)
            {
                try
                {
                    // A timeout returns false and leaves the argument null, so timeout,
                    // cancellation and disposal all come back as null.
                    _waitEvent.Wait(timeout, cancellationToken);
                    
                    return _eventArgs;
                }
                catch (OperationCanceledException)
                {
                    return null;
                }
                catch (ObjectDisposedException)
                {
                    return null;
                }
            }

            /// <summary>
            /// Signals this instance.
            /// </summary>
            public void Signal(U args)
            {
                // Only the first non-null argument is kept; later signals to the same waiter are
                // ignored.
                if (_eventArgs == null)
                {
                    _eventArgs = args;
                    _waitEvent.SafeSet();
                }
            }

            /// <summary>
            /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
            /// </summary>
            public void Dispose()
            {
                _waitEvent.Dispose();
            }

            #endregion
        }

        #region Fields

        private readonly List<SafeCommandWaitEvent<T>> _eventList;
        private readonly object _listLock;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EventWaitList{T}" /> class.
        /// </summary>
        public EventWaitList()
        {
            _eventList = new List<SafeCommandWaitEvent<T>>();
            _listLock = new object();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Signals all waiting ServerCommand events..
        /// </summary>
        public void SignalWaitingServerCommandEvents(T args)
        {
            List<SafeCommandWaitEvent<T>> list;
            lock (_listLock)
            {
                if (_eventList.Count == 0)
                {
                    return;
                }

                // Create a copy of the list for the loop, so indexing errors does not occur in the 
                // event list when we signal (an exception will occur).
                list = _eventList.ToList();
            }

            // Signalled outside the lock so waiters can remove themselves meanwhile; a waiter
            // registered after the copy misses this signal.
            foreach (var ev in list)
            {
                ev.Signal(args);
            }
        }

        /// <summary>
        /// Waits for a server event to occur.
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Returns the event argument, if the timeout didn't occur, null otherwise</returns>
        public T WaitForServerEvent(TimeSpan timeout, CancellationToken cancellationToken)
        {
            using (var ev = new SafeCommandWaitEvent<T>())
            {
                // Registered before waiting, and the manual-reset event stays set once signalled,
                // so a signal arriving between registration and Wait is not lost.
                lock (_listLock)
                {
                    // Add to list, so we are able to signal it when event occures
                    _eventList.Add(ev);
                }

                try
                {
                    return ev.WaitGet(timeout, cancellationToken);
                }
                finally
                {
                    // Removed in finally, before the using disposes the event, so the list holds
                    // no disposed entry after return.
                    lock (_listLock)
                    {
                        // Remove when done
                        _eventList.Remove(ev);
                    }
                }
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // A wait begun after this throws ObjectDisposedException, which WaitGet turns into
            // null.
            foreach (var waitEvent in _eventList)
            {
                waitEvent.Dispose();
            }

            _eventList.Clear();
        }

        #endregion

    }
}
