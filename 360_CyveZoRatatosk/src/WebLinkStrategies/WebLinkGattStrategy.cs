/*
 * Provides BLE GATT access through a WebLink for Coyote4 ARM, Coyote5 and Coyote6 devices under
 * the Smart protocol, passing the device straight to BleGattStrategy with no behaviour of its own.
 */
using CyveZo.Ratatosk.BLEStrategies;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.WebLink;

namespace CyveZo.Ratatosk.WebLinkStrategies
{
    [ImplementsCommunicationStrategy(typeof(WebLink), typeof(Coyote5Platform), Protocols.Smart)]
    [ImplementsCommunicationStrategy(typeof(WebLink), typeof(Coyote6Platform), Protocols.Smart)]
    [ImplementsCommunicationStrategy(typeof(WebLink), typeof(Coyote4ArmPlatform), Protocols.Smart)]
    class WebLinkGattStrategy : BleGattStrategy
    {
        public WebLinkGattStrategy(CommunicationDevice device) : base(device)
        {
        }
    }
}
