/*
 * Lists solicited 16-bit service UUIDs and passes the payload unreversed to the list base.
 */
namespace Nibelung.Domain.DataTypes
{
    public class ServiceSolicitation16DataType : UuidListBaseType<Uuid16>
    {
        public ServiceSolicitation16DataType(byte[] data)
            : base(DataFieldType.ServiceSolicitationUuid16, data, 16)
        {
        }
    }
}
