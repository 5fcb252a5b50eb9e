/*
 * Runs an action on the thread pool and waits up to a timeout. It returns whether the action
 * finished in time and rethrows any exception the action raised before the wait ended.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.Ratatosk.Extensions;

namespace CyveZo.Ratatosk.Helpers
{
    internal static class TaskHelpers
    {
        public static bool RunOperationWithTimeout(Action operation, TimeSpan timeout)
        {
            Exception exception = null;

            using (var waitEvent = new ManualResetEvent(false))
            {
                Task.Run(() =>
                {
                    try
                    {
                        operation();
                    }
                    catch (Exception ex)
                    {
                        // Captured so it can be rethrown on the calling thread.
                        exception = ex;
                    }
                    finally
                    {
                        // Set in finally so the wait ends on success and on failure alike.
                        waitEvent.Set();
                    }
                });
                // On timeout the action keeps running, and an exception it raises later is not
                // seen by the caller.
                var waitSuccessful = waitEvent.SafeWaitOne(timeout);

                if (exception != null)
                {
                    // ExceptionDispatchInfo keeps the original stack trace.
                    ExceptionDispatchInfo.Capture(exception).Throw();
                }

                return waitSuccessful;
            }
        }
    }
}
