/*
 * Reports a capacity-related connection failure; the message constructors fix the phase at
 * ConnectFailPhase.ConnectPhase, so the thrower does not pass it and callers reading the phase see
 * the connect step.
 */
namespace Nibelung.CPD.Exceptions
{
    using System;
    using System.Runtime.Serialization;
    using Nibelung.CPD.Device;

    [Serializable]
    public class ConnectionCapacityException : ConnectException
    {
        public ConnectionCapacityException()
        {
        }

        public ConnectionCapacityException(string message)
            : base(ConnectFailPhase.ConnectPhase, message)
        {
        }

        public ConnectionCapacityException(string message, Exception inner)
            : base(ConnectFailPhase.ConnectPhase, message, inner)
        {
        }

        protected ConnectionCapacityException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
