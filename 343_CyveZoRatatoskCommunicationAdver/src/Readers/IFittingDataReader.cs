using System.Threading;
using System.Threading.Tasks;
using CyveZo.Ratatosk.Communication.Advertisement.Model;
using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.Ratatosk.Communication.Advertisement.Readers
{
    /// <summary>
    /// Connects to an advertising instrument and reads its fitting data into its node.
    /// </summary>
    public interface IFittingDataReader
    {
        void Initialize();

        Task<AdvertisementNode> ReadAsync(IBleDevice device, AdvertisementNode node, CancellationToken cancellationToken);

        Task<AdvertisementNode> ReadAsync(IBleDevice bleDevice, AdvertisementNodeMode mode);

        void CancelPendingConnects();

        int TotalConnectionTokens { get; }
    }
}
