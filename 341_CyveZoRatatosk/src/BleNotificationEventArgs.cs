/*
 * Carries the bytes of one BLE notification, rejecting null and printing them as hex.
 */
using System;
using System.Collections.Generic;

namespace CyveZo.Ratatosk
{
    public class BleNotificationEventArgs : EventArgs
    {
        public IReadOnlyCollection<byte> Value { get; }

        public BleNotificationEventArgs(byte[] value)
        {
            // The array is stored as given, not copied.
            this.Value = value ?? throw new ArgumentNullException(nameof(value));
        }

        public override string ToString()
        {
            return "Value: " + StringExtentions.ToHexString(this.Value);
        }
    }
}
