/*
 * Common base for advertising data fields. Each one holds its field type, a display name from
 * DataFieldTypeMapper and its payload bytes, and can pack itself into a length, type, payload
 * record.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CyveZo.Nibelung.Core;

namespace Nibelung.Domain.DataTypes
{
    public abstract class BaseDataType
    {
        public DataFieldType DataFieldType { get; }

        public string Name { get; protected set; }

        public IReadOnlyCollection<byte> RawData { get; protected set; }

        /// <summary>
        /// Chains to the type-only constructor first, then copies the payload so later changes to
        /// the caller's array do not reach RawData.
        /// </summary>
        protected BaseDataType(DataFieldType dataFieldType, byte[] rawData) : this(dataFieldType)
        {
            if (rawData == null)
            {
                throw new ArgumentNullException(nameof(rawData));
            }

            Name = DataFieldTypeMapper.MapDataTypeToString(DataFieldType);
            RawData = rawData.ToArray();
        }

        /// <summary>
        /// Leaves RawData unset. A subclass that uses this constructor must assign RawData itself,
        /// because Pack reads RawData.Count.
        /// </summary>
        protected BaseDataType(DataFieldType dataFieldType)
        {
            DataFieldType = dataFieldType;
            Name = DataFieldTypeMapper.MapDataTypeToString(DataFieldType);
        }

        public virtual byte[] Pack()
        {
            // The length byte counts the type byte plus the payload, so a two-byte payload packs
            // as 03, type, d0, d1.
            return StructPack.Pack("BBb", (byte)(1 + RawData.Count), (byte)DataFieldType, RawData);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (int)DataFieldType;

                if (RawData != null)
                {
                    foreach (var item in RawData)
                    {
                        // Folds each byte into a seed taken from the field type. For example, type
                        // 1 with payload 02 gives 1*31 ^ 2 = 29.
                        hashCode = (hashCode * 31) ^ item;
                    }
                }

                return hashCode;
            }
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return Name;
        }
    }
}
