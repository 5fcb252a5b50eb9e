/*
 * Decodes two accessory fields from raw bytes: a serial number read as one big-endian hex number
 * and printed as ten decimal digits, and a four-part version stored with its last part first.
 */
using System;
using System.Globalization;
using System.Linq;
using NLog;

namespace CyveZo.Ratatosk.Communication.Advertisement.ModelParsers.Accessory
{
    internal static class AccessoryDecodingHelpers
    {
        #region --- Public Methods ---

        /// <summary>
        /// Example: {0x00, 0x00, 0x00, 0x30, 0x39} becomes hex "0000003039", then 12345, then
        /// "0000012345". Input that is empty, fails to parse or lands outside 0 to MaxSerialNumber
        /// yields "0000000000".
        /// </summary>
        public static string DecodeSerialNumber(byte[] data)
        {
            var serialNumberInHex =
                string.Join(string.Empty, data.Select(a => a.ToString("X2")));

            long serialNumber;
            if (!long.TryParse(serialNumberInHex, NumberStyles.HexNumber,
                null, out serialNumber))
            {
                Logger.Warn($"Failed to parse serial number from {serialNumberInHex}. Returning 0000000000");
                serialNumber = 0;
            }

            if ((serialNumber > MaxSerialNumber) || (serialNumber < 0))
            {
                Logger.Warn(
                    $"Serial number {serialNumberInHex} - decimal {serialNumber} is not in valid range. " +
                    $"Returning 0000000000");
                serialNumber = 0;
            }

            return serialNumber.ToString().PadLeft(10, '0');
        }

        public static Version DecodeVersion(byte[] data)
        {
            return new Version(data[3], data[2], data[1], data[0]);
        }

        #endregion

        #region --- Private Vars ---

        private static readonly Logger Logger = LogManager.GetLogger("CyveZo.Ratatosk.Communication.Advertisement");

        #endregion

        #region --- Private Contsants ---

        /// <summary>
        /// The max serial number
        /// </summary>
        private const long MaxSerialNumber = 9999999999;

        #endregion
    }
}
