using System;
using System.Linq;
using System.Collections.Generic;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Handles the Gatt database entry serializer.
    /// </summary>
    public class GattEntrySerializer : ValueSerializer, IStringSerializer<List<GattEntry>>
    {
        /// <summary>
        /// Serializes the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The serialized value.</returns>
        public override string Serialize(object value)
        {

            // Any value that is not a List<GattEntry>, including null, becomes null here and is
            // serialized as an empty string.
            return this.ToString(value as List<GattEntry>);
        }

        /// <summary>
        /// Deserializes the specified text.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>The deserialized value.</returns>
        public override object Deserialize(string text)
        {
            return this.FromString(text);
        }


        /// <summary>
        /// Transforms the specified entries to a string.
        /// </summary>
        /// <param name="entries">The entries to transform.</param>
        /// <returns>The string representation of the specified entries.</returns>
        public string ToString(List<GattEntry> entries)
        {
            if (entries == null)
                return string.Empty;

            // The format is entries joined by "|" inside braces. For example, two entries A and B
            // give "{A|B}", and an empty list gives "{}". Null gives an empty string, which
            // FromString reads back as an empty list.
            return "{" + string.Join("|", entries.Select((e) => e.ToString()).ToArray()) + "}";
        }

        /// <summary>
        /// Transforms the specified string to a collection of containers.
        /// </summary>
        /// <param name="text">The string to transform.</param>
        /// <returns>Returns a collection of information containers.</returns>
        public List<GattEntry> FromString(string text)
        {
            if (string.IsNullOrEmpty(text))
                return new List<GattEntry>();

            // Outer whitespace is allowed, but the text must begin with "{" and end with "}".
            // Anything else throws ArgumentException.
            if (!text.TrimStart().StartsWith("{") || !text.TrimEnd().EndsWith("}"))
                throw new ArgumentException("Illegal format for Gatt database entry collection");

            string trimmed = text.Trim();
            // Empty segments are dropped and each segment is trimmed. Entries must not contain "|"
            // themselves, because it is the separator and there is no escaping.
            return trimmed.Substring(1, trimmed.Length - 2).Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries).Select((v) => new GattEntry(v.Trim())).ToList();
        }
    }
}
