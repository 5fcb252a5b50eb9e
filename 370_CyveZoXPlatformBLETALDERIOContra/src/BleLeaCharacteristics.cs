namespace CyveZo.XPlatform.BLE.TALDERIO.Contracts
{
    using System;
    using Ble.Contracts;

    /// <summary>
    /// Battery and identity service. The map takes these string fields directly rather than calling
    /// Uuid.ToString. A lookup by Uuid therefore only matches them if ToString gives the same case
    /// and format as these strings.
    /// </summary>
    public static class BleLeaCharacteristics
    {
        /// <summary>
        /// Static readonly, not const, so it is read at run time and cannot be used where a
        /// compile-time constant is required.
        /// </summary>
        public static readonly string ServiceUuidString = "7D74F4BD-C74A-4431-862C-CCE884371592";

        public static readonly Uuid ServiceUuid = new Uuid(new Guid(ServiceUuidString));

        public static readonly string BatteryLevelUuidString = "24E1DFF3-AE90-41BF-BFBD-2CF8DF42BF87";

        public static readonly Uuid BatteryLevelUuid = new Uuid(new Guid(BatteryLevelUuidString));

        public static readonly string BatteryLevelName = "LEABatteryLevel";

        /// <summary>
        /// LEA OwnId characteristic name.
        /// </summary>
        public static readonly string LEAOwnIDName = "LEAOwnID"; 
        /// <summary>
        /// LEA OwnId characteristic uuid.
        /// </summary>
        public static readonly string LEAOwnIDUuidString = "C97D21D3-D79D-4DF8-9230-BB33FA805F4E";
        /// <summary>
        /// LEA OwnId characteristic uuid.
        /// </summary>
        public static readonly Uuid LEAOwnIDUuid = new Uuid(new Guid(LEAOwnIDUuidString));

        /// <summary>
        /// LEA OtherIdId characteristic name.
        /// </summary>
        public static readonly string LEAOtherIDName = "LEAOtherID";
        /// <summary>
        /// LEA OtherId characteristic  uuid.
        /// </summary>
        public static readonly string LEAOtherIDUuidString = "497EEB9E-B194-4F35-BC82-36FD300482A6";
        /// <summary>
        /// LEA OtherId characteristic uuid.
        /// </summary>
        public static readonly Uuid LEAOtherIDUuid = new Uuid(new Guid(LEAOtherIDUuidString));
    }
}
