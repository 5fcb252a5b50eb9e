/*
 * Decodes a field holding a list of 16-, 32- or 128-bit UUIDs. The generic constructor slices the
 * raw bytes into fixed-size chunks, creates one Uuid per chunk and stores the same array in both
 * Uuids and RawUuids. The non-generic base checks the bit size and supplies equality. Two lists
 * are equal when their field type, bit size and raw bytes match, but the hash is built from the
 * parsed UUIDs, so it depends on RawUuids being set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Nibelung.Domain.DataTypes
{
    public abstract class UuidListBaseType : BaseDataType
    {
        public IReadOnlyCollection<Uuid> RawUuids { get; protected set; }

        public int BitSize { get; }

        protected UuidListBaseType(DataFieldType dataFieldType, byte[] rawData, int bitSize) : base(dataFieldType, rawData)
        {
            switch (bitSize)
            {
                case 16:
                case 32:
                case 128:
                    this.BitSize = bitSize;
                    break;

                default:
                    throw new DecodeDataTypeException("Must be either 16, 32 or 128 bits");
            }
        }

        /// <summary>
        /// This path takes no bytes and accepts any bit size. RawUuids stays null unless a subclass
        /// sets it, and in that case GetHashCode skips the UUIDs.
        /// </summary>
        protected UuidListBaseType(DataFieldType dataFieldType, int bitSize) : base(dataFieldType)
        {
            this.BitSize = bitSize;
        }

        protected bool Equals(UuidListBaseType other)
        {
            if (other == null) return false;
            if (this.DataFieldType != other.DataFieldType) return false;
            if (this.BitSize != other.BitSize) return false;
            return this.RawData.SequenceEqual(other.RawData);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((UuidListBaseType)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = base.GetHashCode();
                hashCode = (hashCode * 397) ^ BitSize;
                hashCode = (hashCode * 397) ^ (int)DataFieldType;
                if (RawUuids != null)
                {
                    foreach (Uuid u in RawUuids)
                    {
                        hashCode = (hashCode * 397) ^ u.GetHashCode();
                    }
                }
                return hashCode;
            }
        }

        public static bool operator ==(UuidListBaseType left, UuidListBaseType right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(UuidListBaseType left, UuidListBaseType right)
        {
            return !Equals(left, right);
        }
    }

    public abstract class UuidListBaseType<T> : UuidListBaseType
        where T : Uuid
    {
        public IReadOnlyCollection<T> Uuids { get; protected set; }

        protected UuidListBaseType(DataFieldType dataFieldType, byte[] rawData, int bitSize) : base(dataFieldType, rawData, bitSize)
        {
            if (rawData == null) throw new ArgumentNullException(nameof(rawData));
            int uuidSizeByte = bitSize / 8;

            List<T> uuids = new List<T>();
            int i;
            // The loop stops once fewer bytes than one chunk remain. With 16 bits and 5 bytes it
            // reads chunks at 0 and 2, leaves i at 4, and the check below throws. Six bytes give
            // three UUIDs with i = 6, and an empty array gives an empty list.
            for (i = 0; rawData.Length - i >= uuidSizeByte; i += uuidSizeByte)
            {
                // The as cast yields null instead of throwing when Create returns a Uuid that is
                // not a T, and that null is added to the list.
                T uuid = Uuid.Create(rawData, i, bitSize) as T;
                uuids.Add(uuid);
            }

            if (i != rawData.Length) throw new DecodeDataTypeException($"Incorrect size: {rawData.Length} (expected multiple of {uuidSizeByte})");

            Uuids = uuids.ToArray();
            RawUuids = Uuids;
        }

        protected UuidListBaseType(DataFieldType dataFieldType, int bitSize) : base(dataFieldType, bitSize)
        {
        }

        private string _asString;

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return _asString ?? (_asString = string.Join(", ", Uuids.Select(u => u.ToString())));
        }
    }
}
