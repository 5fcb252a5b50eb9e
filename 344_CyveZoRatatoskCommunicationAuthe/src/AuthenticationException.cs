using System;
using System.Runtime.Serialization;
using CyveZo.Ratatosk.Helpers;


namespace CyveZo.Ratatosk.Communication.Authentication
{
    [Serializable]
    public class AuthenticationException : Exception
    {
        public AuthenticationException()
        { }

        public AuthenticationException(string message) : base(message)
        { }

        public AuthenticationException(string message, Exception inner) : base(message, inner)
        { }

        // Remember calling new Exception(string format, params object[] args) does not give the 
        // desired behavior, since args is not being unpacked

        public AuthenticationException(string format, params object[] args) : base(ExceptionHelpers.SafeStringFormat(format, args))
        {
        }

        /// <summary>
        /// Lets the [Serializable] exception be rebuilt by runtime serialization. The class adds no
        /// fields, so restoring the base state is enough.
        /// </summary>
        protected AuthenticationException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        { }
    }
}
