/*
 * Shadow opacities for six surfaces; every one of the twelve values, resting and raised, is 1, so
 * opacity does not differ between the two forms.
 */
namespace CyveZo.Fuse3.Material
{
    public static class MaterialShadowOpacitySizes
    {
        public const double HEADER = 1;
        public const double HEADER_RAISED = 1;

        public const double CARD = 1;
        public const double CARD_RAISED = 1;

        public const double FOOTER = 1;
        public const double FOOTER_RAISED = 1;

        public const double DRAWER_LEFT = 1;
        public const double DRAWER_LEFT_RAISED = 1;

        public const double DRAWER_RIGHT = 1;
        public const double DRAWER_RIGHT_RAISED = 1;

        public const double POPUP = 1;
        public const double POPUP_RAISED = 1;
    }
}
