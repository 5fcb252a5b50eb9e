/*
 * Decodes a seven-byte LE device address field: six address bytes in payload order, then a byte
 * whose lowest bit picks the address type.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Nibelung.Domain.DataTypes
{
    public class LeDeviceAddressDataType : BaseDataType
    {
        public Address Address { get; }

        public LeDeviceAddressDataType(byte[] rawData)
            : base(DataFieldType.LEBTDeviceAddress, rawData)
        {
            if (rawData.Length != 7)
            {
                throw new DecodeDataTypeException("Incorrect size: {0}", rawData.Length);
            }

            // Only bit 0 matters. Bytes 0x01 and 0x03 give a random address, while 0x00 and 0x02
            // give a public one.
            var addressType = ((rawData[6] & 1) == 1)
                ? AddressType.RandomDeviceAddress
                : AddressType.PublicDeviceAddress;

            Address = new Address(addressType, rawData.Take(6).ToArray());
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return Address.ToString();
        }
    }
}
