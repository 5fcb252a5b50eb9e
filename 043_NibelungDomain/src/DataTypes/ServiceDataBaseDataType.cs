/*
 * Each service data field pairs a UUID with the bytes that follow it. The non-generic base lets
 * code hold any service-data field without naming its UUID type. The generic layer decodes the
 * leading 16-, 32- or 128-bit UUID, keeps the rest as ServiceData, and caches its hex text
 * whenever ServiceData is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CyveZo.Nibelung.Core;

namespace Nibelung.Domain.DataTypes
{
    public abstract class ServiceDataBaseDataType : BaseDataType
    {
        protected ServiceDataBaseDataType(DataFieldType dataFieldType, byte[] rawData)
            : base(dataFieldType, rawData)
        {
        }

        protected ServiceDataBaseDataType(DataFieldType dataFieldType)
            : base(dataFieldType)
        {
        }
    }

    public abstract class ServiceDataBaseDataType<T> : ServiceDataBaseDataType
        where T : Uuid
    {
        private IReadOnlyCollection<byte> _serviceData;

        protected string ServiceDataAsString { get; private set; }

        public T Uuid { get; protected set; }

        public IReadOnlyCollection<byte> ServiceData
        {
            get => _serviceData;
            // Setting ServiceData through this setter keeps ServiceDataAsString in step with the
            // bytes, so subclasses should assign ServiceData rather than the backing field.
            protected set
            {
                _serviceData = value;
                ServiceDataAsString = _serviceData.ToHexString(false);
            }
        }

        protected ServiceDataBaseDataType(DataFieldType dataFieldType, byte[] rawData, int bitSize)
            : base(dataFieldType, rawData)
        {
            if (rawData == null)
            {
                throw new ArgumentNullException(nameof(rawData));
            }
            if (bitSize != 16 && bitSize != 32 && bitSize != 128)
            {
                throw new DecodeDataTypeException("Must be either 16, 32 or 128 bits");
            }

            // A 16-bit UUID takes 2 bytes, so a 5-byte payload gives a 2-byte UUID and 3 bytes of
            // service data.
            var length = bitSize / 8;
            if (rawData.Length < length)
            {
                throw new DecodeDataTypeException("Expected at least {0} bytes for UUID (got {1})", length, rawData.Length);
            }

            // The as cast gives null if Uuid.Create returns a type other than T.
            Uuid = Nibelung.Domain.Uuid.Create(rawData, 0, bitSize) as T;
            var remainingData = rawData.Skip(length).ToArray();
            ServiceData = remainingData;
        }

        /// <summary>
        /// Leaves Uuid and ServiceData for the subclass to assign, as ServiceData16DataType does.
        /// </summary>
        protected ServiceDataBaseDataType(DataFieldType dataFieldType)
            : base(dataFieldType)
        {
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"UUID: {Uuid}, Service Data: {ServiceDataAsString}";
        }
    }
}
