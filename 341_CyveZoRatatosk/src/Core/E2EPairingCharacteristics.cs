/*
 * Splits a 20-byte ear-to-ear pairing block into four parts. The first two parts go to the
 * E2EAccessInfo and E2EAccessConfig parsers, and the last two are kept as raw byte pairs. ToString
 * joins all parts and prints the raw pairs as hex.
 */
namespace CyveZo.Ratatosk.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Ear-to-ear pairing characteristics read from a hearing instrument.
    /// </summary>
    public class E2EPairingCharacteristics
    {
        internal const byte E2EPairingCharacteristicsLen = 20;

        public E2EAccessInfo AccessInfo { get; private init; }

        public E2EAccessConfig AccessConfig { get; private init; }

        public byte[] CapabilitiesInfo { get; private init; }

        public byte[] CapabilitiesConfig { get; private init; }

        public override string ToString()
        {
            return string.Format(
                "AccessInfo={0}; AccessConfig={1}; CapabilitiesInfo={2}; CapabilitiesConfig={3}",
                AccessInfo,
                AccessConfig,
                ByteArrayToString(CapabilitiesInfo),
                ByteArrayToString(CapabilitiesConfig));
        }

        internal static E2EPairingCharacteristics Deserialize(IEnumerable<byte> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException();
            }

            // The sequence is copied to an array once so its length can be checked and slices can
            // be taken by offset.
            byte[] bytes = data.ToArray();

            // Only a shorter block is rejected; any bytes past offset 19 are not read.
            if (bytes.Length < E2EPairingCharacteristicsLen)
            {
                throw new ArgumentException(string.Format("Expected data of length {0}. Actual size: {1}", E2EPairingCharacteristicsLen, bytes.Length));
            }

            // Layout: offsets 0 to 7 hold the access info, 8 to 15 the access config, 16 to 17 the
            // capabilities info and 18 to 19 the capabilities config; each 8-byte slice meets its
            // parser's length check.
            E2EAccessInfo accessInfo = E2EAccessInfo.Deserialize(ExArray.GetRange(bytes, 0, 8));
            E2EAccessConfig accessConfig = E2EAccessConfig.Deserialize(ExArray.GetRange(bytes, 8, 8));
            byte[] capabilitiesInfo = ExArray.GetRange(bytes, 16, 2);
            byte[] capabilitiesConfig = ExArray.GetRange(bytes, 18, 2);

            return new E2EPairingCharacteristics
                       {
                           AccessInfo = accessInfo,
                           AccessConfig = accessConfig,
                           CapabilitiesInfo = capabilitiesInfo,
                           CapabilitiesConfig = capabilitiesConfig
                       };
        }

        private static string ByteArrayToString(IEnumerable<byte> data)
        {
            // Each byte becomes two uppercase hex digits, so 0x0A and 0xFF print as 0A, FF.
            return string.Join(", ", data.Select(b => string.Format("{0:X2}", b)));
        }
    }
}
