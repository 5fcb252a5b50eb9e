/*
 * Splits manufacturer-specific data into a two-byte company identifier and the bytes that follow,
 * and rebuilds the payload from those two parts. Equality and hashing cover the company code and
 * the additional bytes. ToString prints the extra bytes as hex.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CyveZo.Nibelung.Core;

namespace Nibelung.Domain.DataTypes
{
    public class ManufacturerSpecificDataType : BaseDataType
    {
        /// <summary>
        /// Every instance decoded from a two-byte payload shares this buffer, so those instances
        /// expose one empty collection instead of each allocating a new one.
        /// </summary>
        private static readonly byte[] EmptyBuffer = new byte[0];

        public ushort CompanyIdentifierCode { get; }

        public IReadOnlyCollection<byte> AdditionalData { get; }

        public ManufacturerSpecificDataType(byte[] data)
            : base(DataFieldType.ManufacturerSpecificData, data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // Fewer than two bytes cannot hold the company code, so the payload is rejected.
            if (data.Length < 2)
            {
                throw new DecodeDataTypeException("Incorrect size: {0}", data.Length);
            }

            // BitConverter reads in host byte order. On a little-endian host, 4C 00 02 15 gives
            // code 0x004C (76) and additional data 02 15.
            CompanyIdentifierCode = BitConverter.ToUInt16(data, 0);
            AdditionalData = (data.Length == 2)
                ? EmptyBuffer
                : data.Skip(2).Take(data.Length - 2).ToArray();
        }

        public ManufacturerSpecificDataType(ushort companyIdentifierCode, byte[] additionalData)
            : base(DataFieldType.ManufacturerSpecificData)
        {
            if (additionalData == null)
            {
                throw new ArgumentNullException(nameof(additionalData));
            }

            CompanyIdentifierCode = companyIdentifierCode;
            // Copies the caller's array so later changes to it do not alter AdditionalData or
            // RawData.
            AdditionalData = additionalData.ToArray();

            // Writes the company code as two bytes in host byte order, followed by the additional bytes.
            RawData = BitConverter.GetBytes(CompanyIdentifierCode).Concat(AdditionalData).ToArray();
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Starts from the base hash of field type and payload, then mixes in the company
                // code and each additional byte.
                var hashCode = base.GetHashCode();
                hashCode = (hashCode * 397) ^ (Name != null ? CompanyIdentifierCode.GetHashCode() : 0);
                foreach (var item in AdditionalData)
                {
                    hashCode = (hashCode * 31) ^ item;
                }

                return hashCode;
            }
        }

        protected bool Equals(ManufacturerSpecificDataType other)
        {
            if (other == null)
            {
                return false;
            }

            // The company code must match, and so must every additional byte in order.
            return CompanyIdentifierCode == other.CompanyIdentifierCode &&
                   AdditionalData.SequenceEqual(other.AdditionalData);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((ManufacturerSpecificDataType) obj);
        }

        public static bool operator ==(ManufacturerSpecificDataType left, ManufacturerSpecificDataType right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ManufacturerSpecificDataType left, ManufacturerSpecificDataType right)
        {
            return !Equals(left, right);
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            var hexString = string.Join(" ", AdditionalData.Select(a => a.ToString("X2")));
            // Ten or more extra bytes get a count suffix, so twelve bytes print their hex followed
            // by " (12 bytes)".
            var additionalInfo = AdditionalData.Count < 10 ? "" : $" ({AdditionalData.Count} bytes)";
            return $"Company Identifier Code: {CompanyIdentifierCode}, Additional Data: [{hexString}{additionalInfo}]";
        }
    }
}
