/*
 * Contract for a GATT service on a device: it lists included services and characteristics and
 * discovers characteristics, optionally filtered by UUID.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Ble
{
    public interface IBleService
    {
        Uuid Uuid { get; }

        IBleDevice Device { get; }

        IReadOnlyList<IBleService> IncludedServices { get; }

        IReadOnlyList<IBleCharacteristic> Characteristics { get; }

        Task<IEnumerable<IBleCharacteristic>> DiscoverCharacteristics(params Uuid[] uuids);

        Task<IEnumerable<IBleService>> DiscoverIncludedServices();
    }
}
