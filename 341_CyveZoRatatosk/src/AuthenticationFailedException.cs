/*
 * Exception type for authentication failures, built on CommunicationException with no state of its
 * own; each constructor forwards its message, an optional Side and an optional inner exception to
 * the base.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using CyveZo.Ratatosk.Helpers;

namespace CyveZo.Ratatosk
{
    [ExcludeFromCodeCoverage]
    [Serializable]
    public class AuthenticationFailedException : CommunicationException
    {
        public AuthenticationFailedException(string message)
            : base(message)
        {
        }

        public AuthenticationFailedException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Formats the message here with SafeStringFormat and passes the result on as plain text. A
        /// call with one string and no args binds to the message overload above instead.
        /// </summary>
        public AuthenticationFailedException(string format, params object[] args)
            : base(format.SafeStringFormat(args))
        {
        }

        public AuthenticationFailedException(Side side, string format, params object[] args)
            : base(side, format.SafeStringFormat(args))
        {
        }

        public AuthenticationFailedException(Exception innerException, string format, params object[] args)
            : base(format.SafeStringFormat(args), innerException)
        {
        }
    }
}
