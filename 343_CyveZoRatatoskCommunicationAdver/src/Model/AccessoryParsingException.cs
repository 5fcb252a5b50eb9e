/*
 * Exception type that adds no state of its own and forwards each constructor to the matching
 * Exception constructor.
 */
using System;
using System.Runtime.Serialization;

namespace CyveZo.Ratatosk.Communication.Advertisement.Model
{
    [Serializable]
    public class AccessoryParsingException : Exception
    {
        public AccessoryParsingException()
        {
        }

        public AccessoryParsingException(string message)
            : base(message)
        {
        }

        public AccessoryParsingException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Deserialization constructor paired with the Serializable attribute, so base exception
        /// state can be restored when an instance is deserialized.
        /// </summary>
        protected AccessoryParsingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
