/*
 * Exception thrown when the wait for an L2CAP command's send or completion runs out of time, as
 * WaitForL2CapResponse does. It derives from HciException, so handlers for that base catch it too.
 * The format overload builds its message through ExceptionHelpers.SafeStringFormat, and the
 * protected constructor supports serialization.
 */
using System;
using System.Runtime.Serialization;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Core;

namespace CyveZo.Nibelung.Communication.Base.L2CAP
{
    [Serializable]
    public class L2CapWaitTimeoutException : HciException
    {
        public L2CapWaitTimeoutException()
        {
        }

        public L2CapWaitTimeoutException(string message) : base(message)
        {
        }

        public L2CapWaitTimeoutException(string message, Exception inner) : base(message, inner)
        {
        }

        public L2CapWaitTimeoutException(string format, params object[] args) : base(ExceptionHelpers.SafeStringFormat(format, args))
        {
        }

        protected L2CapWaitTimeoutException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
