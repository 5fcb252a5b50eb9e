/*
 * Maps a node mode to the BLE service Uuid to use. Dfu and Hdi get their own services, and every
 * other mode, including values added to the enum later, falls back to the fitting service.
 */
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

namespace CyveZo.Ratatosk
{
    internal static class ServiceUuidHelper
    {
        internal static Uuid GetServiceUuidFromMode(FittingNetworkNodeMode mode)
        {
            switch (mode)
            {
                case FittingNetworkNodeMode.Dfu:
                    return BleDfuCharacteristics.DfuServiceUuid;

                case FittingNetworkNodeMode.Hdi:
                    return HdiServiceCharacteristics.HdiServiceUuid;

                default:
                    return BleFitCharacteristics.FittingServiceUuid;
            }
        }
    }
}
