/*
 * Defines the base exception type for this communication library, with the usual constructors for
 * no arguments, a message, or a message plus an inner exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CyveZo.Ratatosk.Communication.Cpd.Exceptions
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class CpdException : Exception
    {
        public CpdException()
        {
        }

        public CpdException(string message)
            : base(message)
        {
        }

        public CpdException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Binary serialization calls this constructor to rebuild the exception from stored data.
        /// </summary>
        protected CpdException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
