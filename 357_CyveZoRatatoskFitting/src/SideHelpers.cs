using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk.Fitting
{
	/// <summary>
	/// Side arithmetic of the fitting workflows: Both stands for Left and Right together.
	/// </summary>
	internal static class SideHelpers
	{
		/// <summary>
		/// True when the side is the other side, or is Both and the other side is Left or Right.
		/// </summary>
		public static bool IncludesSide(this Side side, Side other)
		{
			return side == other || (side == Side.Both && (other == Side.Left || other == Side.Right));
		}

		public static Side OtherSide(this Side side)
		{
			switch (side)
			{
				case Side.Left:
					return Side.Right;
				case Side.Right:
					return Side.Left;
				default:
					throw new ArgumentException($"{side} has no other side", nameof(side));
			}
		}

		/// <summary>
		/// The one side that covers all given sides: Both once Left and Right are both given, None
		/// when none is.
		/// </summary>
		public static Side MergeSides(this IEnumerable<Side> sides)
		{
			var distinct = sides.Distinct().ToList();
			if (distinct.Count == 0)
			{
				return Side.None;
			}

			if (distinct.Contains(Side.Both) || (distinct.Contains(Side.Left) && distinct.Contains(Side.Right)))
			{
				return Side.Both;
			}

			return distinct.Count == 1 ? distinct[0] : Side.Unspecified;
		}
	}
}
