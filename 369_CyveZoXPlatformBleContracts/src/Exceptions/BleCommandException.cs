using System;

namespace CyveZo.XPlatform.Ble.Contracts.Exceptions
{
    /// <summary>
    /// A Ble command failed.
    /// </summary>
    public class BleCommandException : Exception
    {
        public BleCommandException(string message)
            : base(message)
        {
        }

        public BleCommandException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
