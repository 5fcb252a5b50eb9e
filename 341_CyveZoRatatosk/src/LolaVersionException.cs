/*
 * Exception type derived from LolaException that adds no members of its own. Each constructor
 * hands its message, optional Side and optional inner exception straight to the matching base
 * constructor. The two format-and-arguments overloads first build the message through
 * ExceptionHelpers.SafeStringFormat and then pass only the result to the base.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using CyveZo.Ratatosk.Helpers;

namespace CyveZo.Ratatosk
{
    [ExcludeFromCodeCoverage]
    [Serializable]
    public class LolaVersionException : LolaException
    {
        public LolaVersionException() : base() { }

        public LolaVersionException(string message) : base(message) { }

        public LolaVersionException(Side side, string message) : base(side, message) { }

        /// <summary>
        /// C# overload resolution prefers this constructor over the params overload whenever the
        /// second argument is an Exception, so the inner exception is kept rather than treated as a
        /// format argument.
        /// </summary>
        public LolaVersionException(string message, Exception inner) : base(message, inner) { }

        public LolaVersionException(Side side, string message, Exception inner) : base(side, message, inner) { }

        // ReSharper disable once IntroduceOptionalParameters.Global
        public LolaVersionException(string format, params object[] args) : base(ExceptionHelpers.SafeStringFormat(format, args)) { }

        // ReSharper disable once IntroduceOptionalParameters.Global
        public LolaVersionException(Side side, string format, params object[] args) : base(side, ExceptionHelpers.SafeStringFormat(format, args)) { }

        protected LolaVersionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
