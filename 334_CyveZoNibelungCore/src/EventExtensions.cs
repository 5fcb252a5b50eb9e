/*
 * Wraps waits, signals and releases on ManualResetEventSlim, EventWaitHandle, CountdownEvent and
 * semaphores, so a null or disposed primitive yields false, 0 or a no-op instead of an exception.
 * This lets threads keep signalling or waiting while another thread tears the primitive down.
 * Return values therefore mix two meanings: false can mean a timeout or a dead primitive. Other
 * exceptions, such as cancellation or invalid counts, still reach the caller.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace CyveZo.Nibelung.Core
{
    internal static class EventExtensions
    {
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
                // Invalid event handle
            }
        }

        /// <summary>
        /// Returns true only when the event was set within timeout; a null or disposed event
        /// returns false, just like a timeout.
        /// </summary>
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
                // Handle disposed
            }

            return false;
        }

        /// <summary>
        /// Cancellation is not caught: the OperationCanceledException from Wait reaches the caller,
        /// unlike the disposed case.
        /// </summary>
        public static bool SafeWait(this ManualResetEventSlim resetEvent, TimeSpan timeout, CancellationToken cancellationToken)
        {
            if (resetEvent == null)
            {
                return false;
            }

            try
            {
                return resetEvent.Wait(timeout, cancellationToken);
            }
            catch (ObjectDisposedException)
            {
                // Handle disposed
            }

            return false;
        }

        /// <summary>
        /// The handle is checked first, so a null, closed or invalid handle returns false without
        /// being touched; the catch still covers a disposal that happens between the check and Set.
        /// </summary>
        public static bool SafeSet(this EventWaitHandle resetEvent)
        {
            if (!resetEvent.IsWaitHandleInvalid())
            {
                try
                {
                    return resetEvent.Set();
                }
                catch (ObjectDisposedException)
                {
                }
            }

            return false;
        }

        /// <summary>
        /// WaitOne has no timeout here, so on a live handle this blocks until the event is
        /// signalled.
        /// </summary>
        public static bool SafeWaitOne(this EventWaitHandle resetEvent)
        {
            if (!resetEvent.IsWaitHandleInvalid())
            {
                try
                {
                    return resetEvent.WaitOne();
                }
                catch (ObjectDisposedException)
                {
                }
            }

            return false;
        }

        public static bool SafeReset(this EventWaitHandle resetEvent)
        {
            if (!resetEvent.IsWaitHandleInvalid())
            {
                try
                {
                    return resetEvent.Reset();
                }
                catch (ObjectDisposedException)
                {
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true only when this signal brought the count to zero; signalling more than the
        /// remaining count throws InvalidOperationException, which is not caught.
        /// </summary>
        public static bool SafeSignal(this CountdownEvent countdownEvent, int count = 1)
        {
            if (countdownEvent == null)
            {
                return false;
            }

            try
            {
                return countdownEvent.Signal(count);
            }
            catch (ObjectDisposedException)
            {
            }

            return false;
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
            }

            return false;
        }

        /// <summary>
        /// AddCount on an event whose count has already reached zero throws
        /// InvalidOperationException, which still propagates.
        /// </summary>
        public static void SafeAddCount(this CountdownEvent countdownEvent, int count = 1)
        {
            if (countdownEvent == null)
            {
                return;
            }

            try
            {
                countdownEvent.AddCount(count);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Returns the count from before the release, so 0 is ambiguous between an empty semaphore,
        /// a null one and a disposed one; SemaphoreFullException is not caught.
        /// </summary>
        public static int SafeRelease(this Semaphore semaphore)
        {
            if (semaphore == null)
            {
                return 0;
            }

            try
            {
                return semaphore.Release();
            }
            catch (ObjectDisposedException)
            {
            }

            return 0;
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

        public static bool SafeWait(this SemaphoreSlim semaphore, TimeSpan timeout)
        {
            if (semaphore == null)
            {
                return false;
            }

            try
            {
                return semaphore.Wait(timeout);
            }
            catch (ObjectDisposedException)
            {
            }

            return false;
        }

        /// <summary>
        /// Returns true only when the semaphore was entered within timeout; an
        /// ObjectDisposedException raised by the wait is turned into false.
        /// </summary>
        public static async Task<bool> SafeWaitAsync(this SemaphoreSlim semaphore, TimeSpan timeout)
        {
            if (semaphore == null)
            {
                return false;
            }

            try
            {
                return await semaphore.WaitAsync(timeout);
            }
            catch (ObjectDisposedException)
            {
            }

            return false;
        }

        /// <summary>
        /// The null test comes first, so the short-circuit never reads SafeWaitHandle on a null
        /// reference; a closed or invalid handle also counts as unusable.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool IsWaitHandleInvalid(this EventWaitHandle waitHandle)
        {
            return waitHandle == null || waitHandle.SafeWaitHandle.IsClosed || waitHandle.SafeWaitHandle.IsInvalid;
        }
    }
}
