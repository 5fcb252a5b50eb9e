/*
 * A Prism pub-sub event carrying an accessory, a communication status and a pairing action. The
 * BLE pairing view model both publishes this event and subscribes to it.
 */
using Prism.Events;
using CyveZo.Fuse2.Accessories.Accessories.Models;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse2.Accessories.Accessories.Support
{
    public class AccessoryUpdatePayload
    {
        public WirelessAccessory Accessory { get; set; }
        public CommunicationStatusMessage StatusMessage { get; set; }
        public AccessoryPairingAction PairingAction { get; set; }
    }
    public class AccessoryStatusUpdated : PubSubEvent<AccessoryUpdatePayload>
    {

    }

}
