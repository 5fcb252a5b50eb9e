/*
 * Exception types for LE credit-based connection failures, all derived from HciException through
 * LeCreditBasedConnectionException. The request variant adds the remote's result code and
 * serialises it as a ushort under "ErrorCode". The timeout and data-size variants add no data. The
 * format constructors build their message with ExceptionHelpers.SafeStringFormat.
 */
using System;
using System.Runtime.Serialization;
using CyveZo.Nibelung.Communication.Base.L2CAP.Response;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Core;

namespace CyveZo.Nibelung.L2CAP.Signalling
{
    [Serializable]
    public class LeCreditBasedConnectionException : HciException
    {
        public LeCreditBasedConnectionException()
        {
        }

        public LeCreditBasedConnectionException(string message) : base(message)
        {
        }

        public LeCreditBasedConnectionException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// A call with only a string binds to the single-string overload, not this one. ("x", 5)
        /// binds here and formats "x" with 5.
        /// </summary>
        public LeCreditBasedConnectionException(string format, params object[] args)
            : this(ExceptionHelpers.SafeStringFormat(format, args))
        {
        }

        /// <summary>
        /// The inner exception comes first, which keeps this overload apart from the (string,
        /// Exception) one, e.g. (e, "Error: {0}", e.Message).
        /// </summary>
        public LeCreditBasedConnectionException(Exception inner, string format, params object[] args)
            : this(ExceptionHelpers.SafeStringFormat(format, args), inner)
        {
        }

        // This constructor is needed for serialization.
        protected LeCreditBasedConnectionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class LeCreditBasedConnectionRequestException : LeCreditBasedConnectionException
    {
        /// <summary>
        /// Constructors that take no result code leave this at the enum's default value.
        /// </summary>
        public LeCreditBasedConnectionResult ErrorCode { get; private set; }

        public LeCreditBasedConnectionRequestException()
        {
        }

        public LeCreditBasedConnectionRequestException(string message)
            : base(message)
        {
        }

        public LeCreditBasedConnectionRequestException(string message, LeCreditBasedConnectionResult errorCode)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public LeCreditBasedConnectionRequestException(string message, Exception inner) : base(message, inner)
        {
        }

        // This constructor is needed for serialization with added data
        protected LeCreditBasedConnectionRequestException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Read as a UInt16 and cast back, matching the ushort that GetObjectData writes.
            ErrorCode = (LeCreditBasedConnectionResult) info.GetUInt16("ErrorCode");
        }

        // the serialization can be overwritten to ensure additional fields are serialized
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null) throw new ArgumentNullException(nameof(info));

            base.GetObjectData(info, context);
            // Stored as ushort so the serialisation constructor can read it with GetUInt16.
            info.AddValue("ErrorCode", (ushort) ErrorCode, typeof(ushort));
        }
    }

    /// <summary>
    /// L2CapSignallingController rethrows this type unchanged after releasing the CID instead of
    /// wrapping it.
    /// </summary>
    [Serializable]
    public class LeCreditBasedTimeoutException : LeCreditBasedConnectionException
    {
        public LeCreditBasedTimeoutException()
        {
        }

        public LeCreditBasedTimeoutException(string message)
            : base(message)
        {
        }

        public LeCreditBasedTimeoutException(string message, Exception inner) : base(message, inner)
        {
        }

        // This constructor is needed for serialization.
        protected LeCreditBasedTimeoutException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class LeCreditBasedConnectionDataSizeException : LeCreditBasedConnectionException
    {
        public LeCreditBasedConnectionDataSizeException()
        {
        }

        public LeCreditBasedConnectionDataSizeException(string message)
            : base(message)
        {
        }

        public LeCreditBasedConnectionDataSizeException(string message, Exception inner) : base(message, inner)
        {
        }

        // This constructor is needed for serialization.
        protected LeCreditBasedConnectionDataSizeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
