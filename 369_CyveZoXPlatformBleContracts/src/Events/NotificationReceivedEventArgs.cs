using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.XPlatform.Ble.Contracts.Helpers;

namespace CyveZo.XPlatform.Ble.Contracts.Events
{
    /// <summary>
    /// Event-specific information for the IBleCharacteristic.NotificationReceived event.
    /// Contains the data of the notification, and the characteristic which the notification was received from.
    /// </summary>
    public class NotificationReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// The characteristic that caused this notification. The characteristic contains
        /// the notification data.
        /// </summary>
        public IBleCharacteristic Characteristic { get; }

        /// <summary>
        /// The data received from the characteristic notification.
        /// </summary>
        public IReadOnlyCollection<byte> Data { get; }

        /// <summary>
        /// Both arguments are required, so handlers can dereference them freely.
        /// </summary>
        public NotificationReceivedEventArgs(IBleCharacteristic characteristic, IReadOnlyCollection<byte> data)
        {
            Characteristic = characteristic ?? throw new ArgumentNullException(nameof(characteristic));
            // The data is copied so that the event keeps a snapshot of the payload as received.
            Data = (data ?? throw new ArgumentNullException(nameof(data))).ToArray();
        }

        public override string ToString()
        {
            // Prints the UUID and the payload bytes, for logging.
            return $"{Characteristic.Uuid} : {Data.ToHexString()}";
        }
    }
}
