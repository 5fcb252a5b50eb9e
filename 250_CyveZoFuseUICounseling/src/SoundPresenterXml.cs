namespace CyveZo.Fuse.UI.Counseling
{
    /// <summary>
    /// Names for a sound presenter's list of sound assets.
    /// </summary>
    public class SoundPresenterXml : AssetPresenterXml
    {
        /// <summary>
        /// SoundAssets element.
        /// </summary>
        public const string SoundAssetsElement = "SoundAssets";

        /// <summary>
        /// SoundAsset element.
        /// </summary>
        public const string SoundAssetElement = "SoundAsset";

    }
}
