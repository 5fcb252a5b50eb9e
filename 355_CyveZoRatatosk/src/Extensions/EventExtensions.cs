using System;
using System.Threading;

namespace CyveZo.Ratatosk.Extensions
{
    /// <summary>
    /// Waits and resets that tolerate an event disposed by another thread: a disposed event
    /// counts as not signaled.
    /// </summary>
    public static class EventExtensions
    {
        public static bool SafeWaitOne(this EventWaitHandle waitHandle, TimeSpan timeout)
        {
            if (waitHandle == null)
            {
                return false;
            }

            try
            {
                return waitHandle.WaitOne(timeout);
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }

        public static bool SafeSet(this EventWaitHandle waitHandle)
        {
            if (waitHandle == null)
            {
                return false;
            }

            try
            {
                return waitHandle.Set();
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }

        public static bool SafeReset(this EventWaitHandle waitHandle)
        {
            if (waitHandle == null)
            {
                return false;
            }

            try
            {
                return waitHandle.Reset();
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }

        public static bool SafeWait(this ManualResetEventSlim resetEvent, TimeSpan timeout)
        {
            if (resetEvent == null)
            {
                return false;
            }

            try
            {
                return resetEvent.Wait(timeout);
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }

        public static bool SafeWait(this CountdownEvent countdownEvent, TimeSpan timeout)
        {
            if (countdownEvent == null)
            {
                return false;
            }

            try
            {
                return countdownEvent.Wait(timeout);
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }

        public static void SafeSet(this ManualResetEventSlim resetEvent)
        {
            if (resetEvent == null)
            {
                return;
            }

            try
            {
                resetEvent.Set();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public static void SafeReset(this ManualResetEventSlim resetEvent)
        {
            if (resetEvent == null)
            {
                return;
            }

            try
            {
                resetEvent.Reset();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public static bool SafeSignal(this CountdownEvent countdownEvent)
        {
            if (countdownEvent == null)
            {
                return false;
            }

            try
            {
                return countdownEvent.Signal();
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }

        public static void SafeRelease(this SemaphoreSlim semaphore)
        {
            if (semaphore == null)
            {
                return;
            }

            try
            {
                semaphore.Release();
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
}
