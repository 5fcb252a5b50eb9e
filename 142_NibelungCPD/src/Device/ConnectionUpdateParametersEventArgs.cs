/*
 * Carries a proposed connection parameter update to event handlers, which may cancel it through
 * CancelUpdate or replace the values through SetParameters. Each set of values stored in the
 * properties first goes through ParameterValidators.ValidateConnectionParameters, using the
 * priority flag and scheduling base time captured at construction. CreateAndAdjustInvalidValues
 * first passes each value through the ParameterValidators Adjust methods, so validation runs on
 * adjusted numbers, while RequestedValues keeps what the caller asked for and ValuesAdjusted flags
 * any change.
 */
using Nibelung.CPD.Exceptions;
using Nibelung.CPD.Helpers;
using NLog;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.ExceptionServices;

namespace Nibelung.CPD.Device
{
    public class ConnectionUpdateParametersEventArgs : EventArgs
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Captured once and reused by SetParameters, so replacement values are validated against
        /// the same priority and base time as the initial ones.
        /// </summary>
        private readonly bool _isHighPriority;
        private readonly double _currentSchedulingBaseTimeMs;

        public ushort MinConnectionIntervalMs { get; private set; }
        public ushort MaxConnectionIntervalMs { get; private set; }
        public ushort Latency { get; private set; }
        public ushort SupervisionTimeoutMs { get; private set; }
        public bool CancelUpdate { get; set; }
        
        [Obsolete("Not used anymore. Always false.")]
        public bool IsInvalid => false;
        /// <summary>
        /// True when the stored values differ from what was asked for. CreateAndAdjustInvalidValues
        /// sets it if any adjustment changed a value, and SetParameters always sets it.
        /// </summary>
        public bool ValuesAdjusted { get; private set; }

        /// <summary>
        /// Snapshot of earlier values; CreateAndAdjustInvalidValues and SetParameters each decide
        /// what it holds.
        /// </summary>
        public ConnectionParameterValues RequestedValues { get; private set; }

        /// <summary>
        /// Passed through unchanged: no validation, adjustment or SetParameters call touches the CE
        /// lengths.
        /// </summary>
        internal ushort MinCeLength { get; }
        internal ushort MaxCeLength { get; }

        public ConnectionUpdateParametersEventArgs(
            ushort minConnectionIntervalMs,
            ushort maxConnectionIntervalMs,
            ushort latency,
            ushort supervisionTimeoutMs,
            ushort minCeLength,
            ushort maxCeLength,
            bool isHighPriority,
            double currentSchedulingBaseTimeMs)
        {
            MinConnectionIntervalMs = minConnectionIntervalMs;
            MaxConnectionIntervalMs = maxConnectionIntervalMs;
            Latency = latency;
            SupervisionTimeoutMs = supervisionTimeoutMs;
            MinCeLength = minCeLength;
            MaxCeLength = maxCeLength;
            _isHighPriority = isHighPriority;
            _currentSchedulingBaseTimeMs = currentSchedulingBaseTimeMs;

            // Validation runs after the properties are assigned but before RequestedValues, so if
            // it throws, the caller never receives the instance.
            ParameterValidators.ValidateConnectionParameters(
                minConnectionIntervalMs,
                maxConnectionIntervalMs,
                latency,
                supervisionTimeoutMs,
                _isHighPriority,
                _currentSchedulingBaseTimeMs);

            // Without adjustment, the requested values equal the stored values.
            RequestedValues = new ConnectionParameterValues(
                minConnectionIntervalMs,
                maxConnectionIntervalMs,
                latency,
                supervisionTimeoutMs);
        }

        public static ConnectionUpdateParametersEventArgs CreateAndAdjustInvalidValues(
            ushort minConnectionIntervalMs,
            ushort maxConnectionIntervalMs,
            ushort latency,
            ushort supervisionTimeoutMs,
            ushort minCeLength,
            ushort maxCeLength,
            bool isHighPriority,
            double currentSchedulingBaseTimeMs)
        {
            // Snapshot of the caller's raw input, taken before any adjustment and later written
            // over the constructor's RequestedValues.
            var requestedValues = new ConnectionParameterValues(
                minConnectionIntervalMs,
                maxConnectionIntervalMs,
                latency,
                supervisionTimeoutMs);

            var valuesAdjusted = false;

            // The interval bounds are adjusted with the priority flag, while latency and
            // supervision timeout are adjusted without it. Each comparison sets valuesAdjusted if
            // its value changed, and the flag never returns to false.
            var adjustedMinConnectionInterval = ParameterValidators.AdjustMinConnectionInterval(minConnectionIntervalMs, isHighPriority);
            if (adjustedMinConnectionInterval != minConnectionIntervalMs)
            {
                valuesAdjusted = true;
            }

            var adjustedMaxConnectionInterval = ParameterValidators.AdjustMaxConnectionInterval(maxConnectionIntervalMs, isHighPriority);
            if (adjustedMaxConnectionInterval != maxConnectionIntervalMs)
            {
                valuesAdjusted = true;
            }

            var adjustedLatency = ParameterValidators.AdjustLatency(latency);
            if (adjustedLatency != latency)
            {
                valuesAdjusted = true;
            }

            var adjustedSupervisionTimeout = ParameterValidators.AdjustSupervisionTimeout(supervisionTimeoutMs);
            if (adjustedSupervisionTimeout != supervisionTimeoutMs)
            {
                valuesAdjusted = true;
            }

            // The object initializer runs after the constructor. The constructor therefore
            // validates the adjusted values and sets RequestedValues to them, and then
            // RequestedValues is replaced with the raw input and ValuesAdjusted is assigned.
            var result = new ConnectionUpdateParametersEventArgs(
                adjustedMinConnectionInterval,
                adjustedMaxConnectionInterval,
                adjustedLatency,
                adjustedSupervisionTimeout,
                minCeLength,
                maxCeLength,
                isHighPriority,
                currentSchedulingBaseTimeMs)
            {
                RequestedValues = requestedValues,
                ValuesAdjusted = valuesAdjusted
            };

            return result;
        }

        public void SetParameters(
            ushort minConnectionIntervalMs,
            ushort maxConnectionIntervalMs,
            ushort latency,
            ushort supervisionTimeoutMs)
        {
            try
            {
                ParameterValidators.ValidateConnectionParameters(
                    minConnectionIntervalMs,
                    maxConnectionIntervalMs,
                    latency,
                    supervisionTimeoutMs,
                    _isHighPriority,
                    _currentSchedulingBaseTimeMs);
            }
            catch (Exception ex)
            {
                // The failure is logged, then rethrown through ExceptionDispatchInfo so the
                // original exception keeps its stack trace; no property changes in that case.
                Logger.Error(ex, "Invalid parameters for Connection Update: {0}", ex.Message);
                ExceptionDispatchInfo.Capture(ex).Throw();
            }

            // RequestedValues becomes the values held just before this call, not the arguments.
            // After CreateAndAdjustInvalidValues followed by SetParameters, it holds the adjusted
            // values and the raw input is lost.
            RequestedValues = new ConnectionParameterValues(
                MinConnectionIntervalMs,
                MaxConnectionIntervalMs,
                Latency,
                SupervisionTimeoutMs);

            MinConnectionIntervalMs = minConnectionIntervalMs;
            MaxConnectionIntervalMs = maxConnectionIntervalMs;
            Latency = latency;
            SupervisionTimeoutMs = supervisionTimeoutMs;
            ValuesAdjusted = true;
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"MinConnectionIntervalMs: {MinConnectionIntervalMs} ms, MaxConnectionIntervalMs: {MaxConnectionIntervalMs} ms, Latency: {Latency}, SupervisionTimeoutMs: {SupervisionTimeoutMs} ms, CancelUpdate: {CancelUpdate}";
        }

        /// <summary>
        /// Immutable four-value snapshot used for RequestedValues; it carries no CE lengths.
        /// </summary>
        public class ConnectionParameterValues
        {
            public ushort MinConnectionIntervalMs { get; }
            public ushort MaxConnectionIntervalMs { get; }
            public ushort Latency { get;}
            public ushort SupervisionTimeoutMs { get;}
            
            public ConnectionParameterValues(      
                ushort minConnectionIntervalMs,
                ushort maxConnectionIntervalMs,
                ushort latency,
                ushort supervisionTimeoutMs)
            {
                MinConnectionIntervalMs = minConnectionIntervalMs;
                MaxConnectionIntervalMs = maxConnectionIntervalMs;
                Latency = latency;
                SupervisionTimeoutMs = supervisionTimeoutMs;
            }

            public override string ToString()
            {
                return $"{nameof(MinConnectionIntervalMs)}: {MinConnectionIntervalMs} ms, {nameof(MaxConnectionIntervalMs)}: {MaxConnectionIntervalMs} ms, {nameof(Latency)}: {Latency}, {nameof(SupervisionTimeoutMs)}: {SupervisionTimeoutMs} ms";
            }
        }
    }

    
}
