using System.Threading;
using CyveZo.Ratatosk.Communication.Advertisement.BLE;
using CyveZo.Ratatosk.Communication.Advertisement.Model;
using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.Ratatosk.Communication.Advertisement
{
    /// <summary>
    /// What the node strategies ask of the processor that runs them.
    /// </summary>
    public interface IAdvertisementProcessorHost
    {
        CancellationToken CancellationToken { get; }

        void InvokeFatalConnectAndReadError(FatalConnectAndReadErrorEventArgs args);

        void PublishNode(AdvertisementNode advertisementNode);

        AdvertisementNode TryCreateAdvertisementNode(BleAdvertisementResult advertisement, bool isKnownNode);

        AdvertisementNode TryToResolveAsPrimedDevice(IBleDevice device);
    }
}
