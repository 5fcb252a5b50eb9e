/*
 * Decodes and encodes a data field made of six-byte device addresses, all tagged with one address
 * type that the subclass chooses. Decoding cuts the payload into six-byte groups and reverses each
 * group into an Address. Encoding reverses each AddressWithoutType's bytes back into the payload,
 * so the two constructors use the same byte order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CyveZo.Nibelung.Core;

namespace Nibelung.Domain.DataTypes
{
    public abstract class AddressBaseDataType : BaseDataType
    {
        public IReadOnlyCollection<Address> Addresses { get; }

        protected AddressBaseDataType(DataFieldType dataFieldType, AddressType addressType, byte[] rawData)
            : base(dataFieldType, rawData)
        {
            var addresses = new List<Address>();

            var idx = 0;
            // Only whole six-byte groups are consumed. For a 13-byte payload the loop stops at idx
            // 12 and the size check below throws. An empty payload gives an empty list.
            while (rawData.Length - idx >= 6)
            {
                var address = new Address(addressType, rawData.Skip(idx).Take(6).Reverse().ToArray());
                addresses.Add(address);

                idx += 6;
            }

            if (idx != rawData.Length)
            {
                throw new DecodeDataTypeException("Incorrect size: {0}", rawData.Length);
            }

            Addresses = addresses;
        }

        protected AddressBaseDataType(DataFieldType dataFieldType, AddressType addressType, AddressWithoutType[] addresses)
            : base(dataFieldType)
        {
            if (addresses == null)
            {
                throw new ArgumentNullException(nameof(addresses));
            }

            Addresses = addresses.Select(a => Address.FromAddress(a, addressType)).ToList();

            // Uses one 'b' format code per address, each paired with that address's reversed
            // bytes.
            RawData = StructPack.Pack(new string('b', addresses.Length),
                addresses.Select(u => u.ToByteArray().Reverse()));
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return string.Join(", ", Addresses.Select(a => a.AddressBytesAsString()));
        }
    }
}
