namespace CyveZo.Fuse.Common
{
    /// <summary>
    /// Ears as bits (Left 1, Right 2, Both 3): what a side holds, joins, shares and leaves.
    /// </summary>
    public static class EarSideExtensions
    {
        /// <summary>
        /// True when side holds every ear of otherSide (and otherSide names an ear).
        /// </summary>
        public static bool ContainsSide(this EarSide side, EarSide otherSide)
        {
            return otherSide != EarSide.NO_EARS && (side & otherSide) == otherSide;
        }

        public static EarSide GetCombinedSide(this EarSide side, EarSide otherSide)
        {
            return side | otherSide;
        }

        /// <summary>
        /// The ears that side and otherSide share.
        /// </summary>
        public static EarSide GetFilteredSide(this EarSide side, EarSide otherSide)
        {
            return side & otherSide;
        }

        /// <summary>
        /// The other ear of a single ear; None for None and Both.
        /// </summary>
        public static EarSide GetOppositeSide(this EarSide side)
        {
            return side == EarSide.LEFT_EAR ? EarSide.RIGHT_EAR : side == EarSide.RIGHT_EAR ? EarSide.LEFT_EAR : EarSide.NO_EARS;
        }

        public static bool IsMonaural(this EarSide side)
        {
            return side == EarSide.LEFT_EAR || side == EarSide.RIGHT_EAR;
        }

        public static bool IsBinaural(this EarSide side)
        {
            return side == EarSide.BOTH_EARS;
        }
    }
}
