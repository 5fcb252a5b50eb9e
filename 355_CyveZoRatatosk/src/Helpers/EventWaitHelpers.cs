/*
 * Waits on a wait handle or a countdown event for up to a maximum time, in slices no longer than
 * warnTimeSpan. It logs a warning after each slice that ends unsignaled and an error on the final
 * timeout. Both overloads share the same loop and differ only in the wait call.
 */
using System;
using System.Threading;
using NLog;
using CyveZo.Ratatosk.Extensions;

namespace CyveZo.Ratatosk.Helpers
{
	internal static class EventWaitHelpers
	{
		/// <summary>
		/// Floor for each slice, so that the final wait, or a zero or negative remaining time,
		/// still blocks briefly.
		/// </summary>
		static readonly TimeSpan MinWaitTime = TimeSpan.FromMilliseconds(10);

        public static bool WaitOnEvent(NLog.ILogger logger, EventWaitHandle waitEvent, TimeSpan maxWaitTime, TimeSpan warnTimeSpan, string name)
		{
			// Counts failed slices; it numbers the warnings and decides whether a success is
			// logged as late.
			var currentWait = 0;
			var operationStart = DateTime.Now;
			var spentWaitTime = TimeSpan.Zero;
			while (true)
			{
				// Example: with max 2.5 s and warn 1 s, the slices are 1 s, 1 s, then roughly the
				// 0.5 s that is left.
				var timeLeft = maxWaitTime - spentWaitTime;
				// Make sure to wait at least MinWaitTime the last time
				var currentWaitTime = timeLeft < warnTimeSpan ? timeLeft : warnTimeSpan;
				if (currentWaitTime < MinWaitTime)
				{
					currentWaitTime = MinWaitTime;
				}
				var waitSuccessful = waitEvent.SafeWaitOne(currentWaitTime);
				// Elapsed time comes from the wall clock rather than from summing slices, so any
				// overshoot in a wait counts against the limit.
				spentWaitTime = DateTime.Now - operationStart;
				if (waitSuccessful)
				{
					if (currentWait > 0)
					{
						logger.Warn("Event '{0}' was finally signaled ({1} / {2})", name, spentWaitTime, maxWaitTime);
					}
					return true;
				}
				// With maxWaitTime zero, one 10 ms wait is made and false is returned if it fails.
				if (spentWaitTime >= maxWaitTime)
				{
					logger.Error("Waiting for '{0}' failed after {1}", name, maxWaitTime);
					return false;
				}
				logger.Warn("Waiting for '{0}' takes longer than expected: {1} ({2} / {3} so far)", name, currentWait + 1, spentWaitTime, maxWaitTime);
				currentWait += 1;
			}
		}

        /// <summary>
        /// Same loop as above, waiting through SafeWait on the countdown event.
        /// </summary>
        public static bool WaitOnEvent(NLog.ILogger logger, CountdownEvent waitEvent, TimeSpan maxWaitTime, TimeSpan warnTimeSpan, string name)
        {
            var currentWait = 0;
            var operationStart = DateTime.Now;
            var spentWaitTime = TimeSpan.Zero;
            while (true)
            {
                var timeLeft = maxWaitTime - spentWaitTime;
                // Make sure to wait at least MinWaitTime the last time
                var currentWaitTime = timeLeft < warnTimeSpan ? timeLeft : warnTimeSpan;
                if (currentWaitTime < MinWaitTime)
                {
                    currentWaitTime = MinWaitTime;
                }
                var waitSuccessful = waitEvent.SafeWait(currentWaitTime);
                spentWaitTime = DateTime.Now - operationStart;
                if (waitSuccessful)
                {
                    if (currentWait > 0)
                    {
                        logger.Warn("Event '{0}' was finally signaled ({1} / {2})", name, spentWaitTime, maxWaitTime);
                    }
                    return true;
                }
                if (spentWaitTime >= maxWaitTime)
                {
                    logger.Error("Waiting for '{0}' failed after {1}", name, maxWaitTime);
                    return false;
                }
                logger.Warn("Waiting for '{0}' takes longer than expected: {1} ({2} / {3} so far)", name, currentWait + 1, spentWaitTime, maxWaitTime);
                currentWait += 1;
            }
        }
	}
}
