/*
 * Exception carrying an HciErrorCode next to its message. The code is set by one constructor, kept
 * across serialization as a single byte, and turned into readable text on demand through
 * ErrorMessage.
 */
using System;
using System.Runtime.Serialization;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.SMP.Exceptions
{
    [Serializable]
    public class SmpDeviceException : SmpException
    {
        public HciErrorCode ErrorCode { get; }

        /// <summary>
        /// Cache for ErrorMessage; since ErrorCode never changes after construction, the text built
        /// on first access stays valid.
        /// </summary>
        private string _errorMessage;
        public virtual string ErrorMessage => _errorMessage ?? (_errorMessage = $"{HciErrorCodeMapper.MapErrorCodeToString(ErrorCode)} (0x{ErrorCode:X})");

        public SmpDeviceException()
        {
        }

        public SmpDeviceException(string message) : base(message)
        {
        }

        /// <summary>
        /// This is the only constructor that sets ErrorCode; every other one leaves it at the enum
        /// default, which ErrorMessage then maps like any other code.
        /// </summary>
        public SmpDeviceException(HciErrorCode errorCode, string format, params object[] args) : base(ExceptionHelpers.SafeStringFormat(format, args))
        {
            ErrorCode = errorCode;
        }

        public SmpDeviceException(string format, params object[] args) : base(ExceptionHelpers.SafeStringFormat(format, args))
        {
        }

        public SmpDeviceException(string message, Exception inner) : base(message, inner)
        {
        }

        protected SmpDeviceException(SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
            ErrorCode = (HciErrorCode)info.GetByte(nameof(ErrorCode));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null) throw new ArgumentNullException(nameof(info));

            base.GetObjectData(info, context);

            // Stored as a byte to match the GetByte read in the serialization constructor.
            info.AddValue(nameof(ErrorCode), (byte) ErrorCode, typeof(byte));
        }
    }
}
