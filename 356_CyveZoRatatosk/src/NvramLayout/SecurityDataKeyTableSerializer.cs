using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Properties;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// Used to serialize and deserialize a <see cref="SecurityDataKeyEntry[]"/> into and from a <see cref="string"/>.
    /// </summary>
    public class SecurityDataKeyTableSerializer : ValueSerializer,
                                                  IStringSerializer<IEnumerable<SecurityDataKeyEntry>>
    {
        /// <summary>
        /// Converts a <see cref="SecurityDataKeyEntry[]"/> into its string representation.
        /// </summary>
        /// <param name="value">The object to convert.</param>
        /// <returns>The string representation of the <see cref="object"/>.</returns>
        public override string Serialize(object value)
        {
            // The cast throws if the value is not an enumerable of SecurityDataKeyEntry.
            return ToString((IEnumerable<SecurityDataKeyEntry>)value);
        }

        /// <summary>
        /// Converts a string into a <see cref="SecurityDataKeyEntry[]"/>.
        /// </summary>
        public override object Deserialize(string text)
        {
            return FromString(text);
        }

        /// <summary>
        /// Converts the specified <see cref="SecurityDataKeyEntry[]"/> into its string representation.
        /// </summary>
        /// <param name="table">The hardware layout item collection to convert.</param>
        /// <returns>The string representation of the specified HardwareLayoutItemCollection.</returns>
        public string ToString(IEnumerable<SecurityDataKeyEntry> table)
        {
            if (table == null)
            {
                throw new ArgumentNullException("table");
            }

            var list = new List<byte>();

            // Entries are written back to back in enumeration order; each one is expected to be 18
            // bytes.
            foreach (var entry in table.ToArray())
            {
                list.AddRange(entry.ToBytes());
            }

            return ArrayStringSerializer.ToString(list.ToArray());
        }

        /// <summary>
        /// Converts the specified string into a <see cref="SecurityDataKeyEntry[]"/>.
        /// </summary>
        /// <param name="text">The string to convert.</param>
        /// <returns>An HardwareLayoutItemCollection.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="text"/> is null.</exception>
        /// <exception cref="System.ArgumentException">
        /// <paramref name="text"/> is empty. -or-
        /// Bad <paramref name="text"/> encoding.
        /// </exception>
        public IEnumerable<SecurityDataKeyEntry> FromString(string text)
        {
            // A null text throws ArgumentException, not ArgumentNullException.
            if (text == null)
            {
                throw new ArgumentException(Resources.NullIsNotValid, "text");
            }

            // An empty string is rejected, so an empty table cannot be read back even though
            // ToString can produce one.
            if (text.Equals(string.Empty))
            {
                throw new ArgumentException(Resources.NonEmptyStringRequired, "text");
            }

            var ss = (byte[])ArrayStringSerializer.FromString(text, typeof(byte));

            // For example 36 bytes gives 2 entries, while 37 bytes is rejected before any entry is
            // parsed.
            if (ss.Length % SecurityDataKeyEntry.SizeInBytes != 0)
            {
                throw new ArgumentException(
                    string.Format(
                        Resources.TableSizeNotMultipleOfEntrySize,
                        "SecurityDataKeyEntry",
                        SecurityDataKeyEntry.SizeInBytes),
                    "text");
            }

            var list = new List<SecurityDataKeyEntry>();

            for (var i = 0; i < ss.Length; i += SecurityDataKeyEntry.SizeInBytes)
            {
                // The length is a multiple of 18, so every chunk is exactly one full entry.
                var chunk = ExArray.GetRange(ss, i, SecurityDataKeyEntry.SizeInBytes);
                var entry = SecurityDataKeyEntry.FromBytes(chunk);
                list.Add(entry);
            }

            return list;
        }
    }
}
