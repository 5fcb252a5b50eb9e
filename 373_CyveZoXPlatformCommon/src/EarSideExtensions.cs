namespace CyveZo.XPlatform.Common
{
    public static class EarSideExtensions
    {
        /// <summary>
        /// True for a single ear, Left or Right.
        /// </summary>
        public static bool IsMonaural(this EarSide side)
        {
            return side == EarSide.Left || side == EarSide.Right;
        }

        /// <summary>
        /// True for both ears.
        /// </summary>
        public static bool IsBinaural(this EarSide side)
        {
            return side == EarSide.Both;
        }
    }
}
