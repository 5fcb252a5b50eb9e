/*
 * Pairs each device-information characteristic Uuid with a name string; BleUuidMapper uses these
 * names as lookup keys and this class's ServiceUuid as their service.
 */
namespace CyveZo.XPlatform.BLE.TALDERIO.Contracts
{
    using Ble.Contracts;

    public static class BleDevInfoCharacteristics
    {
        public static readonly Uuid ServiceUuid = new Uuid(0x180A);
        public static readonly Uuid DevInfoModelUuid = new Uuid(0x2A24);
        public static readonly string DevInfoModelName = "DevInfoModelNumber";
        public static readonly Uuid DevInfoFWRevisionUuid = new Uuid(0x2A26);
        public static readonly string DevInfoFWRevisionName = "DevInfoFWRevision";
    }
}
