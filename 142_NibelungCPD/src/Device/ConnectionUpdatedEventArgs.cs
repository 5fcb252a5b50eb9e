/*
 * Converts a communication-layer connection-updated notification into event arguments whose
 * interval and supervision timeout are scaled into the figures ToString prints as ms.
 */
using Nibelung.CPD.Helpers;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.HCI;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Nibelung.CPD.Device
{
    [ExcludeFromCodeCoverage]
    public class ConnectionUpdatedEventArgs : EventArgs
    {
        public ushort Interval { get; internal set; }
        public ushort Latency { get; internal set; }
        public ushort SupervisionTimeout { get; internal set; }

        public ConnectionUpdatedEventArgs(CyveZo.Nibelung.Communication.Base.HCI.ConnectionUpdatedEventArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            // The interval is the raw value times 1.25, truncated by the cast, e.g. 40 gives 50
            // and 9 gives 11 (from 11.25). The supervision timeout is the raw value times 10.
            Interval = (ushort)(args.ConnectionInterval * 1.25);
            Latency = args.ConnectionLatency;
            SupervisionTimeout = (ushort)(args.SupervisionTimeout * 10);
        }

        public override string ToString()
        {
            return $"Interval: {Interval} ms, Latency: {Latency}, SupervisionTimeout: {SupervisionTimeout} ms";
        }
    }
}
