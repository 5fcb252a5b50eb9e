/*
 * Defines a connect-failure exception that can be caught as itself or as the base
 * connection-failure exception it derives from.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace CyveZo.Ratatosk.Communication.FittingDongleDriver.MappedExceptions
{
    /// <summary>
    /// Connect failure throws <c>CpdMappedConnectException</c>
    /// </summary>
    [ExcludeFromCodeCoverage]
    [Serializable]
    public class CpdMappedConnectException : Ratatosk.ConnectionFailedException
    {
        /// <summary>
        /// Passes the message unchanged to the base exception.
        /// </summary>
        public CpdMappedConnectException(string message)
            : base(message)
        { }
        /// <summary>
        /// Keeps the underlying cause as the inner exception alongside the message.
        /// </summary>
        public CpdMappedConnectException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }
}
