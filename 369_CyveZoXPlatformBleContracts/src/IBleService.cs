using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.XPlatform.Ble.Contracts {
    /// <summary>
    /// A GATT primary service on a device.
    /// </summary>
    public interface IBleService {
        /// <summary>
        /// Unique identifier of the service on the device
        /// </summary>
        Uuid Uuid { get; }

        /// <summary>
        /// Reference to the device this service belongs to
        /// </summary>
        IBleDevice Device { get; }

        /// <summary>
        /// Included services will only be populated after DiscoverIncludedServices() has been called.
        /// If the service includes no additional services DiscoverIncludedServices() will return an empty
        /// list, but still expects a call to DiscoverIncludedServices().
        /// </summary>
        IReadOnlyList<IBleService> IncludedServices { get; }

        /// <summary>
        /// Characteristics of the service. Only populated after DiscoverCharacteristics has been called on this service.
        /// </summary>
        IReadOnlyList<IBleCharacteristic> Characteristics { get; }

        /// <summary>
        /// Seeks the characteristics contained within the service on the device
        /// </summary>
        /// <returns>IEnumerable containing the services contained in this service</returns>
        Task<IEnumerable<IBleCharacteristic>> DiscoverCharacteristics(params Uuid[] uuids);

        /// <summary>
        /// Seeks the services included in the service
        /// </summary>
        /// <returns>IEnumerable containing the services contained in this service</returns>
        Task<IEnumerable<IBleService>> DiscoverIncludedServices();
    }
}
