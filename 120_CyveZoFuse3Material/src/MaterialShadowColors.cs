/*
 * Shadow colour strings for the same six surfaces in resting and raised form; all twelve hold the
 * same eight-digit hex string, so giving a surface its own colour means editing its member alone.
 */
namespace CyveZo.Fuse3.Material
{
    public static class MaterialShadowColors
    {
        public const string HEADER = "#FFCCCCCC";
        public const string HEADER_RAISED = "#FFCCCCCC";

        public const string CARD = "#FFCCCCCC";
        public const string CARD_RAISED = "#FFCCCCCC";

        public const string FOOTER = "#FFCCCCCC";
        public const string FOOTER_RAISED = "#FFCCCCCC";

        public const string DRAWER_LEFT = "#FFCCCCCC";
        public const string DRAWER_LEFT_RAISED = "#FFCCCCCC";

        public const string DRAWER_RIGHT = "#FFCCCCCC";
        public const string DRAWER_RIGHT_RAISED = "#FFCCCCCC";

        public const string POPUP = "#FFCCCCCC";
        public const string POPUP_RAISED = "#FFCCCCCC";
    }
}
