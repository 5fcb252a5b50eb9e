using System.Diagnostics.CodeAnalysis;

namespace Nibelung.Domain.DataTypes
{
    public class TxPowerLevelDataType : BaseDataType
    {
        public TxPowerLevelDataType(byte[] rawData) : base(DataFieldType.TxPowerLevel, rawData)
        {
            if (rawData.Length != 1) throw new DecodeDataTypeException("Incorrect size: {0}", rawData.Length);
            // The single byte is copied as is, so the value is 0 to 255.
            TxPowerLevel = rawData[0];
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"{TxPowerLevel} dBm";
        }

        public int TxPowerLevel { get; }
    }
}
