using System;

namespace CyveZo.Fuse.UI.Counseling
{
    /// <summary>
    /// Names shared by the ImageInfo and IconInfo elements. Only IsLanguageNeutral is read by
    /// AssetPresenter.
    /// </summary>
    public class AssetInfoXml : Constants
    {
        /// <summary>
        /// String readable version of the Asset Type.
        /// </summary>
        public const string AssetTypeAttribute = "AssetType";

        /// <summary>
        /// Determines if the Asset is Language Neutral.
        /// </summary>
        public const string IsLanguageNeutralAttribute = "IsLanguageNeutral";
    }
}
