/*
 * Represents an incomplete list of 16-bit service UUIDs. The payload is copied unreversed to the
 * list base, and the typed constructor packs each UUID's bytes with one 'b' code per UUID.
 */
using System;
using System.Linq;
using CyveZo.Nibelung.Core;

namespace Nibelung.Domain.DataTypes
{
    public class IncompleteUuid16DataType : UuidListBaseType<Uuid16>
    {
        public IncompleteUuid16DataType(byte[] data)
            : base(DataFieldType.IncompleteUuid16, data.ToArray(), 16)
        {
        }

        public IncompleteUuid16DataType(params Uuid16[] uuids)
            : base(DataFieldType.IncompleteUuid16, 16)
        {
            if (uuids == null)
            {
                throw new ArgumentNullException(nameof(uuids));
            }

            Uuids = uuids.ToArray();
            RawUuids = uuids;

            RawData = StructPack.Pack(new string('b', Uuids.Count), Uuids.Select(u => u.ToByteArray()));
        }
    }
}
