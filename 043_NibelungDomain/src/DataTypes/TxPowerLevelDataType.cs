/*
 * Decodes a one-byte transmit power field into a signed dBm value; data of any other length raises
 * DecodeDataTypeException.
 */
using System.Diagnostics.CodeAnalysis;

namespace Nibelung.Domain.DataTypes
{
    public class TxPowerLevelDataType : BaseDataType
    {
        public TxPowerLevelDataType(byte[] rawData) : base(DataFieldType.TxPowerLevel, rawData)
        {
            if (rawData.Length != 1) throw new DecodeDataTypeException("Incorrect size: {0}", rawData.Length);
            // The single byte is read as signed, so the value is -128 to 127.
            TxPowerLevel = (sbyte)rawData[0];
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            // A byte of 0xF4 gives a TxPowerLevel of -12, which prints as "-12 dBm".
            return $"{TxPowerLevel} dBm";
        }

        public int TxPowerLevel { get; }
    }
}
