/*
 * Exception thrown when a waiter is aborted, as WaitForL2CapResponse.CheckAborted does. It derives
 * from HciException, so handlers for that base catch it too. The format overload builds its
 * message through ExceptionHelpers.SafeStringFormat, and the protected constructor supports
 * serialization.
 */
using System;
using System.Runtime.Serialization;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Core;

namespace CyveZo.Nibelung.Communication.Base.L2CAP
{
    [Serializable]
    public class L2CapWaitAbortException : HciException
    {
        public L2CapWaitAbortException()
        {
        }

        public L2CapWaitAbortException(string message) : base(message)
        {
        }

        public L2CapWaitAbortException(string message, Exception inner) : base(message, inner)
        {
        }

        public L2CapWaitAbortException(string format, params object[] args)
            : base(ExceptionHelpers.SafeStringFormat(format, args))
        {
        }

        protected L2CapWaitAbortException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
