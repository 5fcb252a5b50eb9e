using CyveZo.Nibelung.SMP;

namespace Nibelung.CPD
{
    /// <summary>
    /// Utilities for creating cryptographic values.
    /// </summary>
    public static class SecurityHelpers
    {
        /// <summary>
        /// Generate a random identity resolution key
        /// </summary>
        /// <returns>IRK</returns>
        public static byte[] GenerateIrk()
        {
            // 16 random bytes, which gives a 128-bit key.
            return CryptoToolbox.GetRandomNumber(16);
        }

        /// <summary>
        /// Generate a static random address.
        /// </summary>
        /// <returns>Random address</returns>
        public static string GenerateStaticRandomAddress()
        {
            // Both address helpers cast to AddressWithoutType and return only the formatted
            // address bytes. The address type is not part of the result.
            var address = SecurityAddressHelpers.GenerateStaticRandomAddress();
            return ((Domain.AddressWithoutType)address).AddressBytesAsString();
        }

        /// <summary>
        /// Generate a non-resolvable private address.
        /// </summary>
        public static string GenerateNonResolvablePrivateAddress()
        {
            var address = SecurityAddressHelpers.GenerateNonResolvablePrivateAddress();
            return ((Domain.AddressWithoutType)address).AddressBytesAsString();
        }
    }
}
