/*
 * Holds a field whose type byte has no DataFieldType member. DataFieldType is fixed to Unknown, so
 * the actual byte is kept in UnknownTypeId.
 */
using System.Diagnostics.CodeAnalysis;

namespace Nibelung.Domain.DataTypes
{
    public class UnknownDataType : BaseDataType
    {
        public byte UnknownTypeId { get; }

        public UnknownDataType(byte unknownTypeId, byte[] data) : base(DataFieldType.Unknown, data)
        {
            UnknownTypeId = unknownTypeId;
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"Unknown Data Type: Data length: {RawData.Count}";
        }
    }
}
