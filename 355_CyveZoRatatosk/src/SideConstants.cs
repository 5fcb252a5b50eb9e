using System.Collections.Generic;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// A collection of shared constant Sides. For use with SideConstants.
    /// </summary>
    public static class SideConstants
    {
        /// <summary>
        /// A collection of left and right IReadOnlyList. For use with Sides.
        /// </summary>
        public static IReadOnlyList<Side> LeftAndRightSidesAsEnumerable { get { return new[] { Side.Left, Side.Right }; } }

        /// <summary>
        /// An IReadOnlyList of only the right side.
        /// </summary>
        public static IReadOnlyList<Side> RightSideAsEnumerable { get { return new[] { Side.Right }; } }

        /// <summary>
        /// An IReadOnlyList of only the left side.
        /// </summary>
        public static IReadOnlyList<Side> LeftSideAsEnumerable { get { return new[] { Side.Left }; } }

        /// <summary>
        /// An IReadOnlyList of only the side Both.
        /// </summary>
        public static IReadOnlyList<Side> BothSideAsEnumerable { get { return new[] { Side.Both }; } }
    }
}
