/*
 * Lola exception that can carry a LoLaStatusCode and a readable text for it. StatusCode is set
 * only by the constructors that take one, and the others leave it at the enum default.
 * StatusMessage maps the code to text through LolaStatusCodeMapper on first read and caches the
 * result. The code itself is serialized as a single byte.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using CyveZo.Ratatosk.FittingDongleDriver.LolaService;
using CyveZo.Ratatosk.Helpers;

namespace CyveZo.Ratatosk
{
    [ExcludeFromCodeCoverage]
    [Serializable]
    public class LolaOperationException : LolaException
    {
        /// <summary>
        /// Cache for StatusMessage. It is not serialized, so after deserialization it is rebuilt
        /// from StatusCode on the first read.
        /// </summary>
        private string _statusMessage;
        public LoLaStatusCode StatusCode { get; private set; }

        public virtual string StatusMessage
        {
            [DebuggerStepThrough]
            get { return _statusMessage ?? (_statusMessage = LolaStatusCodeMapper.MapErrorCodeToStringEx(StatusCode)); }
        }

        public LolaOperationException()
        {
        }
        /// <summary>
        /// The mapped text becomes Message, so Message and StatusMessage agree for this
        /// constructor. The other status-code constructors keep the caller's message instead.
        /// </summary>
        public LolaOperationException(Side side, LoLaStatusCode statusCode) : base(side, LolaStatusCodeMapper.MapErrorCodeToStringEx(statusCode))
        {
            StatusCode = statusCode;
        }
        public LolaOperationException(string message) : base(message)
        {
        }
        public LolaOperationException(Side side, string message) : base(side, message)
        {
        }
        public LolaOperationException(Side side, LoLaStatusCode statusCode, string message) : base(side, message)
        {
            StatusCode = statusCode;
        }
        public LolaOperationException(string message, Exception inner) : base(message, inner)
        {
        }
        public LolaOperationException(Side side, string message, Exception inner) : base(side, message, inner)
        {
        }
        public LolaOperationException(Side side, LoLaStatusCode statusCode, string message, Exception inner) : base(side, message, inner)
        {
            StatusCode = statusCode;
        }

        /// <summary>
        /// Formats the message here with SafeStringFormat. A single string with no args binds to
        /// the plain message overload above.
        /// </summary>
        public LolaOperationException(string format, params object[] args)
            : base(format.SafeStringFormat(args))
        {
        }

        public LolaOperationException(Side side, string format, params object[] args)
            : base(side, format.SafeStringFormat(args))
        {
        }

        public LolaOperationException(Side side, LoLaStatusCode statusCode, string format, params object[] args)
            : base(side, format.SafeStringFormat(args))
        {
            StatusCode = statusCode;
        }

        protected LolaOperationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Must read the same key and byte width that GetObjectData writes below. The cast
            // keeps codes from 0 to 255 intact.
            StatusCode = (LoLaStatusCode) info.GetByte(nameof(StatusCode));
        }

        #region Serialization Helpers

        [System.Security.SecurityCritical] // overrides indirectly SecurityCritical members
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null) throw new System.ArgumentNullException(nameof(info));
            base.GetObjectData(info, context);
            info.AddValue(nameof(StatusCode), (byte)StatusCode);
        }

        #endregion
    }
}
