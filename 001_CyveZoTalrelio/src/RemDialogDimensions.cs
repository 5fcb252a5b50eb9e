/*
 * Fixed edge values for a dialog; Right minus Left gives 790, and Bottom minus Top gives 590.
 */
namespace CyveZo.Talrelio
{
    public static class RemDialogDimensions 
    {
        public const int Left = 10;
        public const int Top = 10;
        public const int Right = 800;
        public const int Bottom = 600;
    }
}
