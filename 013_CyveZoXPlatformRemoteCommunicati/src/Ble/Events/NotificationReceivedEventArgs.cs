/*
 * Carries a notification's characteristic and payload, both required. The payload is copied into a
 * new array, so later changes to the source collection do not show through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Helpers;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Ble.Events
{
    public class NotificationReceivedEventArgs : EventArgs
    {
        public IBleCharacteristic Characteristic { get; }
        public IReadOnlyCollection<byte> Data { get; }

        public NotificationReceivedEventArgs(IBleCharacteristic characteristic, IReadOnlyCollection<byte> data)
        {
            Characteristic = characteristic ?? throw new ArgumentNullException(nameof(characteristic));
            Data = (data ?? throw new ArgumentNullException(nameof(data))).ToArray();
        }

        public override string ToString()
        {
            // Prints the characteristic UUID, " : ", then each byte as two uppercase hex digits,
            // for example [01, 2C].
            return $"{Characteristic.Uuid} : {Data.ToHexString()}";
        }
    }
}
