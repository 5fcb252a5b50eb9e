using CyveZo.Nibelung.HCI.Domain;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.HCI.Manager.Event
{
    /// <summary>
    /// Hci Event Dispatcher interface
    /// </summary>
    public interface IHciEventDispatcher
    {
        /// <summary>
        /// Process a hci Event
        /// </summary>
        /// <param name="eventCode"></param>
        /// <param name="eventData"></param>
        /// <param name="packetInfo"></param>
        void ProcessHCIEvent(HciEvent eventCode, byte[] eventData, IncomingPacketInfo packetInfo);
        /// <summary>
        /// Process a HCI LeMeta Event
        /// </summary>
        /// <param name="subEventCode"></param>
        /// <param name="eventData"></param>
        /// <param name="packetInfo"></param>
        void ProcessHCILeMetaEvent(HciLeMetaEvent subEventCode, byte[] eventData, IncomingPacketInfo packetInfo);
    }
}
