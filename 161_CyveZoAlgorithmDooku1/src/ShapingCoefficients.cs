/*
 * Pairs a B filter and an A filter with a bandwidth label and an output scaling, and writes them
 * as "bandwidth;{B};{A};ScalingOut". Each filter's own text contains semicolons, so Parse reads
 * only the first and last semicolon fields directly. It recovers the two filters by locating
 * brace-delimited groups with Find and FindFilter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Algorithm.Dooku1
{
    [Serializable]
    public class ShapingCoefficients
    {
		public String Bandwidth;
		public Int32 ScalingOut;

        public ShapingCoefficients()
        {
            this.B = new Filter();
            this.A = new Filter();
        }

        public Filter B { get; set; }
		public Filter A { get; set; }

		public override string ToString()
		{
			return string.Format("{0};{{{1}}};{{{2}}};{3}", this.Bandwidth, this.B, this.A, ScalingOut);
		}

		private static List<int> Find(string text, char c)
		{
			//Find all occurences of the character c in the string text.
			int index = 0;
			List<int> positions = new List<int>();
			//Use while loop to search string, find next index if not -1 after first occurence
			do
			{
				// Searching from index + 1 means the first search starts at position 1, so a
				// character at position 0 is never reported.
				index = text.IndexOf(c, index + 1);
				if (index != -1)//store occurences if not -1
				{
					positions.Add(index);
				}
			}
			while (index != -1);//go on while a next occurrence is found
			return positions;
		}

		private static String[] FindFilter(string text)
		{
			int previous = 0;
			List<int> open = ShapingCoefficients.Find(text, '{');
			List<int> close = ShapingCoefficients.Find(text, '}');
			// The padding pairs each closing brace with the following opening brace, and a group
			// ends where the next opening brace lies after the current closing brace. For opens at
			// 5 and 16 and closes at 14 and 25, open becomes 5,16,26 and close becomes 14,14,25,
			// which gives the groups 5–14 and 16–25.
			open.Add(close.Last()+1);
			close.Insert(0, close.First());
			List<String> output = new List<string>();
			for (int i = 0; i < open.Count; i++)
			{
				if (open[i] > close[i])
				{
					output.Add(text.Substring(open[previous], close[i] - open[previous] + 1));
					previous = i;
				}
			}
			return output.ToArray();
		}

		public static ShapingCoefficients Parse(string text)
		{
			string[] all = text.Split(';');
			String[] filter = ShapingCoefficients.FindFilter(text);
			return new ShapingCoefficients()
			{
				Bandwidth = all.First(),
				ScalingOut = Int32.Parse(all.Last()),
				B = Filter.Parse(filter[0].Substring(1, filter[0].Length - 2)),
				A = Filter.Parse(filter[1].Substring(1, filter[1].Length - 2))
			};
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			var other = obj as ShapingCoefficients;
			return other != null && Object.Equals(this.A, other.A) && Object.Equals(this.B, other.B) && this.ScalingOut == other.ScalingOut && this.Bandwidth == other.Bandwidth;
		}

		public override int GetHashCode()
		{
			// Only the coefficients enter the hash. Equal objects still hash alike because Equals
			// compares those coefficients too.
			var values = this.A.FixedPointCoefficients.ToList();
			values.AddRange(this.B.FixedPointCoefficients);
			int hash = 17;
			foreach (int value in values)
			{
				hash = unchecked(hash * 31 + value);
			}
			return hash;
		}
	}
}
