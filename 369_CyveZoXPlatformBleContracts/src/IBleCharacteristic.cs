using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.XPlatform.Ble.Contracts.Events;

namespace CyveZo.XPlatform.Ble.Contracts
{
    /// <summary>
    /// A GATT characteristic. The Can* flags correspond to the bits of Properties.
    /// </summary>
    public interface IBleCharacteristic
    {
        /// <summary>
        /// The UUID of this characteristic
        /// </summary>
        Uuid Uuid { get; }

        /// <summary>
        /// Cached value of the characteristic. Updated on read or notification/indication, or only on read if notifications are currently disabled
        /// </summary>
        IReadOnlyCollection<byte> Value { get; }

        /// <summary>
        /// Reference to the service containing this characteristic
        /// </summary>
        IBleService Service { get; }

        /// <summary>
        /// The descriptors contained within this characteristic
        /// </summary>
        IReadOnlyList<IBleDescriptor> Descriptors { get; }

        /// <summary>
        /// Gets the properties of the characteristic
        /// </summary>
        CharProperties Properties { get; }

        /// <summary>
        /// Gets the value to specify if the characteristic supports reads
        /// </summary>
        bool CanRead { get; }

        /// <summary>
        /// Gets the value to specify if the characteristic supports writes
        /// </summary>
        bool CanWrite { get; }

        /// <summary>
        /// Gets the value to specify if the characteristic supports writes without response
        /// </summary>
        bool CanWriteWithoutResponse { get; }

        /// <summary>
        /// Gets the value to specify if the characteristic supports notifications
        /// </summary>
        bool CanNotify { get; }

        /// <summary>
        /// Gets the value to specify if the characteristic supports indications
        /// </summary>
        bool CanIndicate { get; }

        /// <summary>
        /// Gets the value to specify if notifications are currently enabled for the characteristic
        /// </summary>
        bool NotificationsEnabled { get; }

        /// <summary>
        /// Gets the value to specify if indications are currently enabled for the characteristic
        /// </summary>
        bool IndicationsEnabled { get; }

        /// <summary>
        /// Event triggered when the device notifies the client of a change in the characteristic's value
        /// </summary>
        event EventHandler<NotificationReceivedEventArgs> NotificationReceived;

        /// <summary>
        /// Event triggered when the device indicated the client of a change in the characteristic's value
        /// </summary>
        event EventHandler<IndicationReceivedEventArgs> IndicationReceived;

        /// <summary>
        /// Reads the value of the characteristic from the device
        /// </summary>
        /// <returns>Returns the value of the characteristic</returns>
        Task<byte[]> Read();

        /// <summary>
        /// Writes a value to the device for this characteristic
        /// </summary>
        /// <param name="value">The value to write</param>
        /// <param name="writeWithoutResponse">When CanWriteWithoutResponse is supported, this specifies whether or not to wait for a write response</param>
        /// <returns></returns>
        Task Write(byte[] value, bool writeWithoutResponse);

        /// <summary>
        /// Enable notifications for this characteristic
        /// </summary>
        Task EnableNotifications();

        /// <summary>
        /// Disable notifications for this characteristic
        /// </summary>
        Task DisableNotifications();

        /// <summary>
        /// Enables indications for this characteristic
        /// </summary>
        Task EnableIndications();

        /// <summary>
        /// Disables indications for this characteristics
        /// </summary>
        Task DisableIndications();

        /// <summary>
        /// Search for the descriptors contained within this characteristic
        /// </summary>
        /// <param name="uuids">Discover only descriptors of specific UUIDs</param>
        /// <returns></returns>
        Task<IEnumerable<IBleDescriptor>> DiscoverDescriptors(params Uuid[] uuids);
    }
}
