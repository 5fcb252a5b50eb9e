/*
 * Holds one manufacturer-specific advertisement entry as a 16-bit company code plus its trailing
 * bytes, built either from separate parts or from a raw payload. Equality, hashing and the == and
 * != operators all compare the code and the byte sequence by value, so two instances with equal
 * contents match.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace CyveZo.Ratatosk.Communication.Advertisement.AD.Types
{
    /// <summary>
    /// Manufacturer Specific Data as defined in Core Spec, Vol 3, Part C, [Section 8](https://www.bluetooth.com/specifications/assigned-numbers/) AD type 0xFF
    /// </summary>
    public class ManufacturerSpecificData
    {
        public int CompanyIdentifierCode { get; }
        public System.Collections.Generic.IReadOnlyCollection<byte> AdditionalData { get; }

        public ManufacturerSpecificData(int companyIdentifierCode, byte[] additionalData)
        {
            if (additionalData == null)
            {
                throw new ArgumentNullException(nameof(additionalData));
            }

            CompanyIdentifierCode = companyIdentifierCode;
            // ToArray makes a new array, so later writes to the caller's array do not change this
            // instance.
            AdditionalData = additionalData.ToArray();
        }

        public ManufacturerSpecificData(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (data.Length < 2)
            {
                throw new ArgumentException("Manufacturer Specific Data must be at least 2 bytes in length", nameof(data));
            }

            // The first two bytes form the code in the machine's byte order; on a little-endian
            // host, bytes 4C 00 give 76.
            CompanyIdentifierCode = BitConverter.ToUInt16(data, 0);
            // A payload of exactly two bytes yields an empty collection; otherwise every byte from
            // index 2 onward is kept.
            AdditionalData = data.Length < 3 ? Array.Empty<byte>() : data.Skip(2).Take(data.Length - 2).ToArray();
        }

        public override int GetHashCode()
        {
            var hashCode = CompanyIdentifierCode.GetHashCode();
            foreach (var b in AdditionalData)
            {
                // Each byte is folded in order, so reordered data usually hashes differently; code
                // 76 with bytes [1, 2] gives 2357, then 73065. Overflow wraps in the default
                // unchecked context.
                hashCode = (hashCode * 31) ^ b;
            }
            return hashCode;
        }

        protected bool Equals(ManufacturerSpecificData other)
        {
            if (other == null)
            {
                return false;
            }

            return CompanyIdentifierCode == other.CompanyIdentifierCode && AdditionalData.SequenceEqual(other.AdditionalData);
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

            // Requiring the exact same runtime type keeps equality symmetric when derived classes
            // exist.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((ManufacturerSpecificData)obj);
        }

        public static bool operator ==(ManufacturerSpecificData left, ManufacturerSpecificData right)
        {
            // This resolves to the static object.Equals, which treats two nulls as equal and one
            // null as unequal, then calls the virtual Equals override.
            return Equals(left, right);
        }

        public static bool operator !=(ManufacturerSpecificData left, ManufacturerSpecificData right)
        {
            return !Equals(left, right);
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            var additionalDataString = string.Join(" ", AdditionalData.Select(a => a.ToString("X2")));
            // From ten bytes up the count is appended, though every byte is still listed.
            var additionalDataSuffix = AdditionalData.Count < 10 ? "" : $" ({AdditionalData.Count} bytes)";
            return $"Company Identifier Code: {CompanyIdentifierCode}, Additional Data: [{additionalDataString}{additionalDataSuffix}]";
        }
    }
}
