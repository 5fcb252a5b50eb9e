using System;
using System.Runtime.Serialization;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Core;

namespace CyveZo.Nibelung.HCI.Exceptions
{
    /// <summary>
    /// OpCodeValue stays 0 when a constructor without an opcode is used.
    /// </summary>
    [Serializable]
    public class HciTimeoutException : HciException
    {
        /// <summary>
        /// Gets the Opcode value.
        /// </summary>
        /// <value>The Opcode value.</value>
        public ushort OpCodeValue { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="HciTimeoutException"/> class.
        /// </summary>
        public HciTimeoutException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HciTimeoutException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public HciTimeoutException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HciTimeoutException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="inner">The inner.</param>
        public HciTimeoutException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// A call with a string and an Exception binds to the inner-exception overload, not to this
        /// params overload.
        /// </summary>
        public HciTimeoutException(string format, params object[] args) :
            base(ExceptionHelpers.SafeStringFormat(format, args))
        {
        }

        // ReSharper disable once TooManyDependencies
        public HciTimeoutException(CommandOpcode opCode, string format, params object[] args) :
            base(ExceptionHelpers.SafeStringFormat(format, args))
        {
            // Null is rejected after the message has already been formatted by the base call.
            if (opCode == null)
            {
                throw new ArgumentNullException("opCode");
            }

            OpCodeValue = opCode.Value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HciTimeoutException"/> class.
        /// </summary>
        /// <param name="opCode"></param>
        /// <param name="message"></param>
        public HciTimeoutException(CommandOpcode opCode, string message) : base(message)
        {
            if (opCode == null)
            {
                throw new ArgumentNullException("opCode");
            }

            OpCodeValue = opCode.Value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HciTimeoutException"/> class.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected HciTimeoutException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Must read the same "OpCode" key that GetObjectData writes.
            OpCodeValue = info.GetUInt16("OpCode");
        }

        /// <summary>
        /// Gets the object data.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="info" /> is a null reference (Nothing in Visual Basic).</exception>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            base.GetObjectData(info, context);

            // Stored as ushort to match the GetUInt16 read on deserialization.
            info.AddValue("OpCode", OpCodeValue, typeof(ushort));
        }
    }
}
