/*
 * Lists public target addresses. The address base decodes six-byte groups or encodes given
 * addresses, and always tags them as public device addresses.
 */
namespace Nibelung.Domain.DataTypes
{
    public class PublicTargetAddressDataType : AddressBaseDataType
    {
        public PublicTargetAddressDataType(byte[] rawData)
            : base(DataFieldType.PublicTargetAddress, AddressType.PublicDeviceAddress, rawData)
        {
        }

        public PublicTargetAddressDataType(AddressWithoutType[] addresses)
            : base(DataFieldType.PublicTargetAddress, AddressType.PublicDeviceAddress, addresses)
        {
        }
    }
}
