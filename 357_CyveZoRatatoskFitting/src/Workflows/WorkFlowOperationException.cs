/*
 * Exception raised for failed workflow operations, built on ProductException with the standard
 * constructor set.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class WorkFlowOperationException : ProductException
    {
        public WorkFlowOperationException()
        {

        }

        public WorkFlowOperationException(string message) : base(message)
        {

        }

        /// <summary>
        /// Wraps an inner exception under the fixed message "Workflow failed." so callers need not
        /// supply their own text.
        /// </summary>
        public WorkFlowOperationException(Exception exception) : base("Workflow failed.", exception)
        {

        }

        public WorkFlowOperationException(string message, Exception exception) : base(message, exception)
        {

        }

        /// <summary>
        /// Lets the serializer rebuild the exception from SerializationInfo, which the Serializable
        /// attribute relies on.
        /// </summary>
        protected WorkFlowOperationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {

        }
    }
}
