using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Nibelung.CPD.Device;
using Nibelung.Domain;

namespace Nibelung.CPD.GATT
{
    /// <summary>
    /// This interface allows to access a bluetooth server's characteristic.
    /// </summary>
    public interface ICharacteristic : IGattEntityBase, IEquatable<ICharacteristic>, IDisposable
    {
        /// <summary>
        /// The GATT Service containing this characteristic.
        /// </summary>
        IService Service { get; }
        
        /// <summary>
        /// The user description bluetooth characteristic descriptor.
        /// Not useful on CyveZo devices.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        string UserDescription { get; }

        /// <summary>
        /// True if the remote device allows this characteristic to be read.
        /// </summary>
        bool CanRead { get; }
        /// <summary>
        /// True if the remote device allows this characteristic to be written (with response).
        /// </summary>
        bool CanWrite { get; }
        /// <summary>
        /// True if the remote device allows this characteristic to be written (without response).
        /// </summary>
        bool CanWriteWithoutResponse { get; }
        /// <summary>
        /// True if the remote device allows this characteristic to be written with or without response.
        /// </summary>
        bool CanWriteAny { get; }
        /// <summary>
        /// True if the remote device allows this characteristic's notifications.
        /// </summary>
        bool CanNotify { get; }
        /// <summary>
        /// True if the remote device allows this characteristic's indications.
        /// </summary>
        bool CanIndicate { get; }

        /// <summary>
        /// The raw <c>enum</c> indicating this characteristic's properties, useful for more involved checks.
        /// </summary>
        CharProperties Properties { get; }

        /// <summary>
        /// Collection of descriptors for this charateristic.</br>
        /// Will be empty unless a call to <c>DiscoverDescriptors()</c> or similar was done.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DescriptorCollection Descriptors { get; }
        #region Methods

        #region Read

        /// <summary>
        /// Requests this characteristic's value on the remote device. 
        /// Returns a wrapper around the value to ease treatment.
        /// </summary>
        GattValue ReadValue();

        /// <summary>
        /// Requests this characteristic's value on the remote device. 
        /// Returns a wrapper around the value to ease treatment.
        /// </summary>
        Task<GattValue> ReadValueAsync();

        #endregion
        #region Write

        /// <summary>
        /// Sends what is likely to be a new value for this characteristic to the remote device.</br>
        /// Awaits a response to confirm the operation was successful.</br> 
        /// If writing one big value in one operation is required, use <c>WriteLongValue</c>.
        /// </summary>
        /// <param name="value"></param>
        void WriteValue(byte[] value);

        /// <inheritdoc cref="WriteValue(byte[])" />
        void WriteValue(GattValue value);

        /// <inheritdoc cref="WriteValue(byte[])" />
        Task WriteValueAsync(byte[] value);

        /// <inheritdoc cref="WriteValue(byte[])" />
        Task WriteValueAsync(GattValue value);

        /// <summary>
        /// Sends what is likely to be a new value for this characteristic to the remote device.</br>
        /// Does not await a response. Using this for every write operation can lead to performance issues,
        /// depending on the remote gatt server on the remote device.</br>
        /// If writing one big value in one operation is required, use <c>WriteLongValue</c>.
        /// </summary>
        /// <param name="value"></param>
        void WriteValueWithoutResponse(byte[] value);

        /// <inheritdoc cref="WriteValueWithoutResponse(byte[])" />
        void WriteValueWithoutResponse(GattValue value);

        /// <inheritdoc cref="WriteValueWithoutResponse(byte[])" />
        Task WriteValueWithoutResponseAsync(byte[] value);

        /// <inheritdoc cref="WriteValueWithoutResponse(byte[])" />
        Task WriteValueWithoutResponseAsync(GattValue value);

        /// <summary>
        /// Sends what is likely to be a new, possibly large, value for this characteristic to the remote device.</br> 
        /// Awaits a response to confirm the operation was successful.
        /// </summary>
        /// <param name="value"></param>
        void WriteLongValue(byte[] value);

        /// <inheritdoc cref="WriteLongValue(byte[])" />
        Task WriteLongValueAsync(byte[] value);

        /// <inheritdoc cref="WriteLongValue(byte[])" />
        void WriteLongValue(GattValue value);

        /// <inheritdoc cref="WriteLongValue(byte[])" />
        Task WriteLongValueAsync(GattValue value);

        #endregion
        #region Notification

        /// <summary>
        /// Enables notification on the remote device's for this characteristic. </br>
        /// Multiple notification callbacks can be provided over calls to this functions. </br>
        /// Because of the GATT protocol, the remote device might opt in to not send a notification for every change in value to save power.
        /// To ensure each change in value will result in a notification, use Indication instead.
        /// </summary>
        /// <param name="callback">Any callback containing a notification</param>
        void EnableNotification(NotificationCallback callback);

        /// <summary>
        /// Async form of EnableNotification.
        /// </summary>
        Task EnableNotificationAsync(NotificationCallback callback);

        /// <summary>
        /// Registers the callback without writing the CCCD, so the remote side must already have
        /// notifications enabled.
        /// </summary>
        void EnableNotificationWithoutCCCD(NotificationCallback callback);

        /// <summary>
        /// Async form of EnableNotificationWithoutCCCD.
        /// </summary>
        Task EnableNotificationWithoutCCCDAsync(NotificationCallback callback);

        /// <summary>
        /// Turns notifications off on the remote side.
        /// </summary>
        void DisableNotification();

        /// <summary>
        /// Async form of DisableNotification.
        /// </summary>
        Task DisableNotificationAsync();

        #endregion
        #region Indication
        
        /// <summary>
        /// Enables indication on the remote device's for this characteristic. </br>
        /// Multiple indication callbacks can be provided over calls to this functions. </br>
        /// Using indication every change of the value will result in a response from the remote device.
        /// </summary>
        /// <param name="callback">Any callback containing an indication</param>
        void EnableIndication(IndicationCallback callback);

        /// <summary>
        /// Async form of EnableIndication.
        /// </summary>
        Task EnableIndicationAsync(IndicationCallback callback);

        /// <summary>
        /// Registers the callback without writing the CCCD, so the remote side must already have
        /// indications enabled.
        /// </summary>
        void EnableIndicationWithoutCCCD(IndicationCallback callback);

        /// <summary>
        /// Async form of EnableIndicationWithoutCCCD.
        /// </summary>
        Task EnableIndicationWithoutCCCDAsync(IndicationCallback callback);
        
        /// <summary>
        /// Turns indications off on the remote side.
        /// </summary>
        void DisableIndication();

        /// <summary>
        /// Async form of DisableIndication.
        /// </summary>
        Task DisableIndicationAsync();

        #endregion
        #endregion
    }
}
