/*
 * Exception with a message, optionally wrapping an inner exception, for failures in the GATT page
 * code.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace CyveZo.Ratatosk.Product
{
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class GattException : Exception
    {
        public GattException(string message)
            : base(message)
        {
        }

        public GattException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
