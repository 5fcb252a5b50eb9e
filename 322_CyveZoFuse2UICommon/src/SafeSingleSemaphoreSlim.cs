/*
 * Asynchronous lock built on a one-slot SemaphoreSlim: Lock awaits the slot and Unlock frees it
 * only while it is taken.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.UICommon
{
    public class SafeSingleSemaphoreSlim : SemaphoreSlim, IDisposable
    {
        public SafeSingleSemaphoreSlim() : base(1, 1)
        {
        }

        public Task Lock()
        {
            return this.WaitAsync();
        }

        public void Unlock()
        {
            // Releasing at count 1 would exceed the maximum and throw, so an extra Unlock does
            // nothing.
            if (this.CurrentCount == 0)
            {
                this.Release();
            }
        }

        public new void Dispose()
        {
            Unlock();
            ((SemaphoreSlim)this).Dispose();
        }
    }
}
