namespace CyveZo.XPlatform.BLE.TALDERIO.Contracts
{
    using System;
    using Ble.Contracts;

    /// <summary>
    /// Hdi service. Every characteristic UUID here is identical to its counterpart in
    /// BleDfuCharacteristics; only the service UUID and the names differ.
    /// </summary>
    public static class HdiServiceCharacteristics
    {
        public const string ServiceUuidString = "4FD741F4-4C36-484A-8F2C-F468459DBA42";

        /// <summary>
        /// HdiCertificateWriteUuidString
        /// </summary>
        public const string HdiCertificateWriteUuidString = "C853AC0B-2175-4D1D-8396-8F866D1BA821";

        /// <summary>
        /// HdiFlashWriteUuidString
        /// </summary>
        public const string HdiFlashWriteUuidString = "7009C09B-B94F-42D4-8D68-676059F153AB";

        /// <summary>
        /// HdiNotifyUuidString
        /// </summary>
        public const string HdiNotifyUuidString = "1BCD1F06-1E72-4DAD-8EDB-8BFAEB4FE812";

        /// <summary>
        /// HdiNegotiatedPacketDataLengthUuidString
        /// </summary>
        public const string HdiNegotiatedPacketDataLengthUuidString = "DE1E1FD9-6056-4D89-8C49-5C3907AB694F";

        /// <summary>
        /// HdiCommandUuidString
        /// </summary>
        public const string HdiCommandUuidString = "B69669B0-EFFB-4568-9862-7D82F3391170";

        /// <summary>
        /// Gets the Uuid for the HdiService.
        /// </summary>
        public static readonly Uuid HdiServiceUuid = new Uuid(new Guid(ServiceUuidString));

        /// <summary>
        /// Gets the Name of the HdiCertificateWrt Characteristic
        /// </summary>
        public static readonly string HdiCertificateWrite = "HDICertificateWrt";

        /// <summary>
        /// Gets the Uuid for HdiCertificateWrt Characteristics
        /// </summary>
        public static readonly Uuid HdiCertificateWriteUuid = new Uuid(new Guid(HdiCertificateWriteUuidString));

        /// <summary>
        /// Gets the Name of the HdiFlashWrt Characteristic
        /// </summary>
        public static readonly string HdiFlashWrite = "HDIFlashWrt";

        /// <summary>
        /// Gets the Uuid for the HdiFlashWrt Characteristics.
        /// </summary>
        public static readonly Uuid HdiFlashWriteUuid = new Uuid(new Guid(HdiFlashWriteUuidString));

        /// <summary>
        /// HdiNotify
        /// </summary>
        public static readonly string HdiNotify = "HDINotify";

        /// <summary>
        /// HdiNotifyUuid
        /// </summary>
        public static readonly Uuid HdiNotifyUuid = new Uuid(new Guid(HdiNotifyUuidString));

        /// <summary>
        /// HdiMtu
        /// </summary>
        public static readonly string HdiNegotiatedPacketDataLengthName = "HDIMtu";

        /// <summary>
        /// HdiNegotiatedPacketDataLengthUuid
        /// </summary>
        public static readonly Uuid HdiNegotiatedPacketDataLengthUuid = new Uuid(new Guid(HdiNegotiatedPacketDataLengthUuidString));

        /// <summary>
        /// Gets the Name of the HdiCommand Characteristic
        /// </summary>
        public static readonly string HdiCommand = "HDICommand";

        /// <summary>
        /// Gets the Uuid of the HdiCommand Characteristic
        /// </summary>
        public static readonly Uuid HdiCommandUuid = new Uuid(new Guid(HdiCommandUuidString));
    }
}
