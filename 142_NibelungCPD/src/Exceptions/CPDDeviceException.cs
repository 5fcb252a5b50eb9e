/*
 * Reports device errors as a CPDException subtype with no extra state, and offers a format
 * overload that builds its message before passing it to the base.
 */
namespace Nibelung.CPD.Exceptions
{
    using System;
    using System.Runtime.Serialization;
    using CyveZo.Nibelung.Core;

    [Serializable]
    public class CPDDeviceException : CPDException
    {
        public CPDDeviceException()
        {
        }

        public CPDDeviceException(string message)
            : base(message)
        {
        }

        public CPDDeviceException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// A call with a single string binds to the message overload and a string plus an Exception
        /// binds to the inner-exception overload, so only other argument lists reach this
        /// formatting path.
        /// </summary>
        public CPDDeviceException(string format, params Object[] args) :
            base(ExceptionHelpers.SafeStringFormat(format, args))
        {
        }

        protected CPDDeviceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
