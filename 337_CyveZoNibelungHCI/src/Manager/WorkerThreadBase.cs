/*
 * Base for classes that run WorkerMethod on a dedicated background thread, with start, stop and
 * restart handling. StartThread and StopThread share one lock with the thread itself and return
 * WaitEvents that are set once the thread has started or has finished. Stopping goes through an
 * internal token source linked with an optional outside token, and WorkerMethod receives the
 * linked token. When WorkerMethod throws, OnWorkerMethodException, or DefaultRestartOnException if
 * no handler is set, decides whether it runs again with restartedFromException true. Dispose stops
 * the thread and waits up to DisposeTimeout.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.ExceptionServices;
using System.Threading;
using JetBrains.Annotations;
using NLog;
using CyveZo.Nibelung.Core;
using Thread = System.Threading.Thread;

namespace CyveZo.Nibelung.HCI.Manager
{
    internal abstract class WorkerThreadBase : IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public delegate bool ExceptionHandler(Exception ex);

        [PublicAPI]
        protected TimeSpan DefaultTimeout { [ExcludeFromCodeCoverage]get; [ExcludeFromCodeCoverage]set; }
        [PublicAPI]
        protected TimeSpan DisposeTimeout { set; get; }
        [PublicAPI]
        protected bool DefaultRestartOnException { set; get; }

        /// <summary>
        /// Longest time the exiting thread waits for the lock before it gives up on clearing its
        /// state.
        /// </summary>
        private static readonly TimeSpan MaxClosedownWaitTime = TimeSpan.FromSeconds(5);

        #region WaitEvent class 

        /// <summary>
        /// Wraps a ManualResetEventSlim so that after Dispose it reads as signalled: Wait returns
        /// true at once, IsSet is true and Set does nothing.
        /// </summary>
        [PublicAPI]
        public class WaitEvent : IDisposable
        {
            private readonly ManualResetEventSlim _resetEvent;

            /// <summary>Constructor</summary>
            public WaitEvent(bool initialState)
            {
                _resetEvent = new ManualResetEventSlim(initialState);
            }

            /// <summary>Constructor</summary>
            public WaitEvent()
            {
                _resetEvent = new ManualResetEventSlim(false);
            }

            /// <summary>Wait for the event to be set</summary>
            public bool Wait(TimeSpan timeout)
            {
                if (_disposed)
                {
                    return true;
                }
                return _resetEvent.SafeWait(timeout);
            }

            /// <summary>Sets the event</summary>
            public void Set()
            {
                if (!_disposed)
                {
                    _resetEvent.SafeSet();
                }
            }

            /// <summary>Has the event been set?</summary>
            [ExcludeFromCodeCoverage]
            // ReSharper disable once ConvertToAutoProperty
            public bool IsSet
            {
                get { return _disposed || _resetEvent.IsSet; }
            }

            /// <summary>
            /// Dispose the Underlying ManualResetEventSlim
            /// </summary>
            public void Dispose()
            {
                if (!_disposed)
                {
                    _disposed = true;
                    _resetEvent.Dispose();
                }
            }

            private bool _disposed;
        }

        #endregion

        private readonly object _workerLock = new object();

        protected WorkerThreadBase()
        {
            CancellationToken = CancellationToken.None;

            // -1 ms means an infinite timeout, so the parameterless start and stop waits block
            // until the event is set.
            DefaultTimeout = TimeSpan.FromMilliseconds(-1); 
            DisposeTimeout = TimeSpan.FromSeconds(1);

            DefaultRestartOnException = false;

            // Name of the derived type, used only in log lines.
            _concreteName = GetType().Name;
        }

        [PublicAPI]
        public bool IsRunning { private set; get; }

        /// <summary>
        /// Outside token honoured by the next StartThread; it is reset to None when the thread
        /// ends, so it has to be set again before each start.
        /// </summary>
        [PublicAPI]
        public CancellationToken CancellationToken { set; [PublicAPI]get; }

        /// <summary>
        /// Returns true to run WorkerMethod again after an exception and false to end the thread;
        /// when set, it takes the place of DefaultRestartOnException.
        /// </summary>
        [PublicAPI]
        public ExceptionHandler OnWorkerMethodException { set; get; }

        protected abstract void WorkerMethod(CancellationToken cancellationToken, bool restartedFromException);

        private CancellationTokenSource _cts;
        private WaitEvent _stoppedEvent;
        private readonly String _concreteName;
        private WaitEvent _startedEvent;
        private bool _disposed;

        [PublicAPI]
        public WaitEvent StartThread()
        {
            lock (_workerLock)
            {
                if (IsRunning)
                {
                    // A second start while running creates no thread; the caller gets a new event
                    // that is already set.
                    return new WaitEvent(true);
                }

                if (_startedEvent != null)
                {
                    // The previous run's start event is disposed here, so a caller still holding
                    // it sees it as set.
                    _startedEvent.Dispose();
                }

                _cts = new CancellationTokenSource();

                // Cancelling the outside token cancels the internal source through this callback.
                if (CancellationToken != CancellationToken.None)
                {
                    CancellationToken.Register(() =>
                    {
                        Logger.Debug("Cancellation callback called for {0}", _concreteName);
                        try
                        {
                            _cts?.SafeCancel();
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex, "Exception in shutdown: {0} ({1})", _concreteName, ex.Message);
                        }
                    });
                }

                _startedEvent = new WaitEvent(false);
                // A background thread, so it does not keep the process alive when the process
                // exits.
                var thread = new Thread(ThreadMethod) { IsBackground = true };
                _stoppedEvent = new WaitEvent();
                // Set before Start so that a StopThread right after this call already finds the
                // thread running.
                IsRunning = true;
                thread.Start();
            
                return _startedEvent;
            }
        }

        /// <summary>
        /// Wait indefinitely for thread to start
        /// </summary>
        [PublicAPI]
        public void StartThreadWait()
        {
            StartThreadWait(DefaultTimeout);
        }
        
        [PublicAPI]
        public bool StartThreadWait(TimeSpan timeout)
        {
            // -1 ms is the only negative value allowed; the cast truncates, so -1.5 ms becomes -1
            // and passes, while -2 ms throws.
            if ((long)timeout.TotalMilliseconds < -1)
            {
                throw new ArgumentOutOfRangeException("timeout");
            }

            // The start event is disposed when the wait ends, and since disposed events read as
            // set, later checks on it report true.
            using (var startEvent = StartThread())
            {
                return startEvent.Wait(timeout);
            }
        }

        [PublicAPI]
        public WaitEvent StopThread()
        {
            lock (_workerLock)
            {
                // When not running, an existing stopped event is reused only if it is already set;
                // otherwise a fresh set event is returned.
                if (!IsRunning)
                {
                    Logger.Debug("WorkerThreadBase early exit: {0}", _concreteName);
                    if (_stoppedEvent != null && _stoppedEvent.IsSet)
                    {
                        return _stoppedEvent;
                    }
                    else
                    {
                        return new WaitEvent(true);
                    }
                }
                Logger.Debug("WorkerThreadBase signalling cts: {0}", _concreteName);
                try
                {
                    _cts?.SafeCancel();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Cancellation exception");
                }
            
                // ThreadMethod sets this event in its finally block once WorkerMethod has returned
                // for good.
                return _stoppedEvent;
            }
        }

        [PublicAPI]
        public void StopThreadWait()
        {
            StopThreadWait(DefaultTimeout);
        }

        [PublicAPI]
        public bool StopThreadWait(TimeSpan timeout)
        {
            if ((long)timeout.TotalMilliseconds < -1)
            {
                throw new ArgumentOutOfRangeException("timeout");
            }

            // Nothing to stop, so it reports success without waiting.
            if (!IsRunning)
            {
                return true;
            }

            using (var stoppedEvent = StopThread())
            {
                return stoppedEvent.Wait(timeout);
            }
        }

        private void ThreadMethod()
        {
            // Takes the same lock as StartThread, so it cannot signal until StartThread has
            // created both events and released the lock.
            lock (_workerLock)
            {
                IsRunning = true;
                _startedEvent.Set();
            }

            // WorkerMethod sees cancellation from either StopThread or the outside token.
            using (var ct = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token, CancellationToken))
            {
                bool restartedFromException = false;
                try
                {
                    while (true)
                    {
                        try
                        {
                            WorkerMethod(ct.Token, restartedFromException);
                            Logger.Debug("WorkerMethod exit for {0}", _concreteName);
                            // A normal return clears the flag, so the loop below exits.
                            restartedFromException = false;
                        }
                        catch (Exception ex)
                        {
                            Logger.Debug("WorkerMethod exit with exception for {0}", _concreteName);
                            // Give someone a chance to handle
                            var customHandler = OnWorkerMethodException;
                            if (customHandler != null)
                            {
                                restartedFromException = customHandler(ex);
                            }
                            else
                            {
                                // Without a handler, a restart needs DefaultRestartOnException on
                                // and no cancellation yet; otherwise the exception is rethrown
                                // with its stack after the finally block has run.
                                if (!DefaultRestartOnException)
                                {
                                    ExceptionDispatchInfo.Capture(ex).Throw();
                                    throw;
                                }
                                restartedFromException = !ct.Token.IsCancellationRequested;
                            }
                        }

                        if (!restartedFromException)
                        {
                            break;
                        }
                    }
                }
                finally
                {
                    // If the lock cannot be taken within five seconds, IsRunning stays true and
                    // the stopped event is not set, so waiters return only when their own timeout
                    // runs out.
                    if (Monitor.TryEnter(_workerLock, MaxClosedownWaitTime))
                    {
                        IsRunning = false;
                        _cts = null;
                        // Resetting the outside token means a later StartThread does not reuse it
                        // unless it is set again.
                        CancellationToken = CancellationToken.None;
                        try
                        {
                            Logger.Debug("WorkerThreadBase signalling Stop: {0}", _concreteName);
                            // ReSharper disable once PossibleNullReferenceException
                            _stoppedEvent.Set();
                        }
                        finally
                        {
                            Monitor.Exit(_workerLock);
                        }
                    }
                    else
                    {
                        Logger.Warn("WorkerThreadBase timeout waiting for close lock: {0} (timeout: {1})", _concreteName, MaxClosedownWaitTime);
                    }
                }
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                _disposed = true;
                // Waits at most DisposeTimeout, one second by default, for the worker to stop.
                StopThreadWait(DisposeTimeout);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
