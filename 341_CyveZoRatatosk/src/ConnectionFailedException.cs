/*
 * Connection failure that adds a ConnectFailedReason to CommunicationException. Constructors that
 * take a reason store it in FailedReason, and the others leave it at the enum's default value.
 * Binary serialization carries the reason as one byte: GetObjectData writes it, and the protected
 * constructor reads it back under the same key.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using CyveZo.Ratatosk.Helpers;

namespace CyveZo.Ratatosk
{
    [ExcludeFromCodeCoverage]
    [System.Serializable]
    public class ConnectionFailedException : CommunicationException
    {
        /// <summary>
        /// The protected setter lets subclasses fill in the reason after the base constructor has
        /// run, as ConnectionRequestFailedException does from its inner exception.
        /// </summary>
        public ConnectFailedReason FailedReason { get; protected set; }

        public ConnectionFailedException(string message)
            : base(message)
        {
        }

        public ConnectionFailedException(ConnectFailedReason failedReason, string message)
            : base(message)
        {
            FailedReason = failedReason;
        }

        /// <summary>
        /// Hands format and args to the base unformatted. The constructors that take an exception
        /// instead run SafeStringFormat here and pass a finished message.
        /// </summary>
        public ConnectionFailedException(string format, params object[] args)
            : base(format, args)
        {
        }

        public ConnectionFailedException(ConnectFailedReason failedReason, string format, params object[] args)
            : base(format, args)
        {
            FailedReason = failedReason;
        }

        public ConnectionFailedException(Side side, string format, params object[] args)
            : base(side, format, args)
        {
        }

        public ConnectionFailedException(Side side, ConnectFailedReason failedReason, string format, params object[] args)
            : base(side, format, args)
        {
            FailedReason = failedReason;
        }

        /// <summary>
        /// Takes a finished message rather than a format, and passes Side, inner exception and
        /// message to the base in that order.
        /// </summary>
        public ConnectionFailedException(Side side, ConnectFailedReason failedReason, System.Exception innerException, string message)
            : base(side, innerException, message)
        {
            FailedReason = failedReason;
        }

        public ConnectionFailedException(System.Exception ex, string format, params object[] args)
            : base(format.SafeStringFormat(args), ex)
        {
        }

        public ConnectionFailedException(Side side, System.Exception ex, string format, params object[] args)
            : base(side, format.SafeStringFormat(args), ex)
        {
        }

        public ConnectionFailedException(Side side, ConnectFailedReason failedReason, System.Exception ex, string format, params object[] args)
            : base(side, format.SafeStringFormat(args), ex)
        {
            FailedReason = failedReason;
        }

        public ConnectionFailedException(ConnectFailedReason failedReason, System.Exception ex, string format, params object[] args)
            : base(format.SafeStringFormat(args), ex)
        {
            FailedReason = failedReason;
        }

        public ConnectionFailedException(string message, System.Exception innerException) : base(message, innerException)
        {
        }

        protected ConnectionFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Reads the byte that GetObjectData wrote. The key name and the byte width must match
            // there, or the stored reason cannot be read back.
            FailedReason = (ConnectFailedReason) info.GetByte(nameof(FailedReason));
        }

        #region Serialization Helpers

        [System.Security.SecurityCritical] // overrides indirectly SecurityCritical members
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null) throw new System.ArgumentNullException(nameof(info));
            base.GetObjectData(info, context);
            // The byte cast keeps only the low eight bits, so only reasons with values 0 to 255
            // come back unchanged after a round trip.
            info.AddValue(nameof(FailedReason), (byte)FailedReason);
        }

        #endregion
    }
}
