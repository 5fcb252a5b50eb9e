namespace CyveZo.XPlatform.BLE.TALDERIO.Contracts
{
    using System;
    using Ble.Contracts;

    /// <summary>
    /// Firmware update service. Its characteristic UUIDs are the same as the ones in
    /// HdiServiceCharacteristics, and some also appear in BleFitCharacteristics. A characteristic
    /// is therefore only unique together with its service UUID.
    /// </summary>
    public static class BleDfuCharacteristics
    {
        /// <summary>
        /// Kept as a const string so it can be used in attributes and switch labels; the Uuid
        /// fields below are parsed from these strings when the type is initialised.
        /// </summary>
        public const string ServiceUuidString = "213885C7-488A-412C-BA95-E36436B88C42";

        /// <summary>
        /// DfuCertificateWriteUuidString
        /// </summary>
        public const string DfuCertificateWriteUuidString = "C853AC0B-2175-4D1D-8396-8F866D1BA821";

        /// <summary>
        /// DfuFlashWriteUuidString
        /// </summary>
        public const string DfuFlashWriteUuidString = "7009C09B-B94F-42D4-8D68-676059F153AB";

        /// <summary>
        /// DfuNotifyUuidString
        /// </summary>
        public const string DfuNotifyUuidString = "1BCD1F06-1E72-4DAD-8EDB-8BFAEB4FE812";

        /// <summary>
        /// NegotiatedPacketDataLengthUuidString
        /// </summary>
        public const string NegotiatedPacketDataLengthUuidString = "DE1E1FD9-6056-4D89-8C49-5C3907AB694F";

        /// <summary>
        /// DfuCommandUuidString
        /// </summary>
        public const string DfuCommandUuidString = "B69669B0-EFFB-4568-9862-7D82F3391170";

        /// <summary>
        /// Gets the Uuid for the 'DfuService.
        /// </summary>
        public static readonly Uuid DfuServiceUuid = new Uuid(new Guid(ServiceUuidString));

        /// <summary>
        /// Gets the Name of the DFUCertificateWrt Characteristic
        /// </summary>
        public static readonly string DfuCertificateWrite = "DFUCertificateWrt";

        /// <summary>
        /// Gets the Uuid for DFUCertificateWrt Characteristics
        /// </summary>
        public static readonly Uuid DfuCertificateWriteUuid = new Uuid(new Guid(DfuCertificateWriteUuidString));
        /// <summary>
        /// Gets the Name of the DFUFlashWrt Characteristic
        /// </summary>
        public static readonly string DfuFlashWrite = "DFUFlashWrt";

        /// <summary>
        /// Gets the Uuid for the DFUFlashWrt Characteristics.
        /// </summary>
        public static readonly Uuid DfuFlashWriteUuid = new Uuid(new Guid(DfuFlashWriteUuidString));

        /// <summary>
        /// DfuNotify
        /// </summary>
        public static readonly string DfuNotify = "DFUNotify";

        /// <summary>
        /// DfuNotifyUuid
        /// </summary>
        public static readonly Uuid DfuNotifyUuid = new Uuid(new Guid(DfuNotifyUuidString));

        /// <summary>
        /// DfuMtu
        /// </summary>
        public static readonly string NegotiatedPacketDataLengthName = "DFUMtu";

        /// <summary>
        /// NegotiatedPacketDataLengthUuid
        /// </summary>
        public static readonly Uuid NegotiatedPacketDataLengthUuid = new Uuid(new Guid(NegotiatedPacketDataLengthUuidString));

        /// <summary>
         /// Gets the Name of the DFUCommand Characteristic
         /// </summary>
        public static readonly string DfuCommand = "DFUCommand";

        /// <summary>
        /// Gets the Uuid of the DFUCommand Characteristic
        /// </summary>
        public static readonly Uuid DfuCommandUuid = new Uuid(new Guid(DfuCommandUuidString));
    }
}
