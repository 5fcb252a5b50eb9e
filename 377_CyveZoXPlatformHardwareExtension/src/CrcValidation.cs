using System;

namespace CyveZo.XPlatform.HardwareExtensions
{
    /// <summary>
    /// Provides CRC calculation and validation for receiver data.
    /// </summary>
    class CrcValidation
    {
        /// <summary>
        /// Validates the provided CRC bytes using the input value and a set of polynomials and seeds.
        /// </summary>
        /// <param name="data">CRC data</param>
        /// <param name="expectedCrc">CRC value</param>
        /// <param name="polynomial">Polynomial</param>
        /// <param name="seed">Seed value</param>
        internal static void ValidateCrc(byte[] data, byte expectedCrc, byte polynomial, byte seed)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            byte calculatedCrc = CalculateCrcValue(data, polynomial, seed);
            // A mismatch is reported only by exception; the method has no return value to check.
            if (expectedCrc != calculatedCrc)
            {
                // Currently throwing a CrcVerificationException if the received crc and the calculated crc does not match
                throw new CrcVerificationException("Received and calculated CRC values does not match");
            }
        }

        /// <summary>
        /// Calculates the CRC value for the input value.
        /// </summary>
        /// <param name="crcData">CRC data</param>
        /// <param name="polynomial">Polynomial</param>
        /// <param name="seed">Seed value</param>
        /// <returns>The calculated CRC value</returns>
        public static byte CalculateCrcValue(byte[] crcData, byte polynomial, byte seed)
        {
            if (crcData == null)
                throw new ArgumentNullException("crcData");

			byte result = 0;
			// Empty input returns 0 rather than the seed, so the seed only matters when there is
			// at least one byte.
			if (crcData.Length != 0)
            {
				result = seed;
                for (int byteIndex = 0; byteIndex < crcData.Length; byteIndex++)
                {
					result = (byte)(result ^ crcData[byteIndex]);
                    for (int bitIndex = 0; bitIndex < 8; bitIndex++)
                    {
						// The CRC-8 is processed MSB-first: shift left, and XOR in the polynomial
						// when the top bit falls out. With seed 0 and polynomial 0x07, the data
						// {0x01} gives 0x07.
						if (0 != (result & 0x80))
                        {
							result = (byte)((result << 1) ^ polynomial);
						} else {
							result = (byte)(result << 1);
						}
					}
				}
			}
			return result;
		}
	}
}
