/*
 * Reports that a device cannot be used and says why through a NotAvailableReason, which survives
 * serialization as a UInt16. Constructors taking only a reason take their message from
 * MapReasonToMessage; those that also take a message keep the reason and use the given text.
 */
namespace Nibelung.CPD.Exceptions
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class DeviceNotAvailableException : CPDException
    {
        public enum NotAvailableReason
        {
            /// <summary>
            /// First member and so the default value, which Reason holds after the parameterless
            /// constructor.
            /// </summary>
            None,
            DeviceNotFound,
            DeviceAlreadyInUse,
            DeviceIsInvalid,
            NoLEDControls
        }

        public NotAvailableReason Reason { get; }

        public DeviceNotAvailableException()
        {
        }

        /// <summary>
        /// Example: DeviceNotFound produces the message "Device not found" with Reason set to
        /// DeviceNotFound.
        /// </summary>
        public DeviceNotAvailableException(NotAvailableReason reason)
            : this(reason, MapReasonToMessage(reason))
        {
        }

        public DeviceNotAvailableException(NotAvailableReason reason, Exception inner)
            : this(reason, MapReasonToMessage(reason), inner)
        {
        }

        public DeviceNotAvailableException(NotAvailableReason reason, string message)
            : base(message)
        {
            this.Reason = reason;
        }

        public DeviceNotAvailableException(NotAvailableReason reason, string message, Exception inner)
            : base(message, inner)
        {
            this.Reason = reason;
        }

        protected DeviceNotAvailableException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads the reason as UInt16 under the "Reason" key written by GetObjectData; the cast
            // back to the enum does not check that the value names a member.
            this.Reason = (NotAvailableReason)info.GetUInt16("Reason");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            base.GetObjectData(info, context);
            info.AddValue("Reason", (UInt16)this.Reason, typeof(UInt16));
        }

        /// <summary>
        /// Public and static, so the same wording is available to callers that need it without
        /// throwing.
        /// </summary>
        public static string MapReasonToMessage(NotAvailableReason reason)
        {
            switch (reason)
            {
                case NotAvailableReason.DeviceNotFound:
                    return "Device not found";
                case NotAvailableReason.DeviceAlreadyInUse:
                    return "Device already in use";
                case NotAvailableReason.DeviceIsInvalid:
                    return "Device is invalid";
                case NotAvailableReason.NoLEDControls:
                    return "Device does not have LED control";
                // None and any value outside the named members fall here and give "Generic error".
                default:
                    return "Generic error";
            }
        }
    }
}
