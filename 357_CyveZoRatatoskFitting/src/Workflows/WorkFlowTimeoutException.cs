/*
 * Signals a workflow operation timeout as a WorkFlowOperationException subtype, adding no members
 * of its own and only forwarding each constructor to the base.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class WorkFlowTimeoutException : WorkFlowOperationException
    {

        public WorkFlowTimeoutException()
        {
            
        }
    
        public WorkFlowTimeoutException(string message)
            : base(message)
        {
        
        }

        /// <summary>
        /// Formats the arguments into the message before calling the base, so a call with only a
        /// message picks the plain string overload and skips formatting; an unmatched placeholder
        /// makes string.Format throw FormatException.
        /// </summary>
        public WorkFlowTimeoutException(string message, params object[] args)
            : base(string.Format(message, args))
        {

        }

        public WorkFlowTimeoutException(string message, Exception inner)
            : base(message, inner)
        {
        
        }

        /// <summary>
        /// Rebuilds the exception from serialized data during deserialization by passing it on to
        /// the base.
        /// </summary>
        protected WorkFlowTimeoutException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            
        }
    }
}
