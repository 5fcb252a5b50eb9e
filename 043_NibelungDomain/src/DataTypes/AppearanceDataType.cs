/*
 * Holds a two-byte appearance value whose bytes are reversed relative to BitConverter on both
 * decode and encode.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Nibelung.Domain.DataTypes
{
    public class AppearanceDataType : BaseDataType
    {
        public ushort Value { get; }

        public AppearanceDataType(byte[] rawData)
            : base(DataFieldType.Appearance, rawData)
        {
            if (rawData.Length != 2)
            {
                throw new DecodeDataTypeException("Incorrect size: {0}", rawData.Length);
            }

            // Reversing first makes a little-endian host read the high byte first: bytes 01 02
            // become 02 01, which gives 0x0102 = 258.
            Value = BitConverter.ToUInt16(rawData.Take(2).Reverse().ToArray(), 0);
        }

        public AppearanceDataType(ushort value)
            : base(DataFieldType.Appearance)
        {
            Value = value;
            // Reversed again so that encoding round-trips the decode above.
            RawData = BitConverter.GetBytes(value).Reverse().ToArray();
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
