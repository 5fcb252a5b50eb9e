/*
 * Holds the two-byte advertising interval, decoded and encoded with BitConverter in host byte
 * order.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Nibelung.Domain.DataTypes
{
    public class AdvertisingIntervalDataType : BaseDataType
    {
        public ushort Interval { get; }

        public AdvertisingIntervalDataType(byte[] rawData)
            : base(DataFieldType.AdvertisingInterval, rawData)
        {
            // Only a payload of exactly two bytes is accepted; any other length throws.
            if (rawData.Length != 2)
            {
                throw new DecodeDataTypeException("Incorrect size: {0}", rawData.Length);
            }

            Interval = BitConverter.ToUInt16(rawData, 0);
        }

        public AdvertisingIntervalDataType(ushort interval)
            : base(DataFieldType.AdvertisingInterval)
        {
            Interval = interval;
            RawData = BitConverter.GetBytes(interval);
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            // The value counts 0.625 ms units. Bytes 20 00 on a little-endian host give 32, shown
            // as "32 * 0.625 msec", which is 20 ms.
            return $"{Interval} * 0.625 msec";
        }
    }
}
