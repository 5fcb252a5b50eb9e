/*
 * Holds one filter's coefficients as fixed-point integers plus a power-of-two Scaling, converts
 * them to and from real values, checks them against the rules the shaping-filter validators apply,
 * and round-trips through the "Scaling;vector" text that Parse reads back.
 */
using MathNet.Numerics.LinearAlgebra;
using System;
using System.Linq;

namespace CyveZo.Algorithm.Dooku1
{
    [Serializable]
	public class Filter
    {
		public int[] FixedPointCoefficients { get; set; }
		public int Scaling { get; set; }
		/// <summary>
		/// The real value is fixed × 2^Scaling × 2^-23; for example, 4194304 with Scaling 1 gives
		/// 4194304 × 2 / 8388608 = 1.0.
		/// </summary>
		public Vector Coefficients
		{
			get
			{
				return Vector.Create(FixedPointCoefficients.Select(Convert.ToDouble).ToArray()) * Math.Pow(2, Scaling) * Math.Pow(2, -23);
			}
			set
			{
				// Setting stores value × 2^23 rounded by Convert.ToInt32 and resets Scaling to 0,
				// so the getter returns the same values within rounding.
				Vector fixedPoint = value * Math.Pow(2, 23);
				this.FixedPointCoefficients = fixedPoint.Select(Convert.ToInt32).ToArray();
				this.Scaling = 0;
			}
		}

		public bool IsStable()
		{
			// Passes the scaled real coefficients, not the raw integers, to Matlab.roots, and
			// returns true only when every root's magnitude is below 1.
			var roots = Matlab.roots(this.Coefficients);
			var max = Matlab.max(Matlab.abs(roots));
			return max < 1;
		}

		public bool IsCorrectNumberOfCoefficients()
		{
			return this.FixedPointCoefficients.Length == 6;
		}

		public bool IsInRange()
		{
			var min = this.FixedPointCoefficients.Min();
			var max = this.FixedPointCoefficients.Max();
			return min >= 0 && max <= Math.Pow(2, 24) - 1;
		}

		public bool IsSymmetry()
		{
			// Compares each element of the first half with its mirror. The middle element of an
			// odd-length array is never checked, and an empty array counts as symmetric.
			int max = this.FixedPointCoefficients.Length / 2;
			for (int indCoef = 0; indCoef < max; ++indCoef)
			{
				if (this.FixedPointCoefficients[indCoef] != this.FixedPointCoefficients[this.FixedPointCoefficients.Length - 1 - indCoef])
				{
					return false;
				}
			}
			return true;
		}
		public override string ToString()
		{
			string text = new Vector(this.FixedPointCoefficients.Select(Convert.ToDouble).ToArray()).ToMatlabString();
			return string.Format("{0};{1}", this.Scaling, text);
		}

		public static Filter Parse(string value)
		{
			string[] s = value.Split(';');
			Filter filter = new Filter();
			filter.Scaling = int.Parse(s[0]);
			filter.FixedPointCoefficients = MathNet.Numerics.LinearAlgebra.Vector.ParseMatlabString(s[1]).Select(Convert.ToInt32).ToArray();
			return filter;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			Filter other = obj as Filter;
			return other != null && this.FixedPointCoefficients.SequenceEqual(other.FixedPointCoefficients) && this.Scaling == other.Scaling;
		}

		public override int GetHashCode()
		{
			var values = this.FixedPointCoefficients.ToList();
			values.Add(this.Scaling);
			int hash = 17;
			foreach (int value in values)
			{
				hash = unchecked(hash * 31 + value);
			}
			return hash;
		}
	}
}
