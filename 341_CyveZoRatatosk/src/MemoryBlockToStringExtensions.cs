/*
 * Renders a memory block as hex-dump text. The first line gives the element count as four hex
 * digits, followed by column labels cut to fit the data length. Each following row starts with its
 * six-digit hex address. Byte spaces show 16 values per row plus a character column, 16-bit spaces
 * show 8 per row, and 32-bit spaces show 4 per row. Any other word size gives an empty string.
 */
using System.Text;
using CyveZo.XPlatform.HardwareExtensions;

namespace CyveZo.Ratatosk
{
	public static class MemoryBlockToStringExtensions
	{
		private const string Header8 = "-0 -1 -2 -3 -4 -5 -6 -7  -8 -9 -a -b -c -d -e -f ";
		private const string Header16 = "---0 ---1 ---2 ---3  ---4 ---5 ---6 ---7 ";
		private const string Header32 = "-------0 -------1  -------2 -------3 ";

		public static string ToStringEx(this MemoryBlock mb)
		{
			var result = new StringBuilder();
			var startAddress = mb.Address;

			if (mb.MemorySpace.WordSize == 1)
			{
				var data = (byte[])mb.Data;
				result.AppendFormat("({0:x4}):  {1}", data.Length, Header8.ChopStr(16, 2, 7, data.Length));
				result.AppendLine();
				for (int i = 0; i < data.Length; i += 16)
				{
					var line = new StringBuilder();
					line.AppendFormat("{0:x6}: ", i + startAddress);
					var len = 16;
					if (len + i > data.Length)
						len = data.Length - i;

					var chars = new StringBuilder(" | ");
					for (var j = 0; j < len; j++)
					{
						var b = data[i + j];
						line.AppendFormat(" {0:x2}", b);

						if (j == 7)
							line.Append(" ");

						var cHar = (char)b;
						// Bytes outside printable ASCII 32..126 are shown as '.'.
						if ((b < 32) || (b > 126))
							cHar = '.';
						chars.Append(cHar);
					}
					// A full row takes 8 address characters, sixteen 3-character bytes and the
					// one-space gap, 57 in total. Padding to that width keeps the character column
					// aligned on a short last row.
					line = new StringBuilder(line.ToString().PadRight(57, ' '));
					line.Append(chars);
					line.AppendLine();

					result.Append(line);
				}
			}
			else if (mb.MemorySpace.WordSize == 2)
			{
				var data = (short[])mb.Data;
				result.AppendFormat("({0:x4}):  {1}", data.Length, Header16.ChopStr(8, 4, 3, data.Length));
				result.AppendLine();
				for (int i = 0; i < data.Length; i += 8)
				{
					var line = new StringBuilder();
					line.AppendFormat("{0:x6}: ", i + startAddress);
					var len = 8;
					if (len + i > data.Length)
						len = data.Length - i;

					for (var j = 0; j < len; j++)
					{
						var s = data[i + j];
						line.AppendFormat(" {0:x4}", (ushort)s);

						if (j == 3)
							line.Append(" ");
					}

					line.AppendLine();
					result.Append(line);
				}
			}
			else if (mb.MemorySpace.WordSize == 4)
			{
				var data = (int[])mb.Data;
				result.AppendFormat("({0:x4}):  {1}", data.Length, Header32.ChopStr(4, 8, 1, data.Length));
				result.AppendLine();
				for (int i = 0; i < data.Length; i += 4)
				{
					var line = new StringBuilder();
					line.AppendFormat("{0:x6}: ", i + startAddress);
					var len = 4;
					if (len + i > data.Length)
						len = data.Length - i;

					for (var j = 0; j < len; j++)
					{
						var tt = data[i + j];
						// Each word passes through ExConversions.SwapUpperAndLower16Bits before
						// printing. The unchecked uint cast lets negative results print as plain
						// eight-digit hex.
						line.AppendFormat(" {0:x8}", unchecked((uint)ExConversions.SwapUpperAndLower16Bits(tt)));

						if (j == 1)
							line.Append(" ");
					}
					line.AppendLine();
					result.Append(line);
				}
			}
			return result.ToString();
		}

		private static string ChopStr(this string str, int max, int width, int split, int length)
		{
			// Keeps one label per shown column, up to max, and adds the gap character only when
			// more than split columns appear. With Header8 and 5 bytes, 5 is not above 7, so the
			// cut is 5*3 = 15, giving "-0 -1 -2 -3 -4". With 16 bytes the cut is 1 + 16*3 = 49,
			// the whole header.
			return str.Substring(0, (System.Math.Min(max, length) > split ? 1 : 0) + (System.Math.Min(max, length) * (width + 1))).TrimEnd();
		}
	}
}
