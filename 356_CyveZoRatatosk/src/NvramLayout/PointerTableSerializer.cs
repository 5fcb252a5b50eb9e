using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// Used to serialize and deserialize a <see cref="ProtectedPointerTableEntry"/> into and from a <see cref="string"/>.
    /// </summary>
    public class PointerTableSerializer : ValueSerializer, IStringSerializer<IList<ProtectedPointerTableEntry>>
    {
        /// <summary>
        /// Converts a IList of <see cref="ProtectedPointerTableEntry"/> into its string representation.
        /// </summary>
        /// <param name="value">The object to convert.</param>
        /// <returns>The string representation of the <see cref="object"/>.</returns>
        public override string Serialize(object value)
        {
            // The cast throws if the value is not an IList of ProtectedPointerTableEntry.
            return ToString((IList<ProtectedPointerTableEntry>)value);
        }

        /// <summary>
        /// Converts a string into a <see cref="IList{ProtectedPointerTableEntry}"/>.
        /// </summary>
        public override object Deserialize(string text)
        {
            return FromString(text);
        }

        /// <summary>
        /// Converts the specified IList of <see cref="ProtectedPointerTableEntry"/> into its string representation.
        /// </summary>
        /// <param name="instance">The IList to convert.</param>
        /// <returns>The string representation of the specified IList.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="instance"/> is null.</exception>
        public string ToString(IList<ProtectedPointerTableEntry> instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            // Each entry adds 4 bytes, so a table of n entries gives 4n bytes.
            var list = new List<byte>();

            foreach (var entry in instance)
            {
                list.AddRange(entry.ToBytes());
            }

            // Bytes are written in the entries' swapped on-device order.
            return ArrayStringSerializer.ToString(list.ToArray());
        }

        /// <summary>
        /// Converts the specified string into a collection of <see cref="ProtectedPointerTableEntry"/> items.
        /// </summary>
        /// <param name="text">The string to convert.</param>
        /// <returns>An IList of <see cref="ProtectedPointerTableEntry"/> items.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="text"/> is null.</exception>
        public IList<ProtectedPointerTableEntry> FromString(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            var list = new List<ProtectedPointerTableEntry>();

            // The text must decode as a byte array whose length is a multiple of 4.
            var bytes = (byte[])ArrayStringSerializer.FromString(text, typeof(byte));

            for (var i = 0;
                 i < bytes.Length;
                 i += ProtectedPointerTableEntry.SizeInBytes)
            {
                // A trailing partial chunk is shorter than 4 bytes, and FromBytes rejects it.
                var chunk = ExArray.GetRange(bytes, i, ProtectedPointerTableEntry.SizeInBytes);
                // FromBytes reverses the 16-bit half swap that ToBytes applies.
                var entry = ProtectedPointerTableEntry.FromBytes(chunk);
                list.Add(entry);
            }

            return list;
        }
    }
}
