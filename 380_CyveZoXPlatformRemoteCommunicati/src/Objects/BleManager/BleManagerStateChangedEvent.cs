/*
 * Event carrying a BLE manager state transition. The parameterless constructor fixes the event
 * name, and whoever raises the event sets both the old and new states afterwards.
 */
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Names;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleManager
{
    /// <summary>
    /// Event from peripheral to client with a new<see cref="BleManagerState"/>
    /// </summary>
    public class BleManagerStateChangedEvent : EventBase
    {
        public BleManagerStateChangedEvent() : base(EventName.BleManagerStateChanged)
        { }

        public BleManagerState NewState { get; set; }
        public BleManagerState OldState { get; set; }

    }
}
