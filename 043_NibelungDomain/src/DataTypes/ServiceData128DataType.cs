/*
 * Service data keyed by a 128-bit UUID; the generic base separates the UUID from the data.
 */
namespace Nibelung.Domain.DataTypes
{
    public class ServiceData128DataType : ServiceDataBaseDataType<Uuid128>
    {
        public ServiceData128DataType(byte[] data)
            : base(DataFieldType.ServiceDataUuid128, data, 128)
        {
        }
    }
}
