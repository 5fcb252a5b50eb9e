/*
 * Parses a hex address that may use dash, colon or space delimiters, XORs each byte with a fixed
 * key, sets the two highest bits of the first byte, and returns the result as dash-separated
 * uppercase hex.
 */
using System;
using System.Linq;

namespace CyveZo.Ratatosk.Communication.Advertisement
{
    internal static class AddressMangleHelpers
    {
        private const byte STATIC_RANDOM_BITS = 0xC0;
        private static readonly byte[] AddressMangleKey = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        public static string MangleAddress(string address)
        {
            // Parsing throws unless exactly 6 bytes result, so the loop below always covers all 6
            // positions.
            var originalAddressBytes = ConvertHexStringAddressToByteArray(address ?? throw new ArgumentNullException(nameof(address)));
            var outputAddressBytes = new byte[6];

            for (int i = 0; i < originalAddressBytes.Length; i++)
            {
                outputAddressBytes[i] = (byte)(originalAddressBytes[i] ^ AddressMangleKey[i]);
            }

            // For example, a first byte of 0x12 after the XOR becomes 0xD2.
            outputAddressBytes[0] = (byte)(outputAddressBytes[0] | STATIC_RANDOM_BITS);

            return BitConverter.ToString(outputAddressBytes);
        }

        private static byte[] ConvertHexStringAddressToByteArray(string address)
        {
            var addressWithoutDelimiters = address
                .Replace("-", "")
                .Replace(":", "")
                .Replace(" ", "");

            // Each character pair becomes one byte; a non-hex pair throws FormatException, and the
            // integer division drops an odd trailing character.
            var addressBytes = Enumerable.Range(0, addressWithoutDelimiters.Length / 2)
                .Select(x => Convert.ToByte(addressWithoutDelimiters.Substring(x * 2, 2), fromBase: 16))
                .ToArray();

            if (addressBytes.Length != 6)
            {
                throw new ArgumentException($"Address must be exactly 6 bytes long", nameof(address));
            }

            return addressBytes;
        }
    }
}
