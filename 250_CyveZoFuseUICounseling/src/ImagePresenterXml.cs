namespace CyveZo.Fuse.UI.Counseling
{
    /// <summary>
    /// Names for an image presenter's list of image assets.
    /// </summary>
    public class ImagePresenterXml : AssetPresenterXml
    {
        /// <summary>
        /// ImageAssets Element.
        /// </summary>
        public const string ImageAssetsElement = "ImageAssets";

        /// <summary>
        /// ImageAsset Element.
        /// </summary>
        public const string ImageAssetElement = "ImageAsset";
    }
}
