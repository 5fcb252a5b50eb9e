using System;

namespace Nibelung.Domain
{
    /// <summary>
    /// Stored in one byte with the values 0 to 3.
    /// </summary>
    [CLSCompliant(true)]
    public enum AddressType : byte
    {
        /// <summary>
        /// The device address is an IEEE 802-2014 MAC address for public addressing.
        /// </summary>
        PublicDeviceAddress = 0x00,
        RandomDeviceAddress = 0x01,
        PublicIdentityAddress = 0x02,
        RandomIdentityAddress = 0x03,
    }
}
