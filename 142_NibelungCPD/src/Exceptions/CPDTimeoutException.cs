/*
 * Represents a connection timeout as a ConnectException, so it carries a ConnectFailPhase; the
 * constructors that take no phase record ConnectFailPhase.NotFailed.
 */
namespace Nibelung.CPD.Exceptions
{
    using System;
    using System.Runtime.Serialization;
    using Nibelung.CPD.Device;

    [Serializable]
    public class CPDTimeoutException : ConnectException
    {
        /// <summary>
        /// Leaves the phase at its default value rather than setting NotFailed explicitly.
        /// </summary>
        public CPDTimeoutException()
        {
        }

        public CPDTimeoutException(ConnectFailPhase failedPhase, string message)
            : base(failedPhase, message)
        {
        }

        public CPDTimeoutException(string message)
            : base(ConnectFailPhase.NotFailed, message)
        {
        }

        public CPDTimeoutException(ConnectFailPhase failedPhase, string message, Exception inner)
            : base(failedPhase, message, inner)
        {
        }

        public CPDTimeoutException(string message, Exception inner)
            : base(ConnectFailPhase.NotFailed, message, inner)
        {
        }

        /// <summary>
        /// The phase is restored by ConnectException's deserialization constructor, since this type
        /// stores nothing of its own.
        /// </summary>
        protected CPDTimeoutException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
