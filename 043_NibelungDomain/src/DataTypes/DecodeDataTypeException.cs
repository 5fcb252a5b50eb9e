using System;

namespace Nibelung.Domain.DataTypes
{
    /// <inheritdoc />
    /// <summary>
    /// An exception that indicates errors in parsing of advertise data containing BLE Data type.
    /// </summary>
    [Serializable]
    public class DecodeDataTypeException : Exception
    {
        /// <inheritdoc />
        public DecodeDataTypeException()
        {
        }

        /// <inheritdoc />
        public DecodeDataTypeException(string message)
            : base(message)
        {
        }

        /// <inheritdoc />
        public DecodeDataTypeException(string message, params object[] args)
            : base(string.Format(message, args))
        {
        }

        /// <inheritdoc />
        public DecodeDataTypeException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <inheritdoc />
        protected DecodeDataTypeException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
