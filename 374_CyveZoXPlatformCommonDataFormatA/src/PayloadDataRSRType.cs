namespace CyveZo.XPlatform.CommonDataFormatAPI
{
    /// <summary>
    /// Defines payload data RSR Types
    /// </summary>
    public enum PayloadDataRSRType : short
    {
        /// <summary>
        /// Undefined = -1 marks an unset value. The real types start at 0.
        /// </summary>
        Undefined = -1,
        RSRQuestionaire = 0,
        RSRSettings = 1,
        RSRMessage = 2
    }
}
