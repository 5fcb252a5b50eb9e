using System;
using CyveZo.Ratatosk.Communication.Advertisement.AD;
using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.Ratatosk.Communication.Advertisement
{
    /// <summary>
    /// Turns the advertisements of BLE devices into published nodes.
    /// </summary>
    public interface IAdvertisementNodeProcessor : IDisposable
    {
        event EventHandler<NodeProcessedEventArgs> NodeProcessed;

        event EventHandler<FatalConnectAndReadErrorEventArgs> FatalConnectAndReadError;

        void Start();

        void Stop();

        bool Process(IBleDevice device, IAdStore adStore);
    }
}
