using System;
using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base
{
    /// <summary>
    /// Holds only the handle, because the connection object is already gone when this event is
    /// raised.
    /// </summary>
    [SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
    public class ConnectionRemovedEventArgs : EventArgs
    {
        public ConnectionHandle ConnectionHandle { get; }

        public ConnectionRemovedEventArgs(ConnectionHandle connectionHandle)
        {
            // ConnectionHandle is taken as given, with no validation.
            ConnectionHandle = connectionHandle;
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"ConnectionHandle: {ConnectionHandle}";
        }
    }
}
