/*
 * Service data keyed by a 16-bit UUID, either decoded by the generic base or built from a UUID and
 * data bytes.
 */
using System;
using System.Linq;
using CyveZo.Nibelung.Core;

namespace Nibelung.Domain.DataTypes
{
    public class ServiceData16DataType : ServiceDataBaseDataType<Uuid16>
    {
        public ServiceData16DataType(byte[] data)
            : base(DataFieldType.ServiceDataUuid16, data, 16)
        {
        }

        public ServiceData16DataType(Uuid16 uuid, byte[] data)
            : base(DataFieldType.ServiceDataUuid16)
        {
            // A null UUID throws before any payload is built.
            Uuid = uuid ?? throw new ArgumentNullException(nameof(uuid));

            // Copies the data bytes. A null array throws from ToArray.
            ServiceData = data.ToArray();

            // Packs the UUID value under format code 'H', followed by the service data bytes.
            RawData = StructPack.Pack("Hb", uuid.Value, ServiceData);
        }

        public override string ToString()
        {
            // Prints the UUID value in hex, so a value of 0xFEAA shows as "0xFEAA".
            return $"0x{Uuid.Value:X} - Service Data: {ServiceDataAsString}";
        }
    }
}
