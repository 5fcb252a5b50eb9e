using System;
using CyveZo.Ratatosk.Communication.Advertisement.Model;
using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.Ratatosk.Communication.Cpd.Advertisement
{
    /// <summary>
    /// Gives the advertisement node of a device, waiting up to the timeout for it to be processed.
    /// </summary>
    internal interface ISynchronizedAdvertisementNodeProcessor : IDisposable
    {
        AdvertisementNode Process(IBleDevice device, TimeSpan timeout);
    }
}
