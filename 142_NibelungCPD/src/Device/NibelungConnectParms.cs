/*
 * Converts connection timing given in milliseconds into the unit counts held by its properties:
 * 1.25 ms units for the two intervals and 10 ms units for the supervision timeout.
 */
using System.Diagnostics.CodeAnalysis;

namespace Nibelung.CPD.Device
{
    internal class NibelungConnectParms
    {
        public ushort MinConnectionInterval { get; }
        public ushort MaxConnectionInterval { get; }
        public ushort SupervisionTimeout { get; }

        public NibelungConnectParms(ushort minConnectionIntervalMs, ushort maxConnectionIntervalMs, ushort supervisionTimeoutMs)
        {
            // The cast truncates the quotient; for example, 30 ms gives 24 units, and 7 ms gives
            // 5.6, stored as 5.
            MinConnectionInterval = (ushort)(minConnectionIntervalMs / 1.25);
            MaxConnectionInterval = (ushort)(maxConnectionIntervalMs / 1.25);
            // Integer division, so 4005 ms gives 400.
            SupervisionTimeout = (ushort)(supervisionTimeoutMs / 10);
        }

        [ExcludeFromCodeCoverage]
        public override string ToString() =>
            $"MinConnectionInterval: {MinConnectionInterval} mu\n" +
            $"MaxConnectionInterval: {MaxConnectionInterval} mu\n" +
            $"SupervisionTimeout: {SupervisionTimeout} x10ms";
    }
}
