/*
 * Root of the SMP exception types shown here. It adds no state to Exception and offers a
 * format-and-arguments constructor whose text is built by ExceptionHelpers.SafeStringFormat.
 */
using System;
using System.Runtime.Serialization;
using CyveZo.Nibelung.Core;

namespace CyveZo.Nibelung.SMP.Exceptions
{
    [Serializable]
    public class SmpException : Exception
    {
        public SmpException()
        {
        }

        public SmpException(string message) : base(message)
        {
        }

        /// <summary>
        /// C# binds a lone string to the message overload, so this constructor runs only when
        /// format arguments are given.
        /// </summary>
        public SmpException(string format, params object[] args) : base(ExceptionHelpers.SafeStringFormat(format, args))
        {
        }

        public SmpException(string message, Exception inner) : base(message, inner)
        {
        }

        protected SmpException(SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }
}
