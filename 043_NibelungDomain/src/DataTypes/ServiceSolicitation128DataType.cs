/*
 * Lists solicited 128-bit service UUIDs and passes the payload unreversed to the list base.
 */
namespace Nibelung.Domain.DataTypes
{
    public class ServiceSolicitation128DataType : UuidListBaseType<Uuid128>
    {
        public ServiceSolicitation128DataType(byte[] data)
            : base(DataFieldType.ServiceSolicitationUuid128, data, 128)
        {
        }
    }
}
