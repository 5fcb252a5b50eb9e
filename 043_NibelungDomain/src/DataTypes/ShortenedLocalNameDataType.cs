/*
 * Wraps a shortened local name field, built either from received bytes decoded by
 * ParseBtUtf8String or from a string encoded as ASCII bytes. In both cases LocalName is trimmed,
 * but the raw bytes are kept as given.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using CyveZo.Nibelung.Core;

namespace Nibelung.Domain.DataTypes
{
    public class ShortenedLocalNameDataType : BaseDataType
    {
        public string LocalName { get; }

        public System.Collections.Generic.IReadOnlyCollection<byte> Value => RawData;

        public ShortenedLocalNameDataType(byte[] data) : base(DataFieldType.ShortenedLocalName, data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            LocalName = ParsingHelpers.ParseBtUtf8String(data).Trim();
        }

        /// <summary>
        /// RawData is the ASCII encoding of the untrimmed string, so " ab " stores four bytes while
        /// LocalName is "ab". The encoder replaces characters outside ASCII.
        /// </summary>
        public ShortenedLocalNameDataType(string localName) : base(DataFieldType.ShortenedLocalName, Encoding.ASCII.GetBytes(localName))
        {
            if (localName == null) throw new ArgumentNullException(nameof(localName));
            LocalName = localName.Trim();
        }

        protected bool Equals(ShortenedLocalNameDataType other)
        {
            // The comparison runs through the overloaded operator, which falls through to
            // object.Equals and returns false for a null other without calling back into this
            // method.
            if (other == (ShortenedLocalNameDataType)null) return false;
            // The name must match ignoring case, and the byte sequence must match exactly. So two
            // names that differ only in case but carry different bytes are unequal.
            return string.Equals(LocalName, other.LocalName, StringComparison.OrdinalIgnoreCase) && Value.SequenceEqual(other.Value);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((ShortenedLocalNameDataType)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = base.GetHashCode();
                hashCode = (hashCode * 397) ^ (LocalName != null ? LocalName.GetHashCode() : 0);
                foreach (var b in Value)
                {
                    hashCode = (hashCode * 31) ^ b;
                }
                return hashCode;
            }
        }

        public static bool operator ==(ShortenedLocalNameDataType left, ShortenedLocalNameDataType right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ShortenedLocalNameDataType left, ShortenedLocalNameDataType right)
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
