using System;
using System.Threading.Tasks;

namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// Side arithmetic on EarSide, whose values combine as bits: Both is Left | Right.
    /// </summary>
    public static class EarSideExtentions
    {
        /// <summary>
        /// True for a single ear, Left or Right.
        /// </summary>
        public static bool IsMonaural(this EarSide side)
        {
            return side == EarSide.Left || side == EarSide.Right;
        }

        /// <summary>
        /// Throws unless side is a single ear, Left or Right.
        /// </summary>
        public static void VerifySingleEarSide(this EarSide side)
        {
            if (!side.IsMonaural())
                throw new ArgumentException($"A single ear side is expected, not {side}.", nameof(side));
        }

        /// <summary>
        /// True when side names no ear.
        /// </summary>
        public static bool IsNoEars(this EarSide side)
        {
            return side == EarSide.None;
        }

        /// <summary>
        /// True for both ears.
        /// </summary>
        public static bool IsBinaural(this EarSide side)
        {
            return side == EarSide.Both;
        }

        /// <summary>
        /// True when side holds every ear of otherSide (and otherSide names an ear).
        /// </summary>
        public static bool ContainsSide(this EarSide side, EarSide otherSide)
        {
            return otherSide != EarSide.None && (side & otherSide) == otherSide;
        }

        /// <summary>
        /// The ears of both sides together.
        /// </summary>
        public static EarSide GetCombinedSide(this EarSide side, EarSide otherSide)
        {
            return side | otherSide;
        }

        /// <summary>
        /// The ears that side and otherSide share.
        /// </summary>
        public static EarSide ReturnIntersecting(this EarSide side, EarSide otherSide)
        {
            return side & otherSide;
        }

        /// <summary>
        /// The ears of side that are not in otherSide.
        /// </summary>
        public static EarSide ReturnExcluding(this EarSide side, EarSide otherSide)
        {
            return side & ~otherSide & EarSide.Both;
        }

        /// <summary>
        /// The ears of side that are in none of otherSides.
        /// </summary>
        public static EarSide ReturnExcluding(this EarSide side, params EarSide[] otherSides)
        {
            foreach (var otherSide in otherSides) side = side.ReturnExcluding(otherSide);
            return side;
        }

        /// <summary>
        /// The ears of side and of all otherSides together.
        /// </summary>
        public static EarSide ReturnIncluding(this EarSide side, params EarSide[] otherSides)
        {
            foreach (var otherSide in otherSides) side |= otherSide;
            return side;
        }

        /// <summary>
        /// The other ear of a single ear; None for None and Both.
        /// </summary>
        public static EarSide ReturnOppositeSide(this EarSide side)
        {
            return side switch
            {
                EarSide.Left => EarSide.Right,
                EarSide.Right => EarSide.Left,
                _ => EarSide.None
            };
        }

        /// <summary>
        /// The other ear of a single ear; None for None and Both.
        /// </summary>
        public static EarSide GetOppositeSide(this EarSide side)
        {
            return side.ReturnOppositeSide();
        }

        /// <summary>
        /// Adds the ears of otherSide to side.
        /// </summary>
        public static EarSide Include(this ref EarSide side, EarSide otherSide)
        {
            side = side.GetCombinedSide(otherSide);
            return side;
        }

        /// <summary>
        /// Removes the ears of otherSide from side.
        /// </summary>
        public static EarSide Exclude(this ref EarSide side, EarSide otherSide)
        {
            side = side.ReturnExcluding(otherSide);
            return side;
        }

        /// <summary>
        /// Adds the ears of otherSide to side when condition holds.
        /// </summary>
        public static EarSide IncludeIf(this ref EarSide side, Func<bool> condition, EarSide otherSide)
        {
            return condition() ? side.Include(otherSide) : side;
        }

        /// <summary>
        /// Adds the ears of otherSide to side when condition holds; waits for the condition.
        /// </summary>
        public static EarSide IncludeIf(this ref EarSide side, Func<Task<bool>> condition, EarSide otherSide)
        {
            return condition().GetAwaiter().GetResult() ? side.Include(otherSide) : side;
        }

        /// <summary>
        /// The ears of side, with those of otherSide when condition holds.
        /// </summary>
        public static EarSide ReturnIncludingIf(this EarSide side, Func<bool> condition, EarSide otherSide)
        {
            return condition() ? side | otherSide : side;
        }

        /// <summary>
        /// Removes the ears of otherSide from side when condition holds.
        /// </summary>
        public static EarSide ExcludeIf(this ref EarSide side, Func<bool> condition, EarSide otherSide)
        {
            return condition() ? side.Exclude(otherSide) : side;
        }
    }
}
