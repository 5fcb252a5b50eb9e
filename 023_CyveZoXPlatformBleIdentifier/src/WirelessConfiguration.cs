/*
 * Lists wireless setups as byte values with one-character codes; Wireless is 0, so it is the
 * default rather than None.
 */
using CyveZo.XPlatform.BleIdentifier.Attributes;

namespace CyveZo.XPlatform.BleIdentifier
{
    public enum WirelessConfiguration : byte
    {
        /// <summary>
        /// Wireless
        /// </summary>
        [BlePropertyInformation("W", "Wireless")]
        Wireless = 0,

        /// <summary>
        /// Non - Wireless
        /// </summary>
        [BlePropertyInformation("N", "Non - Wireless")]
        Non_Wireless = 1,

        /// <summary>
        /// None has the code "-", a symbol rather than a letter, and sits at 2.
        /// </summary>
        [BlePropertyInformation("-", "None")]
        None = 2,
    }
}
