/*
 * Represents a complete list of 16-bit service UUIDs. The payload is copied unreversed to the list
 * base, and the typed constructor packs each UUID's bytes with one 'b' code per UUID.
 */
using System;
using System.Linq;
using CyveZo.Nibelung.Core;

namespace Nibelung.Domain.DataTypes
{
    public class CompleteUuid16DataType : UuidListBaseType<Uuid16>
    {
        public CompleteUuid16DataType(byte[] data)
            : base(DataFieldType.CompleteUuid16, data.ToArray(), 16)
        {
        }

        public CompleteUuid16DataType(params Uuid16[] uuids)
            : base(DataFieldType.CompleteUuid16, 16)
        {
            if (uuids == null)
            {
                throw new ArgumentNullException(nameof(uuids));
            }

            Uuids = uuids.ToArray();
            RawUuids = Uuids;

            RawData = StructPack.Pack(new string('b', Uuids.Count), Uuids.Select(u => u.ToByteArray()));
        }
    }
}
