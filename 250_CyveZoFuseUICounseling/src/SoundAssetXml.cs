namespace CyveZo.Fuse.UI.Counseling
{
    /// <summary>
    /// Names for one sound asset. Its sound file and image file each have their own AssetInfo
    /// element.
    /// </summary>
    public class SoundAssetXml : Constants
    {
        /// <summary>
        /// Name of the SoundAsset.
        /// </summary>
        public const string NameAttribute = "Name";

        /// <summary>
        /// Sound File name of the SoundAsset.
        /// </summary>
        public const string SoundNameAttribute = "SoundName";

        /// <summary>
        /// Image File name of the SoundAsset.
        /// </summary>
        public const string ImageNameAttribute = "ImageName";

        /// <summary>
        /// AssetInfo for the SoundAsset.
        /// </summary>
        public const string SoundInfoElement = "SoundInfo";

        /// <summary>
        /// AssetInfo for the Image file.
        /// </summary>
        public const string ImageInfoElement = "ImageInfo";

        /// <summary>
        /// ReportText of the SoundAsset.
        /// </summary>
        public const string ReportTextAttribute = "ReportText";

    }
}
