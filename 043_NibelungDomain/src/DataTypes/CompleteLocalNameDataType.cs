/*
 * Holds a device's complete local name, either decoded from the payload by ParsingHelpers and
 * trimmed, or built from a string. Equality compares the names without regard to case and also
 * requires identical raw bytes. The == and != operators go through that Equals.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using CyveZo.Nibelung.Core;

namespace Nibelung.Domain.DataTypes
{
    public class CompleteLocalNameDataType : BaseDataType
    {
        public string LocalName { get; }

        public IReadOnlyCollection<byte> Value => RawData;

        public CompleteLocalNameDataType(byte[] data)
            : base(DataFieldType.CompleteLocalName, data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // After trimming, LocalName can be shorter than the bytes kept in Value, which still
            // include any surrounding whitespace.
            LocalName = ParsingHelpers.ParseBtUtf8String(data).Trim();
        }

        public CompleteLocalNameDataType(string localName)
            : base(DataFieldType.CompleteLocalName, Encoding.ASCII.GetBytes(localName))
        {
            if (localName == null)
            {
                throw new ArgumentNullException(nameof(localName));
            }

            LocalName = localName.Trim();
            // Replaces the ASCII bytes stored by the base constructor with ParsingHelpers'
            // encoding of the trimmed name, so RawData and Pack match LocalName.
            RawData = ParsingHelpers.ConvertUtf8StringToBytes(LocalName);
        }

        protected bool Equals(CompleteLocalNameDataType other)
        {
            if (other == null)
            {
                return false;
            }

            // Both checks must pass. The name comparison ignores case, but the byte comparison
            // does not.
            return string.Equals(LocalName, other.LocalName, StringComparison.OrdinalIgnoreCase) &&
                   Value.SequenceEqual(other.Value);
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

            return Equals((CompleteLocalNameDataType) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Starts from the base hash, which already includes the field type and payload. It
                // then mixes in the name's hash and the payload bytes again.
                var hashCode = base.GetHashCode();
                hashCode = (hashCode * 397) ^ (LocalName != null ? LocalName.GetHashCode() : 0);
                foreach (var item in Value)
                {
                    hashCode = (hashCode * 31) ^ item;
                }

                return hashCode;
            }
        }

        public static bool operator ==(CompleteLocalNameDataType left, CompleteLocalNameDataType right)
        {
            // The static object.Equals returns true for two nulls and false for one null;
            // otherwise it calls the overridden Equals.
            return Equals(left, right);
        }

        public static bool operator !=(CompleteLocalNameDataType left, CompleteLocalNameDataType right)
        {
            return !Equals(left, right);
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return LocalName;
        }
    }
}
