/*
 * Supplies product identification start addresses per instrument type.
 */
using System;

namespace CyveZo.Fuse2.DeviceAccessLayer.Common
{
    /// <summary>
    /// Fixed product identification start addresses for some instrument types
    /// </summary>
    class ProductIdentificationStartAddresses
    {
        public const Int32 DefaultAddress = 0x2C000; // (11 * 16 * 1024)

        /// <summary>
        /// Palpatine1 is the only type with its own address. Every other entry aliases
        /// DefaultAddress, so changing DefaultAddress moves them all together.
        /// </summary>
        public const Int32 Palpatine1 = 0x3B800;

        public const Int32 PalpatinePrime = DefaultAddress;

        public const Int32 Palpatine2 = DefaultAddress;

        public const Int32 Palpatine3 = DefaultAddress;

        public const Int32 Palpatine4_Wireless = DefaultAddress;

        public const Int32 Palpatine4_Wired = DefaultAddress;

        public const Int32 Palpatine5_Wireless = DefaultAddress;

        public const Int32 Palpatine5_Wired = DefaultAddress;
    }
}
