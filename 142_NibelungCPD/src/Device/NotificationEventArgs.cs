/*
 * Carries one received notification's characteristic and value, both required to be non-null.
 * Unlike an indication, there is no confirmation to send. ToString prints the characteristic UUID
 * with the value in hex.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Nibelung.CPD.GATT;
using CyveZo.Nibelung.Core;

namespace Nibelung.CPD.Device
{
    [ExcludeFromCodeCoverage]
    public class NotificationEventArgs : EventArgs
    {
        private readonly byte[] _value;

        public ICharacteristic Characteristic { get; }
        public IReadOnlyCollection<byte> Value => _value;

        public NotificationEventArgs(ICharacteristic characteristic, byte[] value)
        {
            Characteristic = characteristic ?? throw new ArgumentNullException(nameof(characteristic));
            _value = value ?? throw new ArgumentNullException(nameof(value));
        }

        public override string ToString() => $"{Characteristic.Uuid} : {_value.ToHexString(false)}";
    }
}
