/*
 * Service data keyed by a 32-bit UUID; the generic base separates the UUID from the data.
 */
namespace Nibelung.Domain.DataTypes
{
    public class ServiceData32DataType : ServiceDataBaseDataType<Uuid32>
    {
        public ServiceData32DataType(byte[] data)
            : base(DataFieldType.ServiceDataUuid32, data, 32)
        {
        }
    }
}
