namespace CyveZo.XPlatform.CommonDataFormatAPI
{
    /// <summary>
    /// Defines payload data RFT Types
    /// </summary>
    public enum PayloadDataRFTType : short
    {
        /// <summary>
        /// Undefined = -1 marks an unset value. The real types count up from 0.
        /// </summary>
        Undefined = -1,
        RFTDispenser = 0,
        RFTRestore = 1,
        RFTUpdate = 2,
        RFTSettings = 3
    }
}
