/*
 * Event carrying an identification string from an initialized peripheral. The constructor fixes
 * its name, and Identification is set afterwards.
 */
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Names;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.System
{
    public class PeripheralInitializedEvent : EventBase
    {
        public PeripheralInitializedEvent() : base(EventName.PeripheralInitialized)
        { }

        public string Identification { get; set; }
    }
}
