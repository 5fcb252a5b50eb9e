using System;

namespace CyveZo.XPlatform.Ble.Contracts.Exceptions
{
    /// <summary>
    /// Connecting to or disconnecting from a Ble device failed, or the two ends share no protocol version.
    /// </summary>
    public class ConnectionException : Exception
    {
        public ConnectionException(string message)
            : base(message)
        {
        }

        public ConnectionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
