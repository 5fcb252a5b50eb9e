/*
 * Declares an exception that derives from WorkFlowOperationException, adds no members of its own,
 * and hands every constructor's arguments unchanged to the base class.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
    [Serializable, ExcludeFromCodeCoverage]
    public class WorkFlowBusyException : WorkFlowOperationException
    {
        public WorkFlowBusyException() : base()
        { }

        public WorkFlowBusyException(string message) : base(message)
        { }

        public WorkFlowBusyException(string message, Exception inner) : base(message, inner)
        { }

        /// <summary>
        /// Rebuilds the exception from SerializationInfo during deserialization, which the
        /// Serializable attribute relies on.
        /// </summary>
        protected WorkFlowBusyException(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
    }
}
