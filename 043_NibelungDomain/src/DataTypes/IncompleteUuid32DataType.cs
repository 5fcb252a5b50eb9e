/*
 * Decodes an incomplete list of 32-bit UUIDs from the payload after reversing the whole payload.
 */
using System.Linq;

namespace Nibelung.Domain.DataTypes
{
    public class IncompleteUuid32DataType : UuidListBaseType<Uuid32>
    {
        public IncompleteUuid32DataType(byte[] data)
            : base(DataFieldType.IncompleteUuid32, data.Reverse().ToArray(), 32)
        {
        }
    }
}
