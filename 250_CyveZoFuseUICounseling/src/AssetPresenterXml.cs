/*
 * Names of the XML elements and attributes that AssetPresenter's Parse and GetElement read and
 * write, in addition to the Type, ID, Name, ToolTipText and ImageName names inherited from
 * NavigationObjectXml.
 */
namespace CyveZo.Fuse.UI.Counseling
{
    public class AssetPresenterXml : NavigationObjectXml
    {
        /// <summary>
        /// AssetInfo for the images image.
        /// </summary>
        public const string ImageInfoElement = "ImageInfo";

        /// <summary>
        /// AssetInfo for the icon image.
        /// </summary>
        public const string IconInfoElement = "IconInfo";

        /// <summary>
        /// Icon Name of the asset.
        /// </summary>
        public const string IconNameAttribute = "IconName";

        /// <summary>
        /// Explanations element.
        /// </summary>
        public const string ExplanationsElement = "Explanations";

        /// <summary>
        /// Each Explanation sits inside Explanations and carries Header and Text attributes whose
        /// values are string-service IDs.
        /// </summary>
        public const string ExplanationElement = "Explanation";

        public const string ExplanationHeaderAttribute = "Header";

        public const string ExplanationTextAttribute = "Text";

        /// <summary>
        /// CanAddNotes, CanDrawOn, CanAddToReport, WarnOnReportDuplicate, IsExpanded and
        /// HasSeparator hold boolean text, which Parse lower-cases before converting.
        /// </summary>
        public const string CanAddNotesAttribute = "CanAddNotes";

        public const string CanDrawOnAttribute = "CanDrawOn";

        public const string CanAddToReportAttribute = "CanAddToReport";

        public const string PartnerIDAttribute = "PartnerID";

        public const string ReportSectionNameAttribute = "ReportSectionName";

        public const string ReportTextAttribute = "ReportText";

        public const string WarnOnReportDuplicateAttribute = "WarnOnReportDuplicate";

        public const string IsExpandedAttribute = "IsExpanded";

        public const string HasSeparator = "HasSeparator";

    }
}
