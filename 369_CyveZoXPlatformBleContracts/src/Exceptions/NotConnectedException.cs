using System;

namespace CyveZo.XPlatform.Ble.Contracts.Exceptions
{
    /// <summary>
    /// The device is not connected, or was disconnected while a command ran.
    /// </summary>
    public class NotConnectedException : Exception
    {
        public NotConnectedException(string message)
            : base(message)
        {
        }

        public NotConnectedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
