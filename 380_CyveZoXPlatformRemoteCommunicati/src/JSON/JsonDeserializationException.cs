/*
 * Exception raised when JSON cannot be mapped to a message type, optionally wrapping the error
 * that caused it.
 */
using System;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.JSON
{
    public class JsonDeserializationException : Exception
    {
        public JsonDeserializationException()
        {
        }

        public JsonDeserializationException(string message) : base(message)
        {
        }

        public JsonDeserializationException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
