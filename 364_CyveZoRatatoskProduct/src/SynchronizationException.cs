using CyveZo.Ratatosk.Helpers;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Thrown when blackboard values cannot be encoded into, or decoded from, the device's memory.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [Serializable]
    public class SynchronizationException : ProductException
    {
        protected SynchronizationException() { }

        public SynchronizationException(string message) : base(message) { }

        public SynchronizationException(string message, Exception innerException) : base(message, innerException) { }

        public SynchronizationException(string format, params object[] args) : base(ExceptionHelpers.SafeStringFormat(format, args)) { }

        protected SynchronizationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
