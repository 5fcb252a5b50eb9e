namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// Localized release notes for one firmware version, for a given instrument.
    /// </summary>
    public class RFUReleaseNotesDataModel
    {
        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>The version.</value>
        public string Version { get; set; }

        public string LanguageCode { get; set; }

        public string MarketingInfo { get; set; }

        public HearingInstrumentDataModel HearingInstrument { get; set; }

        public int MarketingInfoId { get; set; }
    }
}
