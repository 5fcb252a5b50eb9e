/*
 * Applies exponential back-off to repeated pairing attempts, keyed by any caller-supplied object.
 * ExecutionWaitTime returns the time left while a key's window is open. Once the window has passed
 * it returns zero, doubles the wait and opens the next window. Reset restores the initial wait for
 * a known key. All state lives in one dictionary with no locking.
 */
using System;
using System.Collections.Generic;

namespace CyveZo.Nibelung.SMP
{
    /// <summary>
    /// Thread unsafe exponential back off class
    /// </summary>
    internal class PairingFailureThrottleMonitor : IThrottleMonitor
    {
        /// <summary>
        /// The cap is 300000 ms, five minutes.
        /// </summary>
        internal const int MaxWaitPeriodMs = 300000;
        private const int InitialWaitPeriodMs = 10;
        private const int WaitPeriodModifier = 2;

        private readonly Dictionary<object, MonitorDetails> monitorDictionary =
            new Dictionary<object, MonitorDetails>();

        private readonly IDateTimeProvider _time;

        public PairingFailureThrottleMonitor()
        {
            _time = new DateTimeProvider();
        }

        public PairingFailureThrottleMonitor(IDateTimeProvider t)
        {
            _time = t ?? throw new ArgumentNullException(nameof(t));
        }

        public TimeSpan ExecutionWaitTime(object id)
        {
            if (id == null)
            {
                throw new ArgumentNullException(nameof(id));
            }
            // A new key starts with an expiry of now, so its first call is allowed at once.
            if (!monitorDictionary.ContainsKey(id))
            {
                monitorDictionary.Add(id, new MonitorDetails
                {
                    WaitPeriodMs = InitialWaitPeriodMs,
                    Expiry = _time.Now()
                });
            }

            var now = _time.Now();
            // The check is strictly greater, so a call at exactly the expiry is allowed.
            if (monitorDictionary[id].Expiry > now)
            {
                return monitorDictionary[id].Expiry - now;
            }

            // This is when expiry has expired
            monitorDictionary[id].WaitPeriodMs = Math.Min(monitorDictionary[id].WaitPeriodMs * WaitPeriodModifier, MaxWaitPeriodMs);

            // Update expiry time
            monitorDictionary[id].Expiry = _time.Now() + TimeSpan.FromMilliseconds(monitorDictionary[id].WaitPeriodMs);
            return TimeSpan.Zero;
        }

        public void Reset(object id)
        {
            // Unknown keys are ignored; a null key makes ContainsKey throw ArgumentNullException.
            if (monitorDictionary.ContainsKey(id))
            {
                monitorDictionary[id].Expiry = _time.Now();
                monitorDictionary[id].WaitPeriodMs = InitialWaitPeriodMs;
            }
        }

        private class MonitorDetails
        {
            public int WaitPeriodMs { get; set; }
            public DateTime Expiry { get; set; }
        }
    }
}
