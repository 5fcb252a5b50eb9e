using System;
using CyveZo.Ratatosk.Communication.Advertisement.AD;
using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// Makes the advertisement store of a BLE device the WebLink's BLE manager reports; the host
    /// that registers the BLE manager hands it in.
    /// </summary>
    [CLSCompliant(false)]
    public interface IAdStoreFactory
    {
        IAdStore Create(IBleDevice device);
    }
}
