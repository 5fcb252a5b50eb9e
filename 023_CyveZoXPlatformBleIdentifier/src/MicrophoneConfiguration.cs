/*
 * Lists microphone setups as byte values, each tagged with a one-letter code and a label; Single
 * is 0 and is the default.
 */
using CyveZo.XPlatform.BleIdentifier.Attributes;

namespace CyveZo.XPlatform.BleIdentifier
{
    public enum MicrophoneConfiguration : byte
    {
        /// <summary>
        /// Single
        /// </summary>
        [BlePropertyInformation("S", "Single")]
        Single = 0,

        /// <summary>
        /// Dual
        /// </summary>
        [BlePropertyInformation("D", "Dual")]
        Dual = 1,

        /// <summary>
        /// Triple
        /// </summary>
        [BlePropertyInformation("T", "Triple")]
        Triple = 2,

        /// <summary>
        /// Quad
        /// </summary>
        [BlePropertyInformation("Q", "Quad")]
        Quad = 3,

        /// <summary>
        /// MultiLine is 4, and its code "M" keeps to the one-letter pattern.
        /// </summary>
        [BlePropertyInformation("M", "MultiLine")]
        MultiLine = 4,
    }
}
