/*
 * Bundles what a wireless connection produces: the authentication result, service client, device
 * identity and BLE device, each settable only inside the assembly during initialization.
 */
using CyveZo.Ratatosk.Communication.LolaServiceClient;
using CyveZo.Ratatosk.FittingAuthentication;
using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.Ratatosk.Communication.BLE
{
    public sealed class WirelessConnectionResult
    {
        public IGNAuthenticationResult AuthenticationResult { get; internal init; }

        public ILolaServiceClient LolaServiceClient { get; internal init; }

        public IDeviceIdentity Identity { get; internal init; }

        public IBleDevice BleDevice { get; internal init; }
    }
}
