using System.Collections.Generic;
using CyveZo.Ratatosk.Communication.Advertisement.AD.Types;
using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.Ratatosk.Communication.Advertisement.AD
{
    /// <summary>
    /// The data of one advertisement report, read-only.
    /// </summary>
    public interface IAdStore
    {
        AdvertisementTypes AdvertisementType { get; }

        bool IsDiscoverable { get; }

        string CompleteLocalName { get; }

        string ShortenedLocalName { get; }

        int? TxPowerLevel { get; }

        IReadOnlyCollection<ManufacturerSpecificData> GetManufacturerSpecificData();

        IReadOnlyCollection<ServiceData> GetServiceData();

        IReadOnlyCollection<ServiceData> GetServiceData(params Uuid[] uuids);

        IReadOnlyCollection<Uuid> GetServiceUuids();

        bool HasServiceUuid(Uuid uuid);

        IReadOnlyCollection<Uuid> GetSolicitedServiceUuids();

        bool HasSolicitedServiceUuid(Uuid uuid);
    }
}
