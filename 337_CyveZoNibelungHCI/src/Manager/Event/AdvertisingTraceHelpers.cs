/*
 * Turns raw advertising report bytes into a text dump for tracing, with one line per field,
 * starting at a given index within a larger buffer. The public overloads can add a report-number
 * header and then share one private formatter for plain reports. That formatter reads the
 * variable-length data and finds the RSSI byte after it. Directed reports are formatted inline
 * from their fixed 16-byte layout. Input that is too short produces an error line instead of an
 * exception.
 */
using Nibelung.Domain;
using CyveZo.Nibelung.Communication.Base.HCI.Advertising;
using CyveZo.Nibelung.Core;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

namespace CyveZo.Nibelung.HCI.Manager.Event
{
	[ExcludeFromCodeCoverage]
	internal class AdvertisingTraceHelpers
	{
        public static string DumpRawReport(byte[] data, int index)
        {
            return DumpRawReport(new StringBuilder(), data, index).ToString();
        }

        public static string DumpRawReport(byte[] data, int index, int reportNumber, int reportTotal)
		{
			var sb = new StringBuilder();

			sb.AppendFormatLine("Report {0} / {1}, starting at offset: {2}", reportNumber, reportTotal, index);

			return DumpRawReport(sb, data, index).ToString();
		}

		public static string DumpRawDirectReport(byte[] data, int index, int reportNumber, int reportTotal)
		{
			var sb = new StringBuilder();

			sb.AppendFormatLine("Report {0} / {1}, starting at offset: {2}", reportNumber, reportTotal, index);

			// Copies everything from index onward, which may include later reports, so the length
			// check below only catches input that is too short.
			var d = data.Skip(index).ToArray();

			if (d.Length < 16)
			{
				sb.AppendLine("ERROR: Not enough data");
				return sb.ToString();
			}

			sb.AppendFormatLine("[0]    : Event Type ({0} = {1})", d[0], (AdvertisingEventType)d[0]);

			var address = d.Skip(2).Take(6).ToArray();
			var dirAddr = new AddressWithoutType(address);

			sb.AppendFormatLine("[1]    : Direct Address Type ({0} = {1})", d[1], (AddressType)d[1]);
			sb.AppendFormatLine("[2-7]  : Direct Address Bytes ({0}) ({1})", address.ToHexString(false), dirAddr);

			var address2 = d.Skip(9).Take(6).ToArray();
			var addr2 = new AddressWithoutType(address2);

			sb.AppendFormatLine("[8]    : Address Type ({0} = {1})", d[8], (AddressType)d[8]);
			sb.AppendFormatLine("[9-14] : Address Bytes ({0}) ({1})", address2.ToHexString(false), addr2);

			var rssi = d[15];
			// Printed both as the raw byte and as a signed value, so 200 appears as -56.
			sb.AppendFormatLine("[15]   : RSSI ({0} = {1})", rssi, (sbyte) rssi);
			sb.AppendLine();

			return sb.ToString();
		}

		private static StringBuilder DumpRawReport(StringBuilder sb, byte[] data, int index)
		{
			var d = data.Skip(index).ToArray();

			if (d.Length < 10)
			{
				sb.AppendLine("ERROR: Not enough data");
				return sb;
			}

			sb.AppendFormatLine("[0]   : Event Type ({0} = {1})", d[0], (AdvertisingEventType) d[0]);
			var addressType = (AddressType)d[1];
			sb.AppendFormatLine("[1]   : Address Type ({0} = {1})", d[1], addressType);

			var address = d.Skip(2).Take(6).ToArray();
			var addr = new AddressWithoutType(address);

			sb.AppendFormatLine("[2-7] : Address Bytes ({0}) ({1})", address.ToHexString(false), addr);

			var dataLen = d[8];

			sb.AppendFormatLine("[8]   : Data Length ({0})", dataLen);

			// Flags a declared length longer than what remains after the 10 fixed bytes: with 12
			// bytes left and a length of 5, it reports expected 5 against 2.
			var mismatch = d.Length - 10 < dataLen ? string.Format(" !! LENGTH MISMATCH (expected (from [{0}]) {1} : {2})", 8, dataLen, d.Length - 10) : "";

			sb.AppendFormatLine("[9]   : Data  {0}{1}", d.Skip(9).Take(dataLen).ToHexString(false), mismatch);

			// The RSSI sits right after the data, so with 5 data bytes it is at offset 14 and
			// needs at least 15 bytes; with fewer, the index is reported as invalid.
			if ((9 + dataLen) >= d.Length)
			{
				sb.AppendFormatLine("[{0}]   : RSSI <invalid index>", 9 + dataLen);
			}
			else
			{
				var rssi = d[9 + dataLen];
				sb.AppendFormatLine("[{0}]  : RSSI ({1} = {2})", 9 + dataLen, rssi, (sbyte)rssi);
			}

			sb.AppendLine();

			return sb;
		}
	}
}
