/*
 * Exposes one shared static service Uuid, built once from a 16-bit constant.
 */
using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.Ratatosk
{
    internal class BleServiceSpecificDataIds
    {
        public static readonly Uuid GnCyveZoServiceXPlatformUuid = new Uuid(UuidValue);
        private const ushort UuidValue = 0xFEFE;
    }
}
