using System;
using CyveZo.Ratatosk.Communication.Advertisement.BLE;

namespace CyveZo.Ratatosk.Communication.Advertisement.Strategies
{
    /// <summary>
    /// How the processor handles a node that can only be read from its advertisements.
    /// </summary>
    internal interface IAdvertisementLegacyNodeStrategy : IDisposable
    {
        void Start();

        void Stop();

        bool ProcessNode(NodeInfo nodeInfo, BleAdvertisementResult bleAdvertisementResult);
    }

    /// <summary>
    /// How the processor connects to a node and reads its fitting data.
    /// </summary>
    internal interface IAdvertisementConnectAndReadNodeStrategy : IDisposable
    {
        void Start();

        void Stop();

        bool ProcessNode(NodeInfo nodeInfo, BleAdvertisementResult bleAdvertisementResult);
    }
}
