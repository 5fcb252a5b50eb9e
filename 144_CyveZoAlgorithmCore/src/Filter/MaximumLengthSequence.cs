/*
 * Builds a ±1 maximum-length sequence from a 16-bit shift register. Each step takes the parity of
 * the register bits selected by the table mask for the requested length, shifts it in, and emits
 * +1 for bit 0 or -1 for bit 1.
 */
using System.Linq;
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Core.Filter
{
	public class MaximumLengthSequence
	{
		private static readonly Dictionary<int, int>
			PolyMls = new Dictionary<int, int>
				{
					{   3,    3 },
					{   7,    5 },
					{  15,    9 },
					{  31,   18 },
					{  63,   33 },
					{ 127,   65 },
					{ 255,  177 },
					{ 511,  264 },
					{1023,  576 },
					{2047, 1026 },
					{4095, 2124 },
				};

		public static int[] PossibleMlsSequence { get { return PolyMls.Keys.ToArray(); } }

		public static int PolyMask(int nMask)
		{
			// A length missing from the table throws KeyNotFoundException.
			return PolyMls[nMask];
		}

		public static Vector GetMaximumLengthSequence (int length)
		{
			var ncoefic = PolyMls[length];
			// The register starts all ones, so it is nonzero and the feedback does not lock at
			// zero.
			ushort rand = 0xffff;
			var filtermask = (short)length;

			// Krank out the mls
			var mask = Vector.Zeros(length);
			for (var i = 0; i < length; i++)
			{
				var masked = (short)(rand & (short)ncoefic);
				var rand16 = masked;
				// These shifts fold all 16 bits onto bit 0, leaving the parity of the masked bits
				// there; for example, masked 0b101 gives parity 0.
				rand16 = (short)(rand16 ^ rand16 >> 8);
				rand16 = (short)(rand16 ^ rand16 >> 4);
				rand16 = (short)(rand16 ^ rand16 >> 2);
				rand16 = (short)((rand16 ^ rand16 >> 1) & 1);  //  binary 'sum'.
				// Each key is all ones in its low bits, so this keeps the register as wide as the
				// sequence before the shift.
				rand = (ushort)(rand & filtermask);		//  mask off bits not in the mls      
				rand = (ushort)((rand << 1) + rand16);
				mask[i] = (double)(-2 * rand16 + 1);
			}
			return mask;
		}
	}
}
