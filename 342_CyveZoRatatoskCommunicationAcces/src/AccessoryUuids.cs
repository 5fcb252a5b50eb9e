/*
 * Holds the GATT identifiers for the accessory service and its characteristics, used when
 * discovering them, for example by ControlPoint.
 */
using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.Ratatosk.Communication.Accessories.Ble
{
    internal static class AccessoryUuids
    {
        /// <summary>
        /// Built from a numeric short form, whereas the characteristic identifiers below are parsed
        /// from full UUID strings.
        /// </summary>
        public static Uuid AccessoryServiceUuid = new Uuid(0xfd20);
        public static readonly Uuid ReadNotificationsUuid = Uuid.Parse("E0262760-08C2-11E1-9073-0E8AC72EA110");
        public static readonly Uuid WriteCertificateUuid = Uuid.Parse("E0262760-08C2-11E1-9073-0E8AC72EA111");
        public static readonly Uuid WriteImageUuid = Uuid.Parse("E0262760-08C2-11E1-9073-0E8AC72EA112");
        public static readonly Uuid PsmUuid = Uuid.Parse("E0262760-08C2-11E1-9073-0E8AC72EA113");
        public static readonly Uuid ControlPointUuid = Uuid.Parse("E0262760-08C2-11E1-9073-0E8AC72EA010");
    }
}
