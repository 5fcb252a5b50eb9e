/*
 * Rounds the requested maximum connection interval down and passes the rounded value to a
 * NibelungConnectParms, with the minimum interval and supervision timeout unchanged.
 */
using Nibelung.CPD.Device;
using System.Diagnostics.CodeAnalysis;

namespace Nibelung.CPD.Device
{
    internal class CpdConnectParms
    {
        public ushort RoundedMaxConnectionInterval { get; }
        public double RoundedMaxConnectionIntervalIntoMs { get; }
        public NibelungConnectParms Nibelung { get; }

        public CpdConnectParms(ushort minConnectionIntervalMs, ushort maxConnectionIntervalMs, ushort supervisionTimeoutMs)
        {
            // Rounds down to the nearest number ending in 1, e.g. 30 and 25 both give 21, and 21
            // stays 21. The arithmetic is done in int, so 0 gives 1 rather than wrapping.
            RoundedMaxConnectionInterval = (ushort)(maxConnectionIntervalMs - ((maxConnectionIntervalMs - 1) % 10));
            // Truncates to a whole multiple of 1.25: 21 / 1.25 = 16.8, which truncates to 16, and
            // 16 times 1.25 gives 20.
            RoundedMaxConnectionIntervalIntoMs = ((ushort)(RoundedMaxConnectionInterval / 1.25)) * 1.25;

            Nibelung = new NibelungConnectParms(minConnectionIntervalMs, RoundedMaxConnectionInterval, supervisionTimeoutMs);
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"RoundedMaxConnectionInterval: {RoundedMaxConnectionInterval} ms\nRoundedMaxConnectionIntervalIntoMs: {RoundedMaxConnectionIntervalIntoMs} ms\n" + Nibelung?.ToString();
        }
    }
}
