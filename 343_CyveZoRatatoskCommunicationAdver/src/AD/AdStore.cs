/*
 * Holds one set of BLE advertisement contents: type flags, discoverability, local names, transmit
 * power and four lists (manufacturer data, service data, service UUIDs and solicited service
 * UUIDs). The copy constructor takes any IAdStore, copies its scalars and puts the contents of its
 * lists into new lists, so the copy can be added to without touching the source. Readers get the
 * lists through the Get methods as read-only views and test single UUIDs through the Has methods.
 */
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Communication.Advertisement.AD.Types;
using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.Ratatosk.Communication.Advertisement.AD
{
    internal class AdStore : IAdStore
    {
        public AdvertisementTypes AdvertisementType { get; internal set; }

        /// <summary>
        /// Starts true, so a store that never sets it is discoverable.
        /// </summary>
        public bool IsDiscoverable { get; internal set; } = true;

        public string CompleteLocalName { get; internal set; }

        public string ShortenedLocalName { get; internal set; }

        public int? TxPowerLevel { get; internal set; }

        /// <summary>
        /// The list properties have no setter: AdStoreBuilder adds entries to them in place, and
        /// only the copy constructor replaces them.
        /// </summary>
        internal List<ManufacturerSpecificData> ManufacturerSpecificData { get; } = new List<ManufacturerSpecificData>();

        internal List<ServiceData> ServiceData { get; } = new List<ServiceData>();

        internal List<Uuid> ServiceUuids { get; } = new List<Uuid>();
        internal List<Uuid> SolicitedServiceUuids { get; } = new List<Uuid>();

        public AdStore()
        {
        }

        public AdStore(IAdStore adStore)
        {
            if (adStore == null)
            {
                throw new System.ArgumentNullException("adStore");
            }

            AdvertisementType = adStore.AdvertisementType;
            CompleteLocalName = adStore.CompleteLocalName;
            ShortenedLocalName = adStore.ShortenedLocalName;
            TxPowerLevel = adStore.TxPowerLevel;
            IsDiscoverable = adStore.IsDiscoverable;

            // ToList builds new lists, so later additions to this store's lists do not reach the
            // source store; the entries themselves are carried over as they are.
            ManufacturerSpecificData = adStore.GetManufacturerSpecificData().ToList();
            ServiceData = adStore.GetServiceData().ToList();
            ServiceUuids = adStore.GetServiceUuids().ToList();
            SolicitedServiceUuids = adStore.GetSolicitedServiceUuids().ToList();
        }

        public IReadOnlyCollection<ManufacturerSpecificData> GetManufacturerSpecificData()
        {
            // AsReadOnly wraps the live list rather than copying it, so the caller sees later
            // additions but cannot add through the wrapper.
            return ManufacturerSpecificData.AsReadOnly();
        }

        public IReadOnlyCollection<ServiceData> GetServiceData()
        {
            return ServiceData.AsReadOnly();
        }

        public IReadOnlyCollection<ServiceData> GetServiceData(params Uuid[] uuids)
        {
            if (uuids == null)
            {
                throw new System.ArgumentNullException("uuids");
            }
            // Unlike the other getters, this returns a new filtered list in store order, not a
            // live view; an empty uuids array yields an empty result.
            return ServiceData.Where(s => uuids.Contains(s.Uuid)).ToList();
        }

        public IReadOnlyCollection<Uuid> GetServiceUuids()
        {
            return ServiceUuids.AsReadOnly();
        }

        public bool HasServiceUuid(Uuid uuid)
        {
            return ServiceUuids.Contains(uuid);
        }

        public IReadOnlyCollection<Uuid> GetSolicitedServiceUuids()
        {
            return SolicitedServiceUuids.AsReadOnly();
        }
        public bool HasSolicitedServiceUuid(Uuid uuid)
        {
            return SolicitedServiceUuids.Contains(uuid);
        }
    }
}
