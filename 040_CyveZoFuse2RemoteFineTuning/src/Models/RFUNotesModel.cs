namespace CyveZo.Fuse2.RemoteFineTuning.Models
{
    /// <summary>
    /// RFUNotesModel after release notes retrieval from cloud.
    /// </summary>
    public class RFUNotesModel
    {
        /// <summary>
        /// The release notes language in ISO format.
        /// </summary>
        public string LanguageCode { get; private set; }

        /// <summary>
        /// The release notes text.
        /// </summary>
        public string MarketingInfo { get; private set; }

        /// <summary>
        /// The release notes version number is in release notes file name.
        /// </summary>
        public string Version { get; private set; }

        /// <summary>
        /// Constructor to create an instance of RFUNotesModel.
        /// </summary>
        public RFUNotesModel(string language, string marketInfo, string version)
        {
            // Values are stored as given, with no null or format check.
            LanguageCode = language;
            MarketingInfo = marketInfo;
            Version = version;
        }
    }
}
