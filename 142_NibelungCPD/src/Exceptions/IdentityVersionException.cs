/*
 * Narrows InvalidDeviceIdentityException to identity version problems. Its format constructor
 * formats with SafeStringFormat and passes the finished text to the base's message constructor,
 * since that base has no format overload.
 */
namespace Nibelung.CPD.Exceptions
{
    using System;
    using System.Runtime.Serialization;
    using CyveZo.Nibelung.Core;

    [Serializable]
    public class IdentityVersionException : InvalidDeviceIdentityException
    {
        public IdentityVersionException()
        {
        }

        public IdentityVersionException(string message)
            : base(message)
        {
        }

        public IdentityVersionException(string message, Exception inner)
            : base(message, inner)
        {
        }

        public IdentityVersionException(string format, params object[] args)
            : base(ExceptionHelpers.SafeStringFormat(format, args))
        {
        }

        protected IdentityVersionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
