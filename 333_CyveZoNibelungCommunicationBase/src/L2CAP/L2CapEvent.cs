/*
 * A one-shot signal built on a SemaphoreSlim that starts empty and holds at most one count. Set
 * releases it and each successful wait consumes it, so one Set wakes a single waiter.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.Nibelung.Core;

namespace CyveZo.Nibelung.Communication.Base.L2CAP
{
    public class L2CapEvent : IL2CapEvent, IDisposable
    {
        private readonly SemaphoreSlim _semaphore;

        public L2CapEvent()
        {
            // Initial count 0 makes every wait block until Set is called; the maximum of 1 keeps
            // at most one pending signal.
            _semaphore = new SemaphoreSlim(0, 1);
        }

        public void Set()
        {
            _semaphore.SafeRelease();
        }

        public bool Wait(TimeSpan timeout)
        {
            return _semaphore.SafeWait(timeout);
        }

        public async Task<bool> WaitAsync(TimeSpan timeout)
        {
            return await _semaphore.SafeWaitAsync(timeout);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _semaphore.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
