/*
 * Contract for a GATT characteristic that sits under a service, holds descriptors, and links back
 * through Service. Properties holds the bit flags, while the Can… and …Enabled members give
 * yes-or-no checks. Incoming data is delivered through NotificationReceived and
 * IndicationReceived, whose args carry this characteristic and a copied payload; Write takes a
 * flag that selects write without response.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble.Events;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Ble
{
    public interface IBleCharacteristic
    {
        Uuid Uuid { get; }

        IReadOnlyCollection<byte> Value { get; }

        IBleService Service { get; }

        IReadOnlyList<IBleDescriptor> Descriptors { get; }

        CharProperties Properties { get; }

        bool CanRead { get; }

        bool CanWrite { get; }

        bool CanWriteWithoutResponse { get; }

        bool CanNotify { get; }

        bool CanIndicate { get; }

        bool NotificationsEnabled { get; }

        bool IndicationsEnabled { get; }
        
        event EventHandler<NotificationReceivedEventArgs> NotificationReceived;

        event EventHandler<IndicationReceivedEventArgs> IndicationReceived;

        Task<byte[]> Read();

        Task Write(byte[] value, bool writeWithoutResponse);

        Task EnableNotifications();

        Task DisableNotifications();

        Task EnableIndications();

        Task DisableIndications();

        Task<IEnumerable<IBleDescriptor>> DiscoverDescriptors(params Uuid[] uuids);
    }
}
