using System;

namespace CyveZo.XPlatform.Ble.Contracts.Exceptions
{
    /// <summary>
    /// The device refused a read or write for want of authentication.
    /// </summary>
    public class InsufficientAuthenticationException : Exception
    {
        public InsufficientAuthenticationException(string message)
            : base(message)
        {
        }

        public InsufficientAuthenticationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
