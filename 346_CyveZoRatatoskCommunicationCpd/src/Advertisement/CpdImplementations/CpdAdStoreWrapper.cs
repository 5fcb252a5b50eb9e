/*
 * Converts a CPD device's decoded advertising data into an IAdStore by feeding each recognised
 * entry into an AdStoreBuilder. CreateAdStoreWrapper starts the builder, optionally seeded with an
 * existing store, then runs the Set* helpers in a fixed order. Each helper reads one kind of data
 * type, converts it to the store's types and reassigns the builder through its ref parameter,
 * because every With* call returns the builder to keep using. Missing entries are skipped, so the
 * built store carries only what the advertisement held, apart from the advertisement type,
 * discoverability and service UUIDs, which are always set.
 */
namespace CyveZo.Ratatosk.Communication.Cpd.Advertisement.CpdImplementations
{
    using System;
    using System.Linq;
    using global::Nibelung.CPD.Device;
    using global::Nibelung.Domain;
    using global::Nibelung.Domain.DataTypes;
    using CyveZo.Nibelung.Communication.Base.HCI.Advertising;
    using CyveZo.Ratatosk.Communication.Advertisement.AD;
    using CyveZo.Ratatosk.Communication.Advertisement.AD.Types;
    using CyveZo.Ratatosk.Communication.Cpd.Authentication;
    using AD = CyveZo.Ratatosk.Communication.Advertisement.AD;
    using AdvertisementTypes = global::Nibelung.CPD.Device.AdvertisementTypes;
    using Logger = NLog.Logger;
    using LogManager = NLog.LogManager;
    using Uuid = CyveZo.XPlatform.Ble.Contracts.Uuid;

    internal class CpdAdStoreWrapper
    {
        /// <summary>
        /// Static and named by string, so every instance logs under the same category as the rest
        /// of the CPD communication code.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger("CyveZo.Ratatosk.Communication.Cpd");

        public IAdStore CreateAdStoreWrapper(IBleDevice bleDevice, IAdStore adStore)
        {
            // Unpacks the device's decoded data and advertisement flags and delegates to the other
            // overload; bleDevice and its AdData must be non-null or a NullReferenceException is
            // thrown here.
            return this.CreateAdStoreWrapper(bleDevice.AdData.DataTypes, adStore, bleDevice.Advertisement);
        }

        public IAdStore CreateAdStoreWrapper(DecodedDataTypes dataTypes, IAdStore adStore, AdvertisementTypes advertisementTypes)
        {
            // Declared as the interface and reassigned after every step, since each With* call
            // returns the builder the next step must use.
            IAdStoreBuilder builder = new AdStoreBuilder();

            // A null adStore gives a builder with no seed store rather than an error.
            if (adStore != null)
            {
                builder = builder.WithAdStore(adStore);
            }

            // The helpers that set values are called unconditionally; each one decides for itself
            // whether its data type is present.
            this.SetAdvertisementType(advertisementTypes, ref builder);
            this.SetLocalName(dataTypes, ref builder);
            this.SetTxPowerLevel(dataTypes, ref builder);
            this.SetIsDiscoverable(advertisementTypes, dataTypes, ref builder);
            this.SetManufacturerSpecificData(dataTypes, ref builder);
            this.SetServiceData(dataTypes, ref builder);
            this.SetServiceUuid(dataTypes, ref builder);
            this.SetSolicitedServiceUuid(dataTypes, ref builder);

            return builder.Build();
        }

        /// <summary>
        /// Translates CPD advertisement flags bit by bit into the AD flag enum, starting from
        /// Unknown and OR-ing in one target per matched source bit.
        /// </summary>
        private static AD.AdvertisementTypes MapAdvertisementType(global::Nibelung.CPD.Device.AdvertisementTypes advertisementTypes)
        {
            var newFlags = AD.AdvertisementTypes.Unknown;

            AdvertisementTypeMapping(AdvertisementTypes.ADV_IND, AD.AdvertisementTypes.LE_Limited_Discoverable_Mode);
            AdvertisementTypeMapping(AdvertisementTypes.ADV_DIRECT_IND, AD.AdvertisementTypes.LE_General_Discoverable_Mode);
            AdvertisementTypeMapping(AdvertisementTypes.ADV_SCAN_IND, AD.AdvertisementTypes.BR_EDR_Not_Supported);
            AdvertisementTypeMapping(AdvertisementTypes.ADV_NONCONN_IND, AD.AdvertisementTypes.Si_m_SimLE_BR_EDR_Controller);
            AdvertisementTypeMapping(AdvertisementTypes.SCAN_RSP, AD.AdvertisementTypes.Si_m_SimLE_BR_EDR_Host);

            // By now each mapped bit has been cleared from advertisementTypes, so anything left is
            // a bit with no mapping; e.g. ADV_IND | SCAN_RSP is fully consumed and logs nothing.
            if (advertisementTypes != AdvertisementTypes.None)
            {
                Logger.Warn($"MapAdvertisementType: Unknown Advertisement Type flag values: {advertisementTypes}");
            }

            return newFlags;

            // Captures both advertisementTypes and newFlags, so each call changes the enclosing
            // method's values.
            void AdvertisementTypeMapping(AdvertisementTypes cpdValue, AD.AdvertisementTypes jalvivikValue)
            {
                if (advertisementTypes.HasFlag(cpdValue))
                {
                    newFlags |= jalvivikValue;
                    // Clearing the matched bit is what lets the check after the mappings see only
                    // the unmapped remainder.
                    advertisementTypes &= ~cpdValue;
                }
            }
        }

        private static ManufacturerSpecificData ToManufacturerSpecificData(ManufacturerSpecificDataType dataType)
        {
            // The additional bytes are materialised with ToArray before being handed to the store.
            return new ManufacturerSpecificData((int)dataType.CompanyIdentifierCode, dataType.AdditionalData.ToArray());
        }

        private static ServiceData ToServiceData(ServiceData16DataType dataType)
        {
            return new ServiceData(dataType.Uuid.GetAsXPlatformUuid(), dataType.ServiceData.ToArray());
        }

        private static ServiceData ToServiceData(ServiceData128DataType dataType)
        {
            return new ServiceData(dataType.Uuid.GetAsXPlatformUuid(), dataType.ServiceData.ToArray());
        }

        private void SetAdvertisementType(AdvertisementTypes advertisementTypes, ref IAdStoreBuilder builder)
        {
            // The mapped value is computed first so that any unmapped-bit warning is logged before
            // the builder is touched.
            var mappedAdvertisementType = MapAdvertisementType(advertisementTypes);

            builder = builder.WithAdvertisementType(mappedAdvertisementType, false);
        }

        private void SetLocalName(DecodedDataTypes dataTypes, ref IAdStoreBuilder builder)
        {
            // A complete local name takes precedence; the shortened name is looked up only when no
            // complete name exists, so at most one name is set.
            var completeLocalName = GetFirstOrDefault<CompleteLocalNameDataType>(dataTypes);
            if (completeLocalName != null)
            {
                builder = builder.WithCompleteLocalName(completeLocalName.LocalName);
            }
            else
            {
                var shortenedLocalName = GetFirstOrDefault<ShortenedLocalNameDataType>(dataTypes);
                if (shortenedLocalName != null)
                {
                    builder = builder.WithShortenedLocalName(shortenedLocalName.LocalName);
                }
            }
        }

        private void SetTxPowerLevel(DecodedDataTypes dataTypes, ref IAdStoreBuilder builder)
        {
            // Only the first Tx Power entry is used; with none, the builder's Tx power is left as
            // it was.
            var txPowerLevel = GetFirstOrDefault<TxPowerLevelDataType>(dataTypes);
            if (txPowerLevel != null)
            {
                builder = builder.WithTxPowerLevel((sbyte)txPowerLevel.TxPowerLevel);
            }
        }

        private void SetIsDiscoverable(AdvertisementTypes advertisementTypes, DecodedDataTypes dataTypes, ref IAdStoreBuilder builder)
        {
            // Fallback used only when the advertisement has no Flags entry. The comparison is
            // exact equality, so ADV_NONCONN_IND combined with any other bit still
            // counts as discoverable.
            var isDiscoverable = !(advertisementTypes == AdvertisementTypes.ADV_NONCONN_IND);

            // When a Flags entry exists it overrides the fallback completely, using only its LE
            // General Discoverable bit.
            var flags = GetFirstOrDefault<FlagsDataType>(dataTypes);

            if (flags != null)
            {
                isDiscoverable = flags.LEGeneralDiscoverableMode;
            }

            builder = builder.WithIsDiscoverable(isDiscoverable);
        }

        private void SetManufacturerSpecificData(DecodedDataTypes dataTypes, ref IAdStoreBuilder builder)
        {
            // Any exception from looking up or converting manufacturer data is logged and this
            // step is skipped, so the remaining helpers still run and Build still happens.
            try
            {
                var manufacturerSpecificDataList = dataTypes.GetByType<ManufacturerSpecificDataType>();
                if (manufacturerSpecificDataList != null)
                {
                    // Every manufacturer entry is passed, not only the first.
                    builder = builder.WithManufacturerSpecificData(manufacturerSpecificDataList.Select(ToManufacturerSpecificData).ToArray());
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Error getting ManufacturerSpecificData");
            }
        }

        private void SetServiceData(DecodedDataTypes dataTypes, ref IAdStoreBuilder builder)
        {
            // The 16-bit and 128-bit service data lists go to the builder in two separate calls,
            // 16-bit first; each call happens only when its list is non-null.
            var serviceData16List = dataTypes.GetByType<ServiceData16DataType>();
            if (serviceData16List != null)
            {
                builder = builder.WithServiceData(serviceData16List.Select(ToServiceData).ToArray());
            }

            var serviceData128List = dataTypes.GetByType<ServiceData128DataType>();
            if (serviceData128List != null)
            {
                builder = builder.WithServiceData(serviceData128List.Select(ToServiceData).ToArray());
            }
        }

        private void SetServiceUuid(DecodedDataTypes dataTypes, ref IAdStoreBuilder builder)
        {
            // Collects UUIDs from all four list kinds into one list in the order complete 16,
            // complete 128, incomplete 16, incomplete 128, with no removal of duplicates.
            var serviceUuids = new System.Collections.Generic.List<global::Nibelung.Domain.Uuid>();

            var completeUuid16List = dataTypes.GetByType<CompleteUuid16DataType>();
            if (completeUuid16List != null)
            {
                serviceUuids.AddRange(completeUuid16List.SelectMany(s => s.Uuids));
            }

            var completeUuid128List = dataTypes.GetByType<CompleteUuid128DataType>();
            if (completeUuid128List != null)
            {
                serviceUuids.AddRange(completeUuid128List.SelectMany(s => s.Uuids));
            }

            var incompleteUuid16List = dataTypes.GetByType<IncompleteUuid16DataType>();
            if (incompleteUuid16List != null)
            {
                serviceUuids.AddRange(incompleteUuid16List.SelectMany(s => s.Uuids));
            }

            var incompleteUuid128List = dataTypes.GetByType<IncompleteUuid128DataType>();
            if (incompleteUuid128List != null)
            {
                serviceUuids.AddRange(incompleteUuid128List.SelectMany(s => s.Uuids));
            }

            // Called even when nothing was found, so the builder then receives an empty array.
            builder = builder.WithServiceUuid(serviceUuids.Select(s => s.GetAsXPlatformUuid()).ToArray());
        }

        private void SetSolicitedServiceUuid(DecodedDataTypes dataTypes, ref IAdStoreBuilder builder)
        {
            // Unlike service UUIDs, the 16-bit and 128-bit solicitation UUIDs are passed in two
            // separate calls, and no call is made for a null list.
            var solicitedServiceUuid16List = dataTypes.GetByType<ServiceSolicitation16DataType>();
            if (solicitedServiceUuid16List != null)
            {
                builder = builder.WithSolicitedServiceUuid(solicitedServiceUuid16List.SelectMany(s => s.Uuids).Select(s => s.GetAsXPlatformUuid()).ToArray());
            }

            var solicitedServiceUuid128List = dataTypes.GetByType<ServiceSolicitation128DataType>();
            if (solicitedServiceUuid128List != null)
            {
                builder = builder.WithSolicitedServiceUuid(solicitedServiceUuid128List.SelectMany(s => s.Uuids).Select(s => s.GetAsXPlatformUuid()).ToArray());
            }
        }

        /// <summary>
        /// Returns the first entry of type T, or null when the lookup returns null or an empty
        /// list, which the helpers above treat as absent.
        /// </summary>
        private static T GetFirstOrDefault<T>(DecodedDataTypes dataTypes)
            where T : BaseDataType
        {
            var baseDataTypeList = dataTypes.GetByType<T>();
            return baseDataTypeList?.FirstOrDefault();
        }
    }
}
