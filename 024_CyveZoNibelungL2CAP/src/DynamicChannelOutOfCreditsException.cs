/*
 * Exception thrown when a send needs more partitions than there are destination credits. It
 * derives from HciException, and its format-and-arguments constructor builds the message through
 * ExceptionHelpers.SafeStringFormat.
 */
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Core;
using System;
using System.Runtime.Serialization;

namespace CyveZo.Nibelung.L2CAP
{
    [Serializable]
    public class DynamicChannelOutOfCreditsException : HciException
    {
        public DynamicChannelOutOfCreditsException () { }

        public DynamicChannelOutOfCreditsException(string message)
            : base(message) { }

        public DynamicChannelOutOfCreditsException(string format, params object[] args)
            : base(ExceptionHelpers.SafeStringFormat(format, args)) { }

        public DynamicChannelOutOfCreditsException (string message, Exception inner)
            : base(message, inner) { }

        protected DynamicChannelOutOfCreditsException (
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }

    }
}
