/*
 * Builds AdStore values without mutating any builder: each With method copies the current store,
 * changes the copy and returns a new builder around it, leaving the builder it was called on
 * unchanged. One partly filled builder can therefore be branched into several variants. Build
 * hands out another copy, so a built store never shares lists with the builder. Scalar settings
 * replace earlier values, manufacturer and service data are appended, and UUIDs are appended only
 * when not already present.
 */
using System;
using System.Linq;
using CyveZo.Ratatosk.Communication.Advertisement.AD.Types;
using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.Ratatosk.Communication.Advertisement.AD
{
    internal class AdStoreBuilder : IAdStoreBuilder
    {
        /// <summary>
        /// Starts as an empty store, which the parameterless constructor keeps; the copying
        /// constructor replaces it.
        /// </summary>
        private readonly AdStore _adStore = new AdStore();

        public AdStoreBuilder()
        {
        }

        public AdStoreBuilder(IAdStore adStore)
        {
            if (_adStore == null)
            {
                throw new System.ArgumentNullException("adStore");
            }

            // Copies the given store so later changes to it do not reach this builder.
            _adStore = new AdStore(adStore);
        }

        public IAdStore Build()
        {
            // A fresh copy on every call, so building twice yields two independent stores.
            return new AdStore(_adStore);
        }

        public IAdStoreBuilder WithAdStore(IAdStore adStore)
        {
            if (adStore == null)
            {
                throw new System.ArgumentNullException("adStore");
            }

            // Starts over from a copy of the given store; nothing set on this builder carries
            // over.
            return new AdStoreBuilder(adStore);
        }

        public IAdStoreBuilder WithAdvertisementType(AdvertisementTypes advertisementType, Boolean replace = true)
        {
            // The object initializer runs after the copy constructor, so it overrides the copied
            // type. With replace false the new flags are ORed into the existing ones: existing A
            // plus B gives A | B. With replace true the old value is dropped.
            var builder = new AdStoreBuilder(new AdStore(_adStore)
            {
                AdvertisementType = replace ? advertisementType : _adStore.AdvertisementType | advertisementType
            });
            return builder;
        }

        public IAdStoreBuilder WithCompleteLocalName(string completeLocalName)
        {
            if (completeLocalName == null)
            {
                throw new System.ArgumentNullException("completeLocalName");
            }

            var builder = new AdStoreBuilder(new AdStore(_adStore)
            {
                CompleteLocalName = completeLocalName
            });
            return builder;
        }

        public IAdStoreBuilder WithShortenedLocalName(string shortenedLocalName)
        {
            if (shortenedLocalName == null)
            {
                throw new System.ArgumentNullException("shortenedLocalName");
            }

            var builder = new AdStoreBuilder(new AdStore(_adStore)
            {
                ShortenedLocalName = shortenedLocalName
            });
            return builder;
        }

        /// <summary>
        /// The sbyte widens into the int? property, so the stored value always lies in -128..127.
        /// </summary>
        public IAdStoreBuilder WithTxPowerLevel(sbyte txPowerLevel)
        {
            var builder = new AdStoreBuilder(new AdStore(_adStore)
            {
                TxPowerLevel = txPowerLevel
            });
            return builder;
        }

        public IAdStoreBuilder WithIsDiscoverable(Boolean isDiscoverable)
        {
            var builder = new AdStoreBuilder(new AdStore(_adStore)
            {
                IsDiscoverable = isDiscoverable
            });
            return builder;
        }

        public IAdStoreBuilder WithManufacturerSpecificData(params ManufacturerSpecificData[] manufacturerSpecificData)
        {
            if (manufacturerSpecificData == null)
            {
                throw new System.ArgumentNullException("manufacturerSpecificData");
            }

            var adStore = new AdStore(_adStore);

            // Entries are appended in argument order with no duplicate check, so adding the same
            // entry twice keeps both; an empty array yields an unchanged copy.
            foreach (var data in manufacturerSpecificData)
            {
                adStore.ManufacturerSpecificData.Add(data);
            }

            return new AdStoreBuilder(adStore);
        }

        public IAdStoreBuilder WithServiceData(params ServiceData[] serviceData)
        {
            if (serviceData == null)
            {
                throw new System.ArgumentNullException("serviceData");
            }

            var adStore = new AdStore(_adStore);

            foreach (var data in serviceData)
            {
                adStore.ServiceData.Add(data);
            }

            return new AdStoreBuilder(adStore);
        }

        public IAdStoreBuilder WithServiceUuid(params Uuid[] uuids)
        {
            var adStore = new AdStore(_adStore);

            foreach (var uuid in uuids)
            {
                // Skips UUIDs that are already stored or appeared earlier in the same call:
                // passing X, Y, X to a store holding Y adds only X.
                if (!adStore.ServiceUuids.Contains(uuid))
                {
                    adStore.ServiceUuids.Add(uuid);
                }
            }

            return new AdStoreBuilder(adStore);
        }

        public IAdStoreBuilder WithSolicitedServiceUuid(params Uuid[] uuids)
        {
            var adStore = new AdStore(_adStore);

            foreach (var uuid in uuids)
            {
                // Same rule as WithServiceUuid, applied only to the solicited list; the two lists
                // are checked separately, so one UUID can appear in both.
                if (!adStore.SolicitedServiceUuids.Contains(uuid))
                {
                    adStore.SolicitedServiceUuids.Add(uuid);
                }
            }

            return new AdStoreBuilder(adStore);
        }
    }
}
