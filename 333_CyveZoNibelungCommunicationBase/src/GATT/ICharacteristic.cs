using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.Nibelung.Communication.Base.ATT;
using CyveZo.Nibelung.Core.Domain;
using Nibelung.Domain;

namespace CyveZo.Nibelung.Communication.Base.GATT
{
    /// <summary>
    /// A discovered characteristic. Reads, writes and subscriptions go through its ValueHandle,
    /// while Handle is the declaration attribute.
    /// </summary>
    public interface ICharacteristic : IGattEntityBase
                , IEquatable<ICharacteristic>
    {
        event EventHandler<NotificationEventArgs> OnNotification;

        /// <summary>
        /// Gets the properties.
        /// </summary>
        CharProperties Properties { get; }

        /// <summary>
        /// Gets the value handle.
        /// </summary>
        AttributeHandle ValueHandle { get; }

        /// <summary>
        /// Gets the descriptor start handle.
        /// </summary>
        AttributeHandle? DescriptorStartHandle { get; }

        /// <summary>
        /// Gets the descriptor end handle.
        /// </summary>
        AttributeHandle? DescriptorEndHandle { get; }

        /// <summary>
        /// True if any descriptors are discovered
        /// </summary>
        bool AnyDescriptors { get; }

        /// <summary>
        /// True if you can read from this chracteristic
        /// </summary>
        bool CanRead { get; }

        /// <summary>
        /// True if you can write to this chracteristic, (with or without response)
        /// </summary>
        bool CanWrite { get; }

        /// <summary>
        /// True if you can write to this chracteristic without response
        /// </summary>
        bool CanWriteWithoutResponse { get; }

        /// <summary>
        /// True if you can write to this chracteristic with or without response
        /// </summary>
        bool CanWriteAny { get; }

        /// <summary>
        /// True if you can subscribe to notifications on this chracteristic
        /// </summary>
        bool CanNotify { get; }

        /// <summary>
        /// True if you can subscribe to indications on this chracteristic
        /// </summary>
        bool CanIndicate { get; }

        /// <summary>
        /// Gets the descriptors.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DescriptorCollection Descriptors { get; }

        /// <summary>
        /// Will return the user description descriptor value if there is one, otherwise an empty string
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        string UserDescription { get; }

        /// <summary>
        /// The extended properties for this characteristic 
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        CharacteristicExtendedProperties ExtendedPropertieses { get; }

        /// <summary>
        /// Sync and async overloads come in pairs; the IEnumerable&lt;byte&gt; overloads take the
        /// same bytes as the array forms.
        /// </summary>
        byte[] ReadValue();

        Task<byte[]> ReadValueAsync();

        void WriteValue(byte[] value);

        void WriteValue(IEnumerable<byte> value);

        Task WriteValueAsync(byte[] value);

        Task WriteValueAsync(IEnumerable<byte> value);

        /// <summary>
        /// Sends without waiting for a server acknowledgement, so a failed write is not reported
        /// back.
        /// </summary>
        void WriteValueWithoutResponse(byte[] value);

        void WriteValueWithoutResponse(IEnumerable<byte> value);

        Task WriteValueWithoutResponseAsync(byte[] value);

        Task WriteValueWithoutResponseAsync(IEnumerable<byte> value);

        /// <summary>
        /// For values longer than one ATT write allows; the name suggests the long-write path,
        /// which the ReliableWrite extended property concerns.
        /// </summary>
        void WriteLongValue(byte[] value);

        void WriteLongValue(IEnumerable<byte> value);

        Task WriteLongValueAsync(byte[] value);

        Task WriteLongValueAsync(IEnumerable<byte> value);

        void EnableNotification();

        /// <summary>
        /// With writeCccd false only the local callback is hooked and no descriptor is written, so
        /// the remote side must already have notifications enabled.
        /// </summary>
        void EnableNotification(ServerInitiatedCallback callback, bool writeCccd = true);

        Task EnableNotificationAsync(ServerInitiatedCallback callback = null, bool writeCccd = true);

        void DisableNotification();

        Task DisableNotificationAsync();

        void EnableIndication();

        void EnableIndication(ServerInitiatedCallback callback, bool writeCccd = true);

        Task EnableIndicationAsync(ServerInitiatedCallback callback = null, bool writeCccd = true);

        void DisableIndication();

        Task DisableIndicationAsync();

        /// <summary>
        /// When enableDisableNotification is true, notifications are turned on for the wait and off
        /// afterwards; pass false to keep an existing subscription as it is.
        /// </summary>
        ServerValueEventArgs WaitForNotification(TimeSpan timeout, bool enableDisableNotification = true);

        /// <summary>
        /// The cancellation token ends the wait early, independent of the timeout.
        /// </summary>
        ServerValueEventArgs WaitForNotification(TimeSpan timeout, CancellationToken cancellationToken, bool enableDisableNotification = true);

        ServerValueEventArgs WaitForIndication(TimeSpan timeout, bool enableDisableIndication = true);

        ServerValueEventArgs WaitForIndication(TimeSpan timeout, CancellationToken cancellationToken, bool enableDisableIndication = true);

        string GetPropertiesAsString();
    }

    /// <summary>
    /// Internal setup hooks, hidden from IntelliSense, used by discovery code to fill in the
    /// descriptor range.
    /// </summary>
    public interface ICharacteristicEx
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        void SetDescriptorHandles(AttributeHandle startHandle, AttributeHandle endHandle);

        [EditorBrowsable(EditorBrowsableState.Never)]
        void SetNoDescriptorHandles();
    }
}
