using System;

namespace CyveZo.XPlatform.Ble.Contracts.Events
{
    /// <summary>
    /// Values are passed through as given, with no range checks.
    /// </summary>
    public class ConnectionParametersUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the minimum connection interval in milliseconds the device has negotiated (7.5ms - 4 seconds)
        /// </summary>
        public ushort MinConnectionIntervalMs { get; private set; }

        /// <summary>
        /// Gets the maximum connection interval the device has negotiated (7.5ms - 4 seconds)
        /// </summary>
        public ushort MaxConnectionIntervalMs { get; private set; }

        /// <summary>
        /// Gets the latency the device has negotiated
        /// </summary>
        public ushort Latency { get; private set; }

        /// <summary>
        /// Gets the supervision timeout in milliseconds the device has negotiated
        /// </summary>
        public ushort SupervisionTimeoutMs { get; private set; }

        /// <summary>
        /// Set this value to true in an event handler in order to stop the connection parameter update process and revert to the previous settings
        /// </summary>
        public bool CancelUpdate { get; set; }

        public ConnectionParametersUpdateEventArgs(ushort minConnectionIntervalMs, ushort maxConnectionIntervalMs, ushort latency, ushort supervisionTimeoutMs)
        {
            MinConnectionIntervalMs = minConnectionIntervalMs;
            MaxConnectionIntervalMs = maxConnectionIntervalMs;
            Latency = latency;
            SupervisionTimeoutMs = supervisionTimeoutMs;

            // Every update starts out as not cancelled.
            CancelUpdate = false;
        }

        public override string ToString()
        {
            return $"MinConnectionIntervalMs: {MinConnectionIntervalMs} ms, MaxConnectionIntervalMs: {MaxConnectionIntervalMs} ms, Latency: {Latency}, SupervisionTimeoutMs: {SupervisionTimeoutMs} ms, CancelUpdate: {CancelUpdate}";
        }
    }
}
