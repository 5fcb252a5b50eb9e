/*
 * Represents a slave connection interval range as two 16-bit values in 1.25 ms units. The byte
 * constructor reads them from a 4-byte field without range checks, while the value constructor
 * validates them and packs them back into RawData.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Core;

namespace Nibelung.Domain.DataTypes
{
    public class SlaveConnectionIntervalRangeDataType : BaseDataType
    {
        internal const ushort IntervalMinValue = 6;
        /// <summary>
        /// 0xC80 is 3200, which is 4 s at 1.25 ms per unit. The minimum of 6 is 7.5 ms.
        /// </summary>
        internal const ushort IntervalMaxValue = 0xC80;
        internal const ushort IntervalNotSpecifiedValue = 0xFFFF;

        public SlaveConnectionIntervalRangeDataType(byte[] rawData) : base(DataFieldType.SlaveConnectionInterval, rawData)
        {
            if (rawData.Length != 4) throw new DecodeDataTypeException("Incorrect size: {0}", rawData.Length);
            Min = BitConverter.ToUInt16(rawData, 0);
            Max = BitConverter.ToUInt16(rawData, 2);
        }

        public SlaveConnectionIntervalRangeDataType(ushort minInterval, ushort maxInterval) : base(DataFieldType.SlaveConnectionInterval)
        {
            // Each bound must lie in 6..0xC80 or be exactly 0xFFFF (not specified), and max must
            // then be at least min. So min 0xFFFF is accepted only with max 0xFFFF, while min 6
            // with max 0xFFFF passes.
            if (minInterval < IntervalMinValue ||
                (minInterval > IntervalMaxValue && minInterval != IntervalNotSpecifiedValue))
            {
                throw new ArgumentOutOfRangeException(nameof(minInterval));
            }

            if (maxInterval < IntervalMinValue ||
                (maxInterval > IntervalMaxValue && maxInterval != IntervalNotSpecifiedValue))
            {
                throw new ArgumentOutOfRangeException(nameof(maxInterval));
            }

            if (maxInterval < minInterval) throw new ArgumentOutOfRangeException(nameof(maxInterval), "maxInterval must be equal to or greater than minInterval");

            Min = minInterval;
            Max = maxInterval;
            RawData = StructPack.Pack("HH", minInterval, maxInterval);
        }

        public ushort Min { get; }

        public ushort Max { get; }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"Min: {Min} * 1.25 ms, Max: {Max} * 1.25 ms";
        }
    }
}
