/*
 * Event data for a USB disconnect, carrying only the reason, which ToString prints.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Nibelung.CPD.Device
{
    [ExcludeFromCodeCoverage]
    public class USBDisconnectEventArgs : EventArgs
    {
        public UsbDisconnectReason Reason { get; }

        public USBDisconnectEventArgs(UsbDisconnectReason reason)
        {
            Reason = reason;
        }

        public override string ToString()
        {
            return $"Reason: {Reason}";
        }
    }
}
