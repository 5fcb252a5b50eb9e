/*
 * Shadow direction values for six surfaces, each _RAISED equal to its resting one: header, card
 * and popup 270, footer 90, left drawer 0, right drawer 180.
 */
namespace CyveZo.Fuse3.Material
{
    public static class MaterialShadowDirectionSizes
    {
        public const double HEADER = 270;
        public const double HEADER_RAISED = 270;

        public const double CARD = 270;
        public const double CARD_RAISED = 270;

        public const double FOOTER = 90;
        public const double FOOTER_RAISED = 90;

        public const double DRAWER_LEFT = 0;
        public const double DRAWER_LEFT_RAISED = 0;

        public const double DRAWER_RIGHT = 180;
        public const double DRAWER_RIGHT_RAISED = 180;

        public const double POPUP = 270;
        public const double POPUP_RAISED = 270;
    }
}
