namespace CyveZo.Fuse.UI.Counseling
{
    /// <summary>
    /// Names used by text presenters for the image, text and grid assets they hold.
    /// </summary>
    public class TextPresenterXml : AssetPresenterXml
    {
        /// <summary>
        /// ImageAssets Element.
        /// </summary>
        public const string ImageAssetsElement = "ImageAssets";

        /// <summary>
        /// ImageAsset Element.
        /// </summary>
        public const string ImageAssetElement = "ImageAsset";

        /// <summary>
        /// TextAssets Element.
        /// </summary>
        public const string TextAssetsElement = "TextAssets";

        /// <summary>
        /// TextAsset Element.
        /// </summary>
        public const string TextAssetElement = "TextAsset";

        /// <summary>
        /// GridAssets Element.
        /// </summary>
        public const string GridAssetsElement = "GridAssets";

        /// <summary>
        /// GridAsset Element.
        /// </summary>
        public const string GridAssetElement = "GridAsset";

        /// <summary>
        /// The list and collection elements that group text assets.
        /// </summary>
        public const string TextAssetListElement = "TextAssetList";
        public const string TextAssetCollectionElement = "TextAssetCollection";

    }
}
