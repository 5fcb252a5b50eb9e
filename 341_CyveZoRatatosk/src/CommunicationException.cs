using System;
using System.Runtime.Serialization;
using System.Security;
using CyveZo.Ratatosk.Communication.Properties;
using CyveZo.Ratatosk.Helpers;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// This is a general communication exception indicating that something went wrong.
    /// Please refer to the inner exception of this exception for more specific information, since this exception is a general exception. 
    /// </summary>
    [Serializable]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class CommunicationException : RatatoskException
    {
        /// <summary>
        /// Side of device which (may be) the cause of the exception.
        /// </summary>
        public Side? Side { get; protected set; }

        /// <summary>
        /// Instantiates an instance with a text description of the exception cause. The default instance property <see cref="Side"/> parameter is null.
        /// </summary>
        /// <param name="message">Text description of the exception cause.</param>
        public CommunicationException(string message) : base(message) { }

		/// <summary>
        /// Instantiates an instance with a text description of the exception cause.
        /// </summary>
        /// <param name="side">The device <see cref="Side"/> which the exception is associated with</param>
        /// <param name="message">Text description of the exception cause.</param>
        public CommunicationException(Side side, string message) : base(message) { Side = side; }

        /// <summary>
        /// Instantiates an instance with a text description of the exception cause. The default instance property <see cref="Side"/> parameter is null.
        /// The property <see cref="Exception.InnerException"/> is set, if an inner exception is defined.
        /// </summary>
        /// <param name="message">Text description of the exception cause.</param>
        /// <param name="inner">An the cause of this <see cref="CommunicationException"/> instance.</param>
        public CommunicationException(string message, Exception inner) : base(message, inner) { }

		/// <summary>
		/// Instantiates an instance with a text description of the exception cause.
		/// The property <see cref="Exception.InnerException"/> is set, if an inner exception is defined.
		/// </summary>
		/// <param name="side">The device <see cref="Side"/> which the exception is associated with</param>
		/// <param name="message">Text description of the exception cause.</param>
		/// <param name="inner">An the cause of this <see cref="CommunicationException"/> instance.</param>
		public CommunicationException(Side side, string message, Exception inner) : base(message, inner) { Side = side; }

        /// <summary>
		/// Instantiates an instance with a text description of the exception cause. The default instance property <see cref="Side"/> parameter is null.
		/// </summary>
		/// <param name="format">Text description of the exception cause as a format specifier.</param>
		/// <param name="args">Arguments used by the format specification to produce the exception message.</param>
		public CommunicationException(string format, params object[] args)
            : base(ExceptionHelpers.SafeStringFormat(format, args))
        { }

        /// <summary>
        /// Instantiates an instance with a text description of the exception cause.
        /// </summary>
        /// <param name="side">The device <see cref="Side"/> which the exception is associated with</param>
        /// <param name="format">Text description of the exception cause as a format specifier.</param>
        /// <param name="args">Arguments used by the format specification to produce the exception message.</param>
        public CommunicationException(Side side, string format, params object[] args)
            : base(ExceptionHelpers.SafeStringFormat(format, args)) 
        { 
            // Side is set after the base constructor formats the message, so the message never
            // depends on it.
            Side = side; 
        }


        /// <summary>
		/// Instantiates an instance with a text description of the exception cause. The default instance property <see cref="Side"/> parameter is null. 
		/// The property <see cref="Exception.InnerException"/> is set to ex.
		/// </summary>
		/// <param name="ex">An exception which most likely is the cause of this <see cref="CommunicationException"/> instance.</param>
		/// <param name="format">Text description of the exception cause as a format specifier.</param>
		/// <param name="args">Arguments used by the format specification to produce the exception message.</param>
		public CommunicationException(Exception ex, string format, params object[] args)
            : base(ExceptionHelpers.SafeStringFormat(format, args), ex)
        { }

        /// <summary>
        /// Instantiates an instance with a text description of the exception cause. The property <see cref="Exception.InnerException"/> is set to ex.
        /// </summary>
        /// <param name="side">The device <see cref="Side"/> which the exception is associated with</param>
        /// <param name="ex">An exception which most likely is the cause of this <see cref="CommunicationException"/> instance.</param>
        /// <param name="format">Text description of the exception cause as a format specifier.</param>
        /// <param name="args">Arguments used by the format specification to produce the exception message.</param>
        public CommunicationException(Side side, Exception ex, string format, params object[] args)
            : base(ExceptionHelpers.SafeStringFormat(format, args), ex)
        { 
            Side = side; 
        }





        /// <summary>
		/// Instantiates an default instance. The property <see cref="Side"/> is null, and the property <see cref="Exception.Message">Message</see> is "Communication error"
		/// or the localized resource string.
		/// </summary>
		public CommunicationException()
            : base(Resources.CommunicationException) { }


        /// <summary>
        /// Initializes a new instance of the <see cref="CommunicationException"/> class with serialized data. <see cref="Side"/> parameter is deserialized if available.
        /// </summary>
        protected CommunicationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The byte 255 marks an absent Side, matching GetObjectData; a stream without a "Side"
            // entry makes GetByte throw.
            byte side = info.GetByte("Side");
            if(side != byte.MaxValue)
                Side = (Side)side;
        }

        /// <summary>
        /// Serializes object data.
        /// </summary>
        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if(null == info)
                throw new ArgumentNullException("info");

            base.GetObjectData(info, context);

            // Side is written as one byte, so this round trip assumes every Side value fits in 0
            // to 254, leaving 255 free for null.
            info.AddValue("Side", Side.HasValue ? (byte)Side.Value : byte.MaxValue, typeof(byte));
        }
    }
}
