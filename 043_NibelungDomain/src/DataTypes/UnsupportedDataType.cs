/*
 * Keeps a field that has a known type code but no dedicated decoder. The bytes are stored as
 * given, and the field is named after its type, for example "<Uri>".
 */
using System.Diagnostics.CodeAnalysis;

namespace Nibelung.Domain.DataTypes
{
    public class UnsupportedDataType : BaseDataType
    {
        public UnsupportedDataType(DataFieldType dataFieldType, byte[] rawData) : base(dataFieldType, rawData)
        {
            Name = "<" + dataFieldType + ">";
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"Unsupported Data Type: {DataFieldType} (0x{(int)DataFieldType:X})";
        }
    }
}
