using System;
using System.Threading;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Communication.Base.L2CAP.Response;
using CyveZo.Nibelung.Core;

namespace CyveZo.Nibelung.L2CAP.Signalling.Handlers
{
    internal abstract class L2CapSignallingWaiterBase : IDisposable
    {
        private ManualResetEvent _receiveEvent;
        /// <summary>
        /// Set by the queue that holds the waiter; disposal runs it to take the waiter's entry out.
        /// </summary>
        internal Action Removed;
        /// <summary>
        /// This default applies when a caller passes no wait time.
        /// </summary>
        private static readonly TimeSpan MaxWaitForResponseTime = TimeSpan.FromSeconds(10);

        protected L2CapSignallingWaiterBase()
        {
            _receiveEvent = new ManualResetEvent(false);
        }

        /// <summary>
        ///  Wait on a signal received event.
        /// </summary>
        /// <param name="waitTime"></param>
        /// <returns>True signal received, False Timeout exceeded.</returns>
        protected bool Wait(TimeSpan? waitTime)
        {
            // The result of the wait is ignored by WaitForResponse, which relies on the response
            // still being null to detect a timeout.
            if (waitTime == null) return _receiveEvent.WaitOne(MaxWaitForResponseTime);

            return _receiveEvent.WaitOne(waitTime.Value);
        }

        /// <summary>
        /// Signal reception of an event
        /// </summary>
        protected void Set()
        {
            _receiveEvent.SafeSet();
        }

        /// <summary>
        /// Release is idempotent: the event is nulled after disposal, so a second Dispose does
        /// nothing.
        /// </summary>
        protected void Release()
        {
            if (_receiveEvent != null)
            {
                _receiveEvent.Dispose();
                _receiveEvent = null;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Release();
                Removed?.Invoke();
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #region Signal

        public abstract void Signal(L2CapSignallingResponseBase response);

        #endregion //Signal
    }

    internal sealed partial class L2CapSignallingWaiter<T> : L2CapSignallingWaiterBase where T : L2CapSignallingResponseBase
    {
        private T _response;

        /// <summary>
        /// A null return means no response was stored before the wait ended.
        /// </summary>
        public T WaitForResponse(TimeSpan? waitTime = null)
        {
            Wait(waitTime);
            return _response;
        }

        /// <summary>
        /// Stores the response, if it is the awaited type, and ends the wait.
        /// </summary>
        public override void Signal(L2CapSignallingResponseBase response)
        {
            _response = response as T;
            Set();
        }
    }
}
