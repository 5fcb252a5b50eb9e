/*
 * A table of 32-bit slots indexed by environment id, where each slot holds a data pointer and -1
 * marks it as unused. Both reading and writing pass the pointer through
 * ExConversions.SwapUpperAndLower16Bits. Size is 4 bytes plus 4 for each slot, so 10 slots give
 * 44. Entries are also read and written as text through EnvironmentTableEntrySerializer in the
 * custom-data overrides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.Ratatosk.Product.Environment
{
    public class EnvironmentTable : VariableSizeLayoutItem
    {
        private const int EntriesOffset = 0;

        [CustomDataSerializer(typeof(EnvironmentTableEntrySerializer))]
        public EnvironmentTableEntry[] Entries
        {
            get
            {
                // Every slot is returned, unused ones included, and each entry's Id is its slot
                // index.
                return Enumerable.Range(0, MaximumNumberOfEntries).Select(idx => new EnvironmentTableEntry { Id = (short)idx, DataPointer = ExConversions.SwapUpperAndLower16Bits(GetInt32(idx * sizeof(Int32))) }).ToArray();
            }
            set
            {
                if (value == null)
                    return;

                if (value.Length > MaximumNumberOfEntries)
                    throw new System.ArgumentException(string.Format("Too many entries, can at most accept {0}.", MaximumNumberOfEntries));

                // Ids at or above the slot count are rejected before anything is cleared, so bad
                // input leaves the table unchanged.
                if (value.Any() && value.Max(e => e.Id) >= MaximumNumberOfEntries)
                    throw new System.ArgumentException(string.Format("This table cannot hold an entry with an EnvironmentId as large as {0}",
                        value.Max(e => e.Id)));

                // Slots missing from the value end up as -1. OrderBy is stable, so with duplicate
                // ids the last one listed wins.
                ClearAllEntries();

                foreach (var entry in value.OrderBy(e => e.Id))
                    SetData(entry.Id*sizeof(Int32), ExConversions.SwapUpperAndLower16Bits(entry.DataPointer));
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

        public EnvironmentTable()
            : base("EnvironmentTable", 0, 44)
        {
            MaximumNumberOfEntries = 10;
            ClearAllEntries();
        }

        private int maxNumberOfEntries = 10;
        public int MaximumNumberOfEntries
        {
            get { return maxNumberOfEntries; }
            set
            {
                // Zero and negative counts are rejected.
                if (value <= 0)
                    throw new System.ArgumentOutOfRangeException("Must be non negative.");

                // Only added slots are filled with -1. Growing from 10 to 12 writes 8 bytes of
                // 0xFF at offset 40, while shrinking keeps the old bytes and only reduces Size.
                if (value > maxNumberOfEntries)
                    SetRange(maxNumberOfEntries * sizeof(Int32), Enumerable.Repeat(-1, value - maxNumberOfEntries).SelectMany(i => BitConverter.GetBytes(i)));

                maxNumberOfEntries = value;
                Size = sizeof(Int32) + (maxNumberOfEntries * sizeof (Int32));
            }
        }

        public void ClearAllEntries()
        {
            // Sets every slot to -1, which makes every byte 0xFF.
            SetRange(EntriesOffset, Enumerable.Repeat(-1, MaximumNumberOfEntries).SelectMany(i => BitConverter.GetBytes(i)));
        }

        public override IEnumerable<KeyValuePair<string, object>> GetCustomData()
        {
            foreach (var pair in base.GetCustomData().Where(p => p.Key != "Entries"))
                yield return pair;

            var serializer = new EnvironmentTableEntrySerializer();
            yield return new KeyValuePair<string, object>("Entries", serializer.ToString(Entries));
        }

        public override void SetCustomData(IEnumerable<KeyValuePair<string, string>> data)
        {
            // Entries is taken out and parsed by the serializer; all other keys go to the base
            // class.
            base.SetCustomData(data.Where(d => d.Key != "Entries"));

            if (data.Any(d => d.Key == "Entries"))
            {
                var serializer = new EnvironmentTableEntrySerializer();
                var customEntry = data.First(d => d.Key == "Entries");
                Entries = serializer.FromString(customEntry.Value);
            }
        }

        public override void SetCustomData(IEnumerable<KeyValuePair<string, object>> pairs)
        {
            base.SetCustomData(pairs.Where(d => d.Key != "Entries"));

            if (pairs.Any(d => d.Key == "Entries"))
            {
                var entSerializer = new EnvironmentTableEntrySerializer();
                var entryPair = pairs.First(d => d.Key == "Entries");
                // A value that is not a string becomes null. FromString then returns an empty
                // array, and the Entries setter clears every slot.
                Entries = entSerializer.FromString(entryPair.Value as string);
            }
        }
    }
}
