using System;

namespace CyveZo.Nibelung.GATT.Server
{
    /// <summary>
    /// Exception used when the GATT server can not handle a request (e.g. for an unknown connection)
    /// </summary>
    [Serializable]
    public class GattServerException : GattException
    {
        /// <inheritdoc cref="Exception(string)" />
        public GattServerException(string message) : base(message)
        {
        }
    }
}
