/*
 * Converts environment data entries to and from text. Each entry becomes a byte array of a 2-byte
 * Id, a 4-byte Offset and then its data, in BitConverter's machine byte order.
 * ArrayStringSerializer<byte> turns that array into text, and the entries are joined with ';'.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.Ratatosk.Product.Environment {
	public class EnvironmentDataEntrySerializer : ValueSerializer, IStringSerializer<EnvironmentDataEntry[]> {

		public override string Serialize(object value) {
			return ToString(value as EnvironmentDataEntry[]);
		}

		public override object Deserialize(string text) {
			return FromString(text);
		}

		/// <summary>
		/// A null entry becomes an empty byte array. Id 2, Offset 16 and data [7] give seven bytes.
		/// </summary>
		private string SingleEntryToString(EnvironmentDataEntry instance) {
			var list = new List<byte>();
			if (instance != null) {
				list.AddRange(BitConverter.GetBytes(instance.Id));
				list.AddRange(BitConverter.GetBytes(instance.Offset));
				list.AddRange(instance.Data);
			}
			return ArrayStringSerializer<byte>.ToString(list.ToArray());
		}

		public string ToString(EnvironmentDataEntry[] instance) {
			if (instance == null)
				return string.Empty;

			return string.Join(";", instance.Select(SingleEntryToString).ToArray());
		}

		public EnvironmentDataEntry[] FromString(string text) {

			var items = new List<EnvironmentDataEntry>();
			if (!string.IsNullOrEmpty(text)) {
				foreach (var part in text.Split(';')) {
					var element = ArrayStringSerializer<byte>.FromString(part) as byte[];
					var item = new EnvironmentDataEntry();
					// A part under six bytes still adds an entry with default Id and Offset and
					// null Data, so the result has one entry per part.
					if (element != null && element.Length >= 6)
					{
                        item.Id = BitConverter.ToInt16(element, 0);
                        item.Offset = BitConverter.ToInt32(element, 2);
                        item.Data = element.Skip(6).ToArray();
					}
					items.Add(item);
				}
			}
			return items.ToArray();
		}
		
	}
}
