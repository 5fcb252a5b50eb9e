/*
 * Holds the accessory service Uuid and five characteristic Uuids as shared read-only values,
 * parsed once when the class is first used. None of them is registered in BleUuidMapper, so
 * NameFromUuid returns null for them.
 */
namespace CyveZo.XPlatform.BLE.TALDERIO.Contracts
{
    using Ble.Contracts;

    public static class BleAccessoryCharacteristic
    {
        public static readonly Uuid AccessoryServiceUuid = new Uuid(0xFD20);
        public static readonly Uuid ReadNotificationsUuid = Uuid.Parse("E0262760-08C2-11E1-9073-0E8AC72EA110");
        public static readonly Uuid WriteCertificateUuid = Uuid.Parse("E0262760-08C2-11E1-9073-0E8AC72EA111");
        public static readonly Uuid WriteImageUuid = Uuid.Parse("E0262760-08C2-11E1-9073-0E8AC72EA112");
        public static readonly Uuid PsmUuid = Uuid.Parse("E0262760-08C2-11E1-9073-0E8AC72EA113");
        public static readonly Uuid ControlPointUuid = Uuid.Parse("E0262760-08C2-11E1-9073-0E8AC72EA010");
    }
}
