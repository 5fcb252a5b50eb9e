using System;

namespace CyveZo.Nibelung.Communication.Base.HCI
{
    /// <summary>
    /// The connection parameters after an update.
    /// </summary>
    public class ConnectionUpdatedEventArgs : EventArgs
    {
        public ConnectionUpdatedEventArgs(ushort connectionInterval, ushort connectionLatency, ushort supervisionTimeout)
        {
            ConnectionInterval = connectionInterval;
            ConnectionLatency = connectionLatency;
            SupervisionTimeout = supervisionTimeout;
        }

        public ushort ConnectionInterval { get; }

        public ushort ConnectionLatency { get; }

        public ushort SupervisionTimeout { get; }

        public override string ToString() => $"Interval: {ConnectionInterval}, Latency: {ConnectionLatency}, Supervision Timeout: {SupervisionTimeout}";
    }
}
