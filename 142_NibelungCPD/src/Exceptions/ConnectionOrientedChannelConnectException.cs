/*
 * Carries the ConnectionRejectReason for a rejected connect on a connection-oriented channel and
 * turns it into readable text on demand. The reason is stored as a UInt16 during serialization and
 * restored by the protected constructor, and the text is built lazily from it.
 */
namespace Nibelung.CPD.Exceptions
{
    using System;
    using System.Runtime.Serialization;
    using Nibelung.CPD.Device.COC;

    [Serializable]
    public class ConnectionOrientedChannelConnectException : ConnectionOrientedChannelException
    {
        /// <summary>
        /// Cache for ReasonMessage; it is not serialized, so after deserialization it is rebuilt
        /// from Reason on first read.
        /// </summary>
        private string _reasonText;

        /// <summary>
        /// Set only in constructors, so the cached text never falls out of step with it.
        /// </summary>
        public ConnectionRejectReason Reason { get; private set; }

        public string ReasonMessage
        {
            get
            {
                // Built on the first read only; later reads return the same string.
                if (_reasonText == null)
                {
                    // The X format prints the reason's numeric value in hexadecimal, so the text
                    // shows both the mapped description and the raw code.
                    _reasonText = $"{ConnectionRejectReasonMapper.MapConnectionRejectReasonToString(Reason)} (0x{Reason:X})";
                }

                return _reasonText;
            }
        }

        public ConnectionOrientedChannelConnectException()
        {
        }

        /// <summary>
        /// Constructors without a reason leave Reason at its default value, and ReasonMessage then
        /// describes that value.
        /// </summary>
        public ConnectionOrientedChannelConnectException(string message)
            : base(message)
        {
        }

        public ConnectionOrientedChannelConnectException(string message, ConnectionRejectReason reason)
            : base(message)
        {
            this.Reason = reason;
        }

        public ConnectionOrientedChannelConnectException(string message, Exception inner)
            : base(message, inner)
        {
        }

        public ConnectionOrientedChannelConnectException(string message, ConnectionRejectReason reason, Exception inner)
            : base(message, inner)
        {
            this.Reason = reason;
        }

        protected ConnectionOrientedChannelConnectException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Uses the same key and UInt16 type that GetObjectData writes below.
            this.Reason = (ConnectionRejectReason)info.GetUInt16("Reason");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            base.GetObjectData(info, context);
            info.AddValue("Reason", (UInt16)Reason, typeof(UInt16));
        }
    }
}
