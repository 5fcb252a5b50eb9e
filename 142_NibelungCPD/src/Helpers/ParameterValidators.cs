/*
 * Checks and clamps BLE connection parameters given in milliseconds. ValidateConnectionParameters
 * throws ArgumentOutOfRangeException on the first rule a set of values breaks. The Adjust methods
 * clamp single values into the same bounds without throwing. The interval floor depends on
 * priority: 10 ms for high priority and 30 ms for low. The adjusters treat each value alone, so
 * clamped values can still fail the validator's combined checks, such as the gap between the two
 * intervals or the supervision timeout against latency and the maximum interval.
 */
using System;
using System.Globalization;

namespace Nibelung.CPD.Helpers
{
    internal static class ParameterValidators
    {
        private const ushort LowPriorityIntervalMinMs = 30; // 7.5ms is the absolute minimum according to the Bluetooth specs
        private const ushort HighPriorityIntervalMinMs = 10;
        private const ushort IntervalMaxMs = 4000;  // We don't need any longer intervals and this should ensure sufficient power for the application itself
        private const ushort IntervalMinDiffMs = 10; // Ensure the min/max and channel hopping math works fine (see below)
        private const ushort LatencyMin = 0;
        private const ushort LatencyMax = 499; // Latency results in a too long supervision timeout
        private const ushort SupervisionTimeoutMinMs = 100;
        private const ushort SupervisionTimeoutMaxMs = 32000;

        public static void ValidateConnectionParameters(ushort minConnectionIntervalMs, ushort maxConnectionIntervalMs, ushort latency, ushort supervisionTimeoutMs, bool isHighPriority, double schedulingBaseTimeMs)
        {
            // The same priority-dependent floor is used by AdjustMinConnectionInterval, so the two
            // methods agree on it.
            ushort allowedIntervalMinMs = isHighPriority ? HighPriorityIntervalMinMs : LowPriorityIntervalMinMs;
            if (minConnectionIntervalMs < allowedIntervalMinMs)
            {
                throw new ArgumentOutOfRangeException(nameof(minConnectionIntervalMs), 
                    String.Format(CultureInfo.CurrentCulture, "minConnectionIntervalMs must be {0} ms or more (is {1} ms)", allowedIntervalMinMs, minConnectionIntervalMs));
            }

            if (maxConnectionIntervalMs > IntervalMaxMs)
            {
                throw new ArgumentOutOfRangeException(nameof(maxConnectionIntervalMs), 
                    String.Format(CultureInfo.CurrentCulture, "maxConnectionIntervalMs must be {0} ms or less (is {1} ms)", IntervalMaxMs, maxConnectionIntervalMs));
            }

            // The ushort operands are promoted to int, so a minimum above the maximum gives a
            // negative difference instead of wrapping around; the next check catches that case.
            int connectionIntervalDiffMs = maxConnectionIntervalMs - minConnectionIntervalMs;
            if (connectionIntervalDiffMs < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(minConnectionIntervalMs) + " must be less than " + nameof(maxConnectionIntervalMs));
            }
            // A gap under 10 ms is still accepted when no scheduling base time is given (0) or
            // when the minimum interval is a whole multiple of it. For example, min 30, max 35 and
            // base 7.5 pass because 30 % 7.5 is 0, while base 8 throws.
            if (connectionIntervalDiffMs < IntervalMinDiffMs)
            {
                if (schedulingBaseTimeMs != 0 && Math.Abs(minConnectionIntervalMs % schedulingBaseTimeMs) > 0)
                    throw new ArgumentOutOfRangeException(String.Format(CultureInfo.CurrentCulture, "Effective connection interval must be at least {0} ms or divisible by baseTime (is {1} ms)", allowedIntervalMinMs, connectionIntervalDiffMs));
            }

            if (latency < LatencyMin)
            {
                throw new ArgumentOutOfRangeException(nameof(latency), 
                    String.Format(CultureInfo.CurrentCulture, "Latency must be {0} or more (is {1} ms)", LatencyMin, latency));
            }

            if (latency > LatencyMax)
            {
                throw new ArgumentOutOfRangeException(nameof(latency), 
                    String.Format(CultureInfo.CurrentCulture, "Latency must be {0} or less (is {1} ms)", LatencyMax, latency));
            }

            if (supervisionTimeoutMs < SupervisionTimeoutMinMs)
            {
                throw new ArgumentOutOfRangeException(nameof(supervisionTimeoutMs), 
                    String.Format(CultureInfo.CurrentCulture, "Supervision-timeout must be {0} ms or more (is {1} ms)", SupervisionTimeoutMinMs, supervisionTimeoutMs));
            }

            if (supervisionTimeoutMs > SupervisionTimeoutMaxMs)
            {
                throw new ArgumentOutOfRangeException(nameof(supervisionTimeoutMs), 
                    String.Format(CultureInfo.CurrentCulture, "Supervision-timeout must be {0} ms or less (is {1} ms)", SupervisionTimeoutMaxMs, supervisionTimeoutMs));
            }

            // The timeout must exceed (1 + latency) × max interval × 2. For example, latency 4 and
            // a 50 ms maximum give 500, so a timeout of 500 fails and 501 passes. The product is
            // computed in int; the largest allowed inputs (499, 4000) give 4,000,000, which fits.
            int minSupervisionTimeoutMs = (1 + latency) * maxConnectionIntervalMs * 2;
            if (supervisionTimeoutMs <= minSupervisionTimeoutMs)
            {
                throw new ArgumentOutOfRangeException(nameof(supervisionTimeoutMs), 
                    String.Format(CultureInfo.CurrentCulture, "Supervision-timeout must be larger than {0}ms with current parameters (is {1}ms)", minSupervisionTimeoutMs + 1, supervisionTimeoutMs));
            }
        }


        /// <summary>
        /// Raises a minimum that is below the priority's floor up to that floor. Larger values come
        /// back unchanged, without any comparison against the maximum.
        /// </summary>
        public static ushort AdjustMinConnectionInterval(ushort minConnectionIntervalMs, bool isHighPriority)
        {
            ushort allowedIntervalMinMs = isHighPriority ? HighPriorityIntervalMinMs : LowPriorityIntervalMinMs;
            if (minConnectionIntervalMs < allowedIntervalMinMs)
            {
                return allowedIntervalMinMs;
            }
            return minConnectionIntervalMs;
        }


        /// <summary>
        /// Caps the value at 4000 ms, and smaller values pass through as given.
        /// </summary>
        public static ushort AdjustMaxConnectionInterval(ushort maxConnectionIntervalMs, bool isHighPriority)
        {
            if (maxConnectionIntervalMs > IntervalMaxMs)
            {
                return IntervalMaxMs;
            }
            return maxConnectionIntervalMs;
        }


        /// <summary>
        /// Latency has only an upper bound here, so, for example, 600 becomes 499.
        /// </summary>
        public static ushort AdjustLatency(ushort latency)
        {
            if (latency > LatencyMax)
            {
                latency = LatencyMax;
            }
            return latency;
        }

        /// <summary>
        /// Clamps into the range 100–32000 ms. For example, 50 becomes 100 and 40000 becomes 32000.
        /// </summary>
        public static ushort AdjustSupervisionTimeout(ushort supervisionTimeoutMs)
        {
            if (supervisionTimeoutMs < SupervisionTimeoutMinMs)
            {
                supervisionTimeoutMs = SupervisionTimeoutMinMs;
            }
            else if (supervisionTimeoutMs > SupervisionTimeoutMaxMs)
            {
                supervisionTimeoutMs = SupervisionTimeoutMaxMs;
            } 
            return supervisionTimeoutMs;
        }

        /// <summary>
        /// Both bounds are inclusive. A value outside them gives false rather than an exception, so
        /// the caller decides how to react.
        /// </summary>
        public static bool ValidateConnectionTimeout(TimeSpan value)
        {
            return (value >= CpdInternalConsts.Connect.ConnectionTimeoutMin && value <= CpdInternalConsts.Connect.ConnectionTimeoutMax);
        }

    }
}
