/*
 * Blur sizes for six shadowed surfaces, each with a resting value and a larger _RAISED one: header
 * and footer 3 to 5, card 5 to 8, both drawers 19 to 21, popup 15 to 20.
 */
namespace CyveZo.Fuse3.Material
{
    public static class MaterialShadowBlurSizes
    {
        public const double HEADER = 3;
        public const double HEADER_RAISED = 5;
        
        public const double CARD = 5;
        public const double CARD_RAISED = 8;

        public const double FOOTER = 3;
        public const double FOOTER_RAISED = 5;

        public const double DRAWER_LEFT = 19;
        public const double DRAWER_LEFT_RAISED = 21;

        public const double DRAWER_RIGHT = 19;
        public const double DRAWER_RIGHT_RAISED = 21;

        public const double POPUP = 15;
        public const double POPUP_RAISED = 20;
    }
}
