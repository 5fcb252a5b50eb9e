/*
 * Holds a snapshot of connection timing values for callers. It is either built directly from
 * numbers the caller supplies or converted from the communication layer's ConnectionParameters
 * type, which scales interval and supervision timeout into the figures ToString labels as ms.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Communication.Base;

// ReSharper disable once CheckNamespace
namespace Nibelung.CPD.Device
{
    [ExcludeFromCodeCoverage]
    public class ConnectionParameters
    {
        public ushort Interval { get; internal set; }
        public ushort Latency { get; internal set; }
        public ushort SupervisionTimeout { get; internal set; }
        public ushort MinCeLength { get; internal set; }
        public ushort MaxCeLength { get; internal set; }

        internal ConnectionParameters(CyveZo.Nibelung.Communication.Base.ConnectionParameters nibelungParms)
        {
            if (nibelungParms == null)
            {
                throw new ArgumentNullException(nameof(nibelungParms));
            }

            // The raw interval is multiplied by 1.25 and the cast truncates the result, e.g. 24
            // gives 30 and 7 gives 8 (from 8.75). The supervision timeout is multiplied by 10, so
            // 100 gives 1000.
            Interval = (ushort)(nibelungParms.ConnectionInterval * 1.25);
            Latency = nibelungParms.ConnectionLatency;
            SupervisionTimeout = (ushort)(nibelungParms.SupervisionTimeout * 10);
            MinCeLength = nibelungParms.MinCeLength;
            MaxCeLength = nibelungParms.MaxCeLength;
        }

        /// <summary>
        /// Stores every argument unchanged, so callers pass millisecond values directly with no
        /// scaling.
        /// </summary>
        public ConnectionParameters(ushort interval, ushort latency, ushort supervisionTimeout, ushort minCeLength, ushort maxCeLength)
        {
            Interval = interval;
            Latency = latency;
            SupervisionTimeout = supervisionTimeout;
            MinCeLength = minCeLength;
            MaxCeLength = maxCeLength;
        }

        public override string ToString()
        {
            return $"Interval: {Interval} ms, Latency: {Latency}, SupervisionTimeout: {SupervisionTimeout} ms, MinCeLength: {MinCeLength}, MaxCeLength: {MaxCeLength}";
        }
    }
}
