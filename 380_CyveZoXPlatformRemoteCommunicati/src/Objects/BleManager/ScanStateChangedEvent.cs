/*
 * Event carrying a new scan state. The parameterless constructor fixes the event name, and State
 * is filled in afterwards.
 */
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Names;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleManager
{

    /// <summary>
    /// Event from peripheral to client with new <see cref="ScanState"/>
    /// </summary>
    public class ScanStateChangedEvent : EventBase
    {

        public ScanStateChangedEvent() : base(EventName.ScanStateChanged)
        { }

        public ScanState State { get; set; }

        public override string ToString()
        {
            // Extends the inherited description rather than replacing it, so the base fields stay
            // in the log line.
            return $"{base.ToString()}, {nameof(State)}: {State}";
        }

    }
}
