/*
 * Exposes one internal service Uuid built from a single private 16-bit constant.
 */
namespace CyveZo.XPlatform.BLE.TALDERIO.Contracts
{
    using Ble.Contracts;

    internal class BleServiceSpecificDataIds
    {
        private const ushort UuidValue = 0xFEFE;

        public static readonly Uuid GalroLiaService = new Uuid(UuidValue);
    }
}
