namespace CyveZo.XPlatform.CommonDataFormatAPI
{
    /// <summary>
    /// Defines payload data RFU Types
    /// </summary>
    public enum PayloadDataRFUType : short
    {
        /// <summary>
        /// Undefined = -1 marks an unset value. The real types start at 0.
        /// </summary>
        Undefined = -1,
        RemoteFirmwareUpdate = 0,
        RemoteFirmwareRestore = 1
    }
}
