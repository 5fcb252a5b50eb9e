/*
 * Holds one table slot as an id and a data pointer, where -1 means unused, and converts arrays of
 * slots to and from text. The text form is "(id:0xpointer)" joined with ';'. Id 3 with pointer
 * 0x1234 gives "(3:0x00001234)", and an unused slot gives "(3:0xffffffff)".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CyveZo.Ratatosk.Product.Environment
{
    public class EnvironmentTableEntry
    {
        public short Id { get; internal set; }
        public int DataPointer { get; internal set; }

        public bool IsUsed
        {
            get { return DataPointer != -1; }
            // Setting false writes -1; setting true does nothing.
            set { if(!value) DataPointer = -1; }
        }
    }

    public class EnvironmentTableEntrySerializer : ValueSerializer, IStringSerializer<EnvironmentTableEntry[]>
    {
        public string ToString(EnvironmentTableEntry[] instance)
        {
            // A null array becomes an empty string, and FromString turns that back into an empty
            // array.
            if (instance == null)
                return string.Empty;

            return string.Join(";", instance.Select(SingleEntryToString).ToArray());
        }

        private string SingleEntryToString(EnvironmentTableEntry instance)
        {
            return String.Format("({0}:0x{1:x8})", instance.Id, instance.DataPointer);
        }

        public EnvironmentTableEntry[] FromString(string text)
        {
            var entries = new List<EnvironmentTableEntry>();

            if (!string.IsNullOrEmpty(text))
            {
                // A trailing ';' leaves an empty piece, which fails the parenthesis check and
                // throws.
                var seperateEntries = text.Split(new[] { ';' });

                foreach (var seperateEntry in seperateEntries)
                    entries.Add(FromStringToSingleEntry(seperateEntry));
            }

            return entries.ToArray();
        }

        private EnvironmentTableEntry FromStringToSingleEntry(string text)
        {
            var cleanedText = text.Trim();

            if(!cleanedText.StartsWith("(") || !cleanedText.EndsWith(")")) 
                throw new ArgumentException("Value must be in parenthesis.", text);

            var values = cleanedText.Split(new[] {':'});

            if(values.Length != 2)
                throw new ArgumentException("Value must consist of two values separated by a colon.", text);

            try
            {
                return new EnvironmentTableEntry
                {
                    Id = short.Parse(values[0].Remove(0, 1)),
                    DataPointer = int.Parse(values[1].Substring(2, 8), NumberStyles.HexNumber)
                };
            }
            catch (Exception e)
            {
                throw new ArgumentException("Illegal value", e);
            }
        }

        public override string Serialize(object value)
        {
            // A value that is not an entry array becomes null, which gives an empty string.
            return ToString(value as EnvironmentTableEntry[]);
        }

        public override object Deserialize(string text)
        {
            return FromString(text);
        }
    }
}
