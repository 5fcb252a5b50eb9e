using System;
using CyveZo.Ratatosk.Communication.Advertisement.AD.Types;
using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.Ratatosk.Communication.Advertisement.AD
{
    /// <summary>
    /// Builds an <see cref="IAdStore"/> one kind of data at a time.
    /// </summary>
    public interface IAdStoreBuilder
    {
        IAdStore Build();

        IAdStoreBuilder WithAdStore(IAdStore adStore);

        IAdStoreBuilder WithAdvertisementType(AdvertisementTypes advertisementType, Boolean replace = true);

        IAdStoreBuilder WithCompleteLocalName(string completeLocalName);

        IAdStoreBuilder WithShortenedLocalName(string shortenedLocalName);

        IAdStoreBuilder WithTxPowerLevel(sbyte txPowerLevel);

        IAdStoreBuilder WithIsDiscoverable(Boolean isDiscoverable);

        IAdStoreBuilder WithManufacturerSpecificData(params ManufacturerSpecificData[] manufacturerSpecificData);

        IAdStoreBuilder WithServiceData(params ServiceData[] serviceData);

        IAdStoreBuilder WithServiceUuid(params Uuid[] uuids);

        IAdStoreBuilder WithSolicitedServiceUuid(params Uuid[] uuids);
    }
}
