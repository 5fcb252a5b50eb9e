using System;
using System.Runtime.Serialization;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.HCI.Exceptions
{
    /// <summary>
    /// Status-Event-Exception
    /// Create new HciCommandException
    /// </summary>
    [Serializable]
    public class HciCommandStatusException : HciException
    {
        /// <summary>
        /// Gets the Opcode value.
        /// </summary>
        /// <value>The Opcode value.</value>
        public ushort OpCodeValue { get; }
        /// <summary>
        /// Gets the status.
        /// </summary>
        public HciErrorCode Status { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="HciCommandStatusException"/> class.
        /// </summary>
        public HciCommandStatusException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HciCommandStatusException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public HciCommandStatusException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HciCommandStatusException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="inner">The inner.</param>
        public HciCommandStatusException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HciCommandStatusException"/> class.
        /// </summary>
        /// <param name="opCode">The op code.</param>
        /// <param name="status">The status.</param>
        public HciCommandStatusException(CommandOpcode opCode, HciErrorCode status)
            : this(opCode, status, $"Command Complete Event Error: {status}")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HciCommandStatusException"/> class.
        /// </summary>
        /// <param name="opCode">The op Code.</param>
        /// <param name="status">The status.</param>
        /// <param name="message">The message.</param>
        public HciCommandStatusException(CommandOpcode opCode, HciErrorCode status, string message)
            : base(message)
        {
            // Null check runs after the base constructor, so the message is already set when the
            // exception is thrown.
            if (opCode == null)
            {
                throw new ArgumentNullException("opCode");
            }

            // Only the raw ushort is kept, so the exception stays serializable without
            // CommandOpcode.
            OpCodeValue = opCode.Value;
            Status      = status;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HciCommandStatusException"/> class.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected HciCommandStatusException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Keys "OpCode" and "Status" must match those written in GetObjectData or
            // deserialization fails.
            OpCodeValue = info.GetUInt16("OpCode");
            // Status is stored as a single byte, so HciErrorCode values must fit in a byte to
            // survive a round trip.
            Status      = (HciErrorCode)info.GetByte("Status");
        }

        /// <summary>
        /// Gets the object data.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="info"/> is a null reference (Nothing in Visual Basic).</exception>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // Base data is written first so the message and inner exception are kept alongside the
            // added fields.
            base.GetObjectData(info, context);

            info.AddValue("OpCode", OpCodeValue, typeof(ushort));
            // Written as byte to match the GetByte call in the deserialization constructor.
            info.AddValue("Status", (byte)Status, typeof(byte));
        }
    }
}
