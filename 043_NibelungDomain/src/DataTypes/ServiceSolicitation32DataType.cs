/*
 * Lists solicited 32-bit service UUIDs and passes the payload unreversed to the list base.
 */
namespace Nibelung.Domain.DataTypes
{
    public class ServiceSolicitation32DataType : UuidListBaseType<Uuid32>
    {
        public ServiceSolicitation32DataType(byte[] data)
            : base(DataFieldType.ServiceSolicitationUuid32, data, 32)
        {
        }
    }
}
