/*
 * Holds the LE supported-features bit mask as a 64-bit LeSupportedFeatures value, read from or
 * written to eight bytes in BitConverter's host byte order.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Nibelung.Domain.DataTypes
{
    public class LeSupportedFeaturesDataType : BaseDataType
    {
        public LeSupportedFeatures SupportedFeatures { get; }

        /// <summary>
        /// Uses the type-only base constructor, so RawData is assigned here rather than by the
        /// base.
        /// </summary>
        public LeSupportedFeaturesDataType(byte[] rawData) : base(DataFieldType.LESupportedFeatures)
        {
            if (rawData == null)
            {
                throw new ArgumentNullException(nameof(rawData));
            }

            // A payload shorter than eight bytes throws ArgumentException, not
            // DecodeDataTypeException.
            if (rawData.Length < 8)
            {
                throw new ArgumentException($"Must be at least {8} bytes",
                    nameof(rawData));
            }

            var extraPaddingLength = 8 - rawData.Length;
            RawData = extraPaddingLength > 0
                ? rawData.Concat(new byte[extraPaddingLength]).ToArray()
                : rawData.ToArray();

            // Only the first eight bytes are read. A longer payload keeps its extra bytes in
            // RawData.
            SupportedFeatures = (LeSupportedFeatures) BitConverter.ToUInt64(rawData, 0);
        }

        public LeSupportedFeaturesDataType(LeSupportedFeatures supportedFeatures)
            : base(DataFieldType.LESupportedFeatures)
        {
            SupportedFeatures = supportedFeatures;
            RawData = BitConverter.GetBytes((ulong) supportedFeatures);
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return SupportedFeatures.ToString();
        }
    }
}
