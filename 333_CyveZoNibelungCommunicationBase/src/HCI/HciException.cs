using System;
using System.Runtime.Serialization;
using CyveZo.Nibelung.Core;

namespace CyveZo.Nibelung.Communication.Base.HCI
{
    /// <summary>
    /// An error in the HCI layer.
    /// </summary>
    [Serializable]
    public class HciException : Exception
    {
        public HciException()
        {
        }

        public HciException(string message)
            : base(message)
        {
        }

        public HciException(string message, Exception inner)
            : base(message, inner)
        {
        }

        public HciException(string format, params object[] args)
            : base(ExceptionHelpers.SafeStringFormat(format, args))
        {
        }

        protected HciException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
