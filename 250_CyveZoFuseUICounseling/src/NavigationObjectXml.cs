using System;

namespace CyveZo.Fuse.UI.Counseling
{
    /// <summary>
    /// Attribute and element names shared by every navigation object's XML.
    /// </summary>
    public class NavigationObjectXml : Constants
    {
        /// <summary>
        /// Type of the Navigation Object to be created (i.e. ImagePresenter, VideoPresenter, etc)
        /// </summary>
        public const string TypeAttribute = "Type";

        /// <summary>
        /// ID of the Navigation Object.
        /// </summary>
        public const string IDAttribute = "ID";

        /// <summary>
        /// Collection of child Navigation Objects.
        /// </summary>
        public const string ChildrenElement = "Children";

        /// <summary>
        /// Name of the Navigation Object.
        /// </summary>
        public const string NameAttribute = "Name";

        /// <summary>
        /// Tool tip text of the Navigation Object.
        /// </summary>
        public const string ToolTipTextAttribute = "ToolTipText";

        /// <summary>
        /// Image Name of the Navigation Object.
        /// </summary>
        public const string ImageNameAttribute = "ImageName";
    }
}
