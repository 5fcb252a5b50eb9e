/*
 * Stores packed data entries behind a header and exposes them as EnvironmentDataEntry records. The
 * getter parses them out of RawData, and the setter packs them in again. Crc is worked out from
 * RawData, and GetCustomData puts the entries out as serializer text.
 */
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.Ratatosk.Product.Environment
{
    public class EnvironmentDataItem : VariableSizeLayoutItem
    {
        [CustomDataSerializer(typeof (EnvironmentDataEntrySerializer))]
        public EnvironmentDataEntry[] DataEntries
        {
            get
            {
                var parsedEntries = new List<EnvironmentDataEntry>();
                var offset = 0;
                var size = 0;

                // Each entry is a chain of 16-bit words. Each word's low 15 bits give the number
                // of data bytes that follow it, and a zero word ends the entry and is kept in its
                // Data. For example, the words 0x0004, then 4 bytes, then 0x0000 give one 8-byte
                // entry at offset 0. A zero word at the very start of an entry stops parsing.
                while (offset + size <= RawData.Length - MinimumSize - sizeof(short))
                {
                    var next = GetInt16(offset+size);
                    size += sizeof (short);

                    if (next == 0 && size > sizeof(short))
                    {
                        parsedEntries.Add(new EnvironmentDataEntry {Offset = offset, Data = GetRange(offset, size)});

                        offset += size;
                        size = 0;
                    }
                    else if(next == 0)
                        break;
                    else
                        size += next & 0x7FFF;
                }

                return parsedEntries.ToArray();
            }
            set
            {
                if (value == null)
                    return;

                Clear();

                var data = new List<byte>();

                // sort the entries, assuming they might not be ordered by offset. the next search assumes this to be true
                data.AddRange(value.OrderBy(e => e.Offset).SelectMany(entry => entry.Data));

                // An odd total is padded with one zero byte, so the 16-bit word walk in the getter
                // stays aligned.
                if (data.Count % 2 == 1)
                    data.Add(0x00);

                // Size is set before SetRange so the item is large enough to hold the packed
                // bytes.
                Size = Header.Count + data.Count;
                SetRange(0, data.ToArray());
            }
        }

        public short DataCrc { get; set; }

        /// <summary>
        /// The CRC of the item's current data, compared with <see cref="DataCrc"/> to tell whether the data was built.
        /// </summary>
        public short Crc
        {
            get { return CalculateCrc(RawData); }
        }

        public int DataOffset
        {
            get { return Header.Count; }
        }

        public int DataAddress
        {
            get { return StartAddress + DataOffset; }
        }

        public EnvironmentDataItem()
            : base("EnvironmentDataItem", 0, 4)
        {
        }

        public override IEnumerable<KeyValuePair<string, object>> GetCustomData()
        {
            // The default DataEntries pair is dropped and replaced by the serializer's text form.
            foreach (var pair in base.GetCustomData().Where(p => p.Key != "DataEntries"))
                yield return pair;

            var serializer = new EnvironmentDataEntrySerializer();

            yield return new KeyValuePair<string, object>("DataEntries", serializer.ToString(DataEntries));
        }
    }
}
