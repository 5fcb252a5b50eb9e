/*
 * Adds a ConnectFailPhase to CPDException so callers can tell at which point of connecting an
 * error arose, and carries that phase through serialization. Constructors without a phase argument
 * set NotFailed, except the parameterless one, which leaves the property at its default value.
 */
namespace Nibelung.CPD.Exceptions
{
    using System;
    using System.Runtime.Serialization;
    using Nibelung.CPD.Device;
    using CyveZo.Nibelung.Core;

    [Serializable]
    public class ConnectException : CPDException
    {
        /// <summary>
        /// Get-only, so it can be assigned only in constructors, including the deserialization one.
        /// </summary>
        public ConnectFailPhase ConnectFailPhase { get; }

        public ConnectException()
        {
        }

        public ConnectException(ConnectFailPhase failedPhase, string message)
            : base(message)
        {
            this.ConnectFailPhase = failedPhase;
        }

        public ConnectException(string message)
            : base(message)
        {
            this.ConnectFailPhase = ConnectFailPhase.NotFailed;
        }

        public ConnectException(ConnectFailPhase failPhase, string message, Exception inner)
            : base(message, inner)
        {
            this.ConnectFailPhase = failPhase;
        }

        public ConnectException(string message, Exception inner)
            : base(message, inner)
        {
            this.ConnectFailPhase = ConnectFailPhase.NotFailed;
        }

        public ConnectException(ConnectFailPhase failedPhase, string format, params object[] args)
            : base(ExceptionHelpers.SafeStringFormat(format, args))
        {
            this.ConnectFailPhase = failedPhase;
        }

        /// <summary>
        /// Reads the phase under the same key and as the same UInt16 type that GetObjectData
        /// writes; if the key is missing, GetUInt16 throws and deserialization fails.
        /// </summary>
        protected ConnectException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.ConnectFailPhase = (ConnectFailPhase)info.GetUInt16("ConnectFailPhase");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Checked before calling the base so a null argument is reported here under this
            // parameter name.
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            // Base data goes in first, then the phase, as a UInt16 that matches the GetUInt16 read
            // in the protected constructor.
            base.GetObjectData(info, context);
            info.AddValue("ConnectFailPhase", (UInt16)this.ConnectFailPhase, typeof(UInt16));
        }
    }
}
