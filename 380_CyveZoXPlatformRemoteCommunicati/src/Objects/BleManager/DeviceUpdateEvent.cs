/*
 * Event reporting a BLE device appearing or disappearing, along with its signal reading. The
 * constructor fixes the event name, and the payload consists of plain settable properties.
 */
using System;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Names;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleManager
{

    public class DeviceUpdateEvent : EventBase
    {

        public DeviceUpdateEvent() : base(EventName.DeviceUpdate)
        { }

        public bool Added { get; set; } // false == removed
        public Guid DeviceId { get; set; }
        public int Rssi { get; set; }
        public SignalStrength SignalStrength { get; set; }

        public override string ToString()
        {
            // Appends each payload field by nameof to the base text, so renaming a property also
            // renames its label.
            return $"{base.ToString()}, {nameof(Added)}: {Added}, " +
                $"{nameof(DeviceId)}: {DeviceId}, {nameof(Rssi)}: {Rssi}, " +
                $"{nameof(SignalStrength)}: {SignalStrength}";
        }
    }
}
