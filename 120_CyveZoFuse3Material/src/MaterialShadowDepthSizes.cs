/*
 * Shadow depths for six surfaces: header and footer rise from 0.7 to 1 when raised, card and both
 * drawers from 1 to 2, and popup stays at 0 in both forms.
 */
namespace CyveZo.Fuse3.Material
{
    public static class MaterialShadowDepthSizes
    {
        public const double HEADER = 0.7;
        public const double HEADER_RAISED = 1;

        public const double CARD = 1;
        public const double CARD_RAISED = 2;

        public const double FOOTER = 0.7;
        public const double FOOTER_RAISED = 1;

        public const double DRAWER_LEFT = 1;
        public const double DRAWER_LEFT_RAISED = 2;

        public const double DRAWER_RIGHT = 1;
        public const double DRAWER_RIGHT_RAISED = 2;

        public const double POPUP = 0;
        public const double POPUP_RAISED = 0;
    }
}
