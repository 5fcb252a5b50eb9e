/*
 * Holds named LED sequences as string keys and string values, with an optional callback run after
 * each value is replaced through the indexer. A serializer turns the collection into
 * comma-separated key#value text and parses that text back into a new collection.
 */
namespace CyveZo.Ratatosk.Product
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    [Serializable]
    public class LedSequences : Dictionary<string, string>
    {
        public LedSequences(IDictionary<string, string> ledSequences) :
            base(ledSequences)
        {
        }

        public delegate void Callback();

        public Callback callback { get; set; }


        public new void Add(string key, Int16 value)
        {
            throw new NotSupportedException("");
        }

        public new void Remove(string key)
        {
            throw new NotSupportedException("");
        }

        public new string this[string key]
        {
            get
            {
                return base[key];
            }
            set
            {
                // The old value is read first. A key that is absent makes this getter throw
                // KeyNotFoundException, so this setter only replaces existing entries and never
                // adds one.
                string oldValue = base[key];
                try
                {
                    base[key] = value;
                    if (this.callback != null)
                    {
                        this.callback();
                    }
                }
                catch
                {
                    // If the callback throws, the previous value is restored and the callback runs
                    // again, and then the original exception is rethrown. An exception from that
                    // second callback call replaces the original one.
                    base[key] = oldValue;
                    if (this.callback != null)
                    {
                        this.callback();
                    }
                    throw;
                }
            }
        }
    }

    public class LedPlayerSequencesSerializer : ValueSerializer, IStringSerializer<LedSequences>
    {
        public string ToString(LedSequences instance)
        {
            if (instance == null || instance.Count == 0)
            {
                return string.Empty;
            }
            // The empty seed puts a comma before every pair. For example {a:1, b:2} gives
            // ",a#1,b#2", and Substring(1) cuts that to "a#1,b#2".
            var joined = instance.Aggregate(string.Empty, (string ac, KeyValuePair<string, string> kp) => ac + "," + kp.Key + "#" + kp.Value);
            return joined.Substring(1);
        }


        public LedSequences FromString(string text)
        {
            var backingStore = new Dictionary<string, string>();
            var parts = text.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var part in parts)
            {
                var keyValuePair = part.Split(new[] { "#" }, StringSplitOptions.RemoveEmptyEntries);
                // Only the value is trimmed. Pieces after a second '#' are ignored, a part with no
                // value throws IndexOutOfRangeException, and a repeated key throws
                // ArgumentException.
                backingStore.Add(keyValuePair[0], keyValuePair[1].Trim());
            }
            return new LedSequences(backingStore);
        }


        public override string Serialize(object value)
        {
            return this.ToString((LedSequences)value);
        }

        public override object Deserialize(string text)
        {
            return this.FromString(text);
        }
    }
}
