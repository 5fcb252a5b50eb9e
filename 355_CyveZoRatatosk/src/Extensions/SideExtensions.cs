using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk.Extensions
{
    /// <summary>
    /// Checks on a side argument.
    /// </summary>
    public static class SideExtensions
    {
        /// <summary>
        /// Throws unless the side is a single ear, left or right.
        /// </summary>
        public static void MustBeLeftOrRight(this Side side)
        {
            if (side != Side.Left && side != Side.Right)
            {
                throw new ArgumentOutOfRangeException(nameof(side), side, "Side must be Left or Right.");
            }
        }

        /// <summary>
        /// The one side the sides name: a single side is itself, several are Both, none is None.
        /// </summary>
        public static Side MergeSides(this IEnumerable<Side> sides)
        {
            var distinct = sides.Distinct().ToArray();
            if (distinct.Length == 0)
            {
                return Side.None;
            }

            return distinct.Length == 1 ? distinct[0] : Side.Both;
        }
    }
}
