using System;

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
    }
}
