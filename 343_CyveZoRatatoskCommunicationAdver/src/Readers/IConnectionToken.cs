using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.Ratatosk.Communication.Advertisement.Model;
using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.Ratatosk.Communication.Advertisement.Readers
{
    /// <summary>
    /// One of the limited connections a reader may hold at a time.
    /// </summary>
    public interface IConnectionToken
    {
        Task<bool> Connect(IBleDevice device, CancellationToken cancellationToken);
    }

    public interface IConnectionTokenProvider
    {
        Task<IConnectionToken> AcquireToken(CancellationToken cancellationToken);

        Task ReleaseToken(IConnectionToken connectionToken);

        int GetTotalNumberOfConnections();
    }

    /// <summary>
    /// Reads the raw fitting data of a connected instrument.
    /// </summary>
    public interface IFittingDataRawDataProvider
    {
        Task<IEnumerable<byte>> GetRawFittingData(IBleDevice bleDevice, AdvertisementNodeMode mode, CancellationToken token);
    }

    /// <summary>
    /// Reads the raw device model of a connected instrument.
    /// </summary>
    public interface IDeviceModelProvider
    {
        Task<IEnumerable<byte>> GetRawDeviceModel(IBleDevice bleDevice, CancellationToken token);
    }
}
