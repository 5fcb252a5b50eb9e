using System;
using System.Diagnostics.CodeAnalysis;

namespace CyveZo.Nibelung.Communication.Base
{
    /// <summary>
    /// Carries the connection that was added. The constructor rejects null, so Connection is never
    /// null.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global")]
    public class ConnectionAdddedEventArgs : EventArgs
    {
        public IConnection Connection { get; }

        public ConnectionAdddedEventArgs(IConnection connection)
        {
            // Validated at construction so that event handlers never need to check for null.
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"Connection: {Connection}";
        }
    }
}
