namespace CyveZo.XPlatform.CommonDataFormatAPI
{
    /// <summary>
    /// Defines payload data Remote Content Types
    /// </summary>
    public enum PayloadDataRemoteContentType : short
    {
        /// <summary>
        /// Undefined = -1 marks an unset value. The content types are numbered from 0 to 6.
        /// </summary>
        Undefined = -1,
        DataStorageConsent = 0,
        ADLRawData = 1,
        ADLSettings = 2,
        AppMyUsage = 3,
        DeviceHistoryRecord = 4,
        LicenceUpdate = 5,
        Audiogram = 6
    }
}
