/*
 * Wraps a received notification's raw bytes as event data, and ToString renders them as hex text
 * for debugging.
 */
using CyveZo.Nibelung.Core;
using System;
using System.Diagnostics.CodeAnalysis;

namespace CyveZo.Nibelung.Communication.Base
{
    /// <summary>
    /// Arguments for data event based protocol
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class NotificationEventArgs : EventArgs
    {
        public byte[] Data { get; }

        public NotificationEventArgs(byte[] data)
        {
            // Rejecting null here keeps Data non-null, so ToString can format it without a check.
            Data = data ?? throw new ArgumentNullException(nameof(data));
        }

        /// <inheritdoc />
        [ExcludeFromCodeCoverage]
        public override string ToString() =>
           $"Value: {Data.ToDebugHexString()}";

    }
}
