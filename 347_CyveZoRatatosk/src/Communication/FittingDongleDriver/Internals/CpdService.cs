/*
 * Wraps a CPD GATT service, keeping the service Uuid as given and wrapping each of its
 * characteristics once at construction.
 */
using System.Linq;
using CyveZo.Ratatosk.Communication.Helpers;
using GATT = Nibelung.CPD.GATT;
using Uuid = CyveZo.XPlatform.Ble.Contracts.Uuid;

namespace CyveZo.Ratatosk.Communication.FittingDongleDriver.Internals
{
    internal class CpdService
    {
        public CpdCharacteristicCollection Characteristics { get; }

        public Uuid Uuid { get; }

        public CpdService(GATT.IService service, Uuid uuid)
        {
            Uuid = uuid;
            // Each characteristic's Uuid is resolved from its string form through UuidStore.
            // ToList fixes the set, so characteristics the service gains later won't appear here.
            Characteristics = new CpdCharacteristicCollection(service.Characteristics
                .Select(characteristic =>
                    new CpdCharacteristic(characteristic, UuidStore.Resolve(characteristic.Uuid.ToString()))).ToList());
        }

        public override string ToString()
        {
            return $"Uuid={Uuid}";
        }
    }
}
