/*
 * Carries four connection parameter values, each a ushort from 0 to 65535 and fixed once
 * constructed, plus a CancelUpdate flag that handlers may set.
 */
using System;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Ble.Events
{
    public class ConnectionParametersUpdateEventArgs : EventArgs
    {
        public ushort MinConnectionIntervalMs { get; private set; }

        public ushort MaxConnectionIntervalMs { get; private set; }

        public ushort Latency { get; private set; }

        public ushort SupervisionTimeoutMs { get; private set; }

        /// <summary>
        /// The only member a handler can change; the constructor starts it at false, and ToString
        /// reports its current value.
        /// </summary>
        public bool CancelUpdate { get; set; }

        public ConnectionParametersUpdateEventArgs(ushort minConnectionIntervalMs, ushort maxConnectionIntervalMs, ushort latency, ushort supervisionTimeoutMs)
        {
            MinConnectionIntervalMs = minConnectionIntervalMs;
            MaxConnectionIntervalMs = maxConnectionIntervalMs;
            Latency = latency;
            SupervisionTimeoutMs = supervisionTimeoutMs;
            CancelUpdate = false;
        }

        public override string ToString()
        {
            // Only the two intervals and the timeout get an " ms" suffix; Latency prints as a bare
            // number.
            return
                $"MinConnectionIntervalMs: {MinConnectionIntervalMs} ms, MaxConnectionIntervalMs: {MaxConnectionIntervalMs} ms, Latency: {Latency}, SupervisionTimeoutMs: {SupervisionTimeoutMs} ms, CancelUpdate: {CancelUpdate}";
        }
    }
}
