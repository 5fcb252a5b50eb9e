/*
 * Represents an incomplete list of 128-bit service UUIDs, either parsed from a payload or built
 * from Uuid128 values.
 */
using System;
using System.Linq;
using CyveZo.Nibelung.Core;

namespace Nibelung.Domain.DataTypes
{
    public class IncompleteUuid128DataType : UuidListBaseType<Uuid128>
    {
        /// <summary>
        /// The whole payload is reversed before the list base sees it. Each UUID's bytes flip, and
        /// when there are several UUIDs their order reverses too.
        /// </summary>
        public IncompleteUuid128DataType(byte[] data)
            : base(DataFieldType.IncompleteUuid128, data.Reverse().ToArray(), 128)
        {
        }

        public IncompleteUuid128DataType(params Uuid128[] uuids)
            : base(DataFieldType.IncompleteUuid128, 128)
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
