/*
 * Lists random target addresses. The address base decodes six-byte groups or encodes given
 * addresses, and always tags them as random device addresses.
 */
namespace Nibelung.Domain.DataTypes
{
    public class RandomTargetAddressDataType : AddressBaseDataType
    {
        public RandomTargetAddressDataType(byte[] rawData)
            : base(DataFieldType.RandomTargetAddress, AddressType.RandomDeviceAddress, rawData)
        {
        }

        public RandomTargetAddressDataType(AddressWithoutType[] addresses)
            : base(DataFieldType.RandomTargetAddress, AddressType.RandomDeviceAddress, addresses)
        {
        }
    }
}
