using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// Used to serialize and deserialize a <see cref="ExtendedProtectedPointerTableEntry"/> into and from a <see cref="string"/>.
    /// </summary>
    public class ExtendedPointerTableSerializer : ValueSerializer, IStringSerializer<IList<ExtendedProtectedPointerTableEntry>>
    {
        /// <summary>
        /// Converts a IList of <see cref="ExtendedProtectedPointerTableEntry"/> into its string representation.
        /// </summary>
        /// <param name="value">The object to convert.</param>
        /// <returns>The string representation of the <see cref="object"/>.</returns>
        public override string Serialize(object value)
        {
            // The cast throws InvalidCastException if the value is not an IList of extended
            // entries.
            return ToString((IList<ExtendedProtectedPointerTableEntry>)value);
        }

        /// <summary>
        /// Converts a string into a <see cref="IList{ExtendedProtectedPointerTableEntry}"/>.
        /// </summary>
        public override object Deserialize(string text)
        {
            return FromString(text);
        }

        /// <summary>
        /// Converts the specified IList of <see cref="ExtendedProtectedPointerTableEntry"/> into its string representation.
        /// </summary>
        /// <param name="instance">The IList to convert.</param>
        /// <returns>The string representation of the specified IList.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="instance"/> is null.</exception>
        public string ToString(IList<ExtendedProtectedPointerTableEntry> instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            // Each entry adds exactly SizeInBytes (8) bytes, so three entries give a 24-byte
            // buffer.
            var list = new List<byte>();

            foreach (var entry in instance)
            {
                list.AddRange(entry.ToBytes());
            }

            // An empty list gives whatever ArrayStringSerializer produces for an empty byte array.
            return ArrayStringSerializer.ToString(list.ToArray());
        }

        /// <summary>
        /// Converts the specified string into a collection of <see cref="ExtendedProtectedPointerTableEntry"/> items.
        /// </summary>
        /// <param name="text">The string to convert.</param>
        /// <returns>An IList of <see cref="ExtendedProtectedPointerTableEntry"/> items.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="text"/> is null.</exception>
        public IList<ExtendedProtectedPointerTableEntry> FromString(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            var list = new List<ExtendedProtectedPointerTableEntry>();

            // The text must decode as a byte array; its length is expected to be a multiple of 8.
            var bytes = (byte[])ArrayStringSerializer.FromString(text, typeof(byte));

            // The step of 8 matches ExtendedProtectedPointerTableEntry.SizeInBytes; if the entry
            // size changes, this literal must change with it.
            for (var i = 0;
                 i < bytes.Length;
                 i += 8)
            {
                // If the byte count is not a multiple of 8, the last chunk is short, and FromBytes
                // rejects any length other than 8.
                var chunk = ExArray.GetRange(bytes, i, ExtendedProtectedPointerTableEntry.SizeInBytes);
                var entry = ExtendedProtectedPointerTableEntry.FromBytes(chunk);
                list.Add(entry);
            }

            return list;
        }
    }
}
