/*
 * Pairs a ManualResetEventSlim with a reference payload so one thread can hand a value to waiters.
 * Set stores the payload and then signals, Wait blocks until signaled and returns the payload, and
 * Reset clears both.
 */
using System;
using System.Threading;
using CyveZo.Ratatosk.Extensions;

namespace CyveZo.Ratatosk.Helpers
{
    internal class ManualResetEventSlim<T> : IDisposable where T:class
    {
        private readonly ManualResetEventSlim _resetEvent;

        T _payload;


        public ManualResetEventSlim()
        {
            _resetEvent = new ManualResetEventSlim();
        }
        
        public T Wait()
        {
            return Wait(CancellationToken.None);
        }

        public T Wait(CancellationToken cancellationToken)
        {
            _resetEvent.Wait(cancellationToken);
            // Returns null if Set was called with null.
            return _payload;
        }

        public void Set(T payload)
        {
            // The payload is stored before signaling so that a released waiter reads the new
            // value.
            _payload = payload;
            _resetEvent.Set();
        }

        public void Reset()
        {
            _payload = null;
            _resetEvent.Reset();
        }

        public void SafeReset()
        {
            _payload = null;
            _resetEvent.SafeReset();
        }

        #region IDisposable implementation

        public void Dispose()
        {
            _resetEvent.Dispose();
        }

        #endregion
    }
}
