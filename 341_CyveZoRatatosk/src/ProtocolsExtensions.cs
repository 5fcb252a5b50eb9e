/*
 * Checks a Protocols value: the three single-protocol tests need an exact match, while IsWireless
 * reads individual flags.
 */
namespace CyveZo.Ratatosk
{
    public static class ProtocolsExtensions
    {
        public static bool IsI2C(this Protocols protocols)
        {
            return protocols == Protocols.I2C;
        }

        public static bool IsProximity(this Protocols protocols)
        {
            return protocols == Protocols.Proximity;
        }

        public static bool IsBle(this Protocols protocols)
        {
            return protocols == Protocols.Ble;
        }

        public static bool IsWireless(this Protocols protocols)
        {
            // Ble together with Proximity counts as wireless, but Ble together with I2C does not,
            // because any I2C flag rules it out.
            return !protocols.HasFlag(Protocols.I2C) && (protocols.HasFlag(Protocols.Proximity) || protocols.HasFlag(Protocols.Ble));
        }
    }
}
